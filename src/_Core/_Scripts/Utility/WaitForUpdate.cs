using UnityEngine;

namespace _Core._Scripts.Utility
{
    /// <summary>
    /// Waits for the next Update: it never keeps waiting, so the coroutine resumes on the next frame.
    /// </summary>
    public class WaitForUpdate : CustomYieldInstruction
    {
        public override bool keepWaiting => false;
    }
}
