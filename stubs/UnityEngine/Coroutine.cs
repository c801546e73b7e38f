// Stand-in for UnityEngine.Coroutine, YieldInstruction and WaitForSeconds.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingFor;
        int waitFrame;
        double waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Notes what the routine yielded: null or anything else waits a frame, WaitForSeconds its time, a Coroutine its end.</summary>
        internal void Wait(object yielded, int frame, double now)
        {
            waitingFor = yielded;
            waitFrame = frame;
            WaitForSeconds w = yielded as WaitForSeconds;
            waitUntil = w != null ? now + w.seconds : now;
        }

        internal bool Ready(int frame, double now)
        {
            if (frame <= waitFrame)
            {
                return false;
            }
            Coroutine other = waitingFor as Coroutine;
            if (other != null)
            {
                return other.done;
            }
            return now + 1e-6 >= waitUntil;
        }
    }
}
