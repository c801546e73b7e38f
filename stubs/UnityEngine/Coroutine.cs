// Stand-in for UnityEngine.Coroutine, YieldInstruction and WaitForSeconds.
using System.Collections;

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
        internal readonly IEnumerator routine;
        internal bool done;
        int waitFrame;
        double waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>Notes what the routine yielded: null or anything else waits a frame, WaitForSeconds its time.</summary>
        internal void Wait(object yielded, int frame, double now)
        {
            waitFrame = frame;
            WaitForSeconds w = yielded as WaitForSeconds;
            waitUntil = w != null ? now + w.seconds : now;
        }

        internal bool Ready(int frame, double now)
        {
            // WaitForSeconds here counts the unscaled sum of the frame lengths given to RunFrame,
            // while Unity's counts scaled game time.
            return frame > waitFrame && now + 1e-6 >= waitUntil;
        }
    }
}
