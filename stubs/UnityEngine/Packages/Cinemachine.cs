// Stand-in for Cinemachine's virtual camera and brain: the brain moves the main camera to the live
// virtual camera's Follow target (keeping its own z) and copies the lens size.
using UnityEngine;

namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : Behaviour
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };
        public Transform Follow;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        private void LateUpdate()
        {
            CinemachineVirtualCamera live = null;
            foreach (GameObject go in UnityEngine.StandIn.Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                CinemachineVirtualCamera vcam = go.GetComponent<CinemachineVirtualCamera>();
                if (vcam != null && vcam.enabled) { live = vcam; break; }
            }
            if (live == null) return;
            if (live.Follow != null)
            {
                Vector3 target = live.Follow.position;
                transform.position = new Vector3(target.x, target.y, transform.position.z);
            }
            Camera cam = GetComponent<Camera>();
            if (cam != null) cam.orthographicSize = live.m_Lens.OrthographicSize;
        }
    }
}
