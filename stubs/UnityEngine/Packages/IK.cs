// Stand-in for Unity's 2D IK package: the manager holds its solvers and a FABRIK solver holds its
// chain; nothing is solved.
using System.Collections.Generic;

namespace UnityEngine.Experimental.U2D.IK
{
    public class IKChain2D
    {
        public Transform target;
        public Transform effector;
        public int transformCount;
    }

    public abstract class Solver2D : MonoBehaviour
    {
        public bool solveFromDefaultPose = true;
        public abstract IKChain2D GetChain(int index);
    }

    public class FabrikSolver2D : Solver2D
    {
        [SerializeField] IKChain2D m_Chain = new IKChain2D();

        public override IKChain2D GetChain(int index) => m_Chain;
    }

    public class IKManager2D : MonoBehaviour
    {
        [SerializeField] List<Solver2D> m_Solvers = new List<Solver2D>();

        public List<Solver2D> solvers => m_Solvers;

        public void AddSolver(Solver2D solver)
        {
            if (!m_Solvers.Contains(solver)) m_Solvers.Add(solver);
        }

        public void RemoveSolver(Solver2D solver) => m_Solvers.Remove(solver);
    }
}
