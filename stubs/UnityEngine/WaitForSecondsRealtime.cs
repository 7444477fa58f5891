// Stand-in for Unity's UnityEngine.WaitForSecondsRealtime: a coroutine waits this many seconds of real time.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float deadline = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        // The wait starts at the first check; once over, the instruction can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (deadline < 0f) deadline = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < deadline) return true;
                deadline = -1f;
                return false;
            }
        }

        public override void Reset()
        {
            deadline = -1f;
        }
    }
}
