// Stand-in for Unity's coroutine scheduler: yield null, WaitForSeconds, a yielded coroutine,
// enumerator or AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        internal static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.Done) return;
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                co.Waiting = y;
                co.YieldFrame = Time.frameCount;
                co.WaitUntil = y is WaitForSeconds w ? Time.time + w.Seconds : 0f;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.Waiting)
            {
                case null: return Time.frameCount > co.YieldFrame;
                case WaitForSeconds _: return Time.time >= co.WaitUntil - 1e-6f;
                case Coroutine other: return other.Done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value waits one frame here; Unity gives its other yield
                // instructions, such as WaitForEndOfFrame and WaitForFixedUpdate, their own
                // timing.
                default: return Time.frameCount > co.YieldFrame;
            }
        }

        internal static void Tick(IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb._destroyed || mb._coroutines.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb._coroutines.ToArray())
                {
                    if (co.Done || !Ready(co)) continue;
                    Advance(co);
                }
                mb._coroutines.RemoveAll(c => c.Done);
            }
        }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int YieldFrame;
        internal float WaitUntil;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            Stack.Push(routine);
        }

        internal void Stop() => Done = true;
        internal void Finish() => Done = true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
}
