/*
 * Shared yield instructions and pooled timed waits for coroutines.
 */
using UnityEngine;

namespace _Core._Scripts.Utility
{
    public static class YieldInstructionUtility
    {
        /// <summary>
        /// Single shared instances, reused instead of allocating a new one for each yield.
        /// </summary>
        public static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();
        public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();
        public static readonly WaitForUpdate WaitForUpdate = new WaitForUpdate();
        
        /// <summary>
        /// Spawns a pooled WaitForSecondsCustom and sets its duration, release mode and time source
        /// inside the spawn callback.
        /// </summary>
        public static WaitForSecondsCustom RequestWaitForSeconds(float seconds, bool autoRelease = true, bool realTime = false)
        {
            return ObjectPoolManager<WaitForSecondsCustom>.Spawn(waitforseconds =>
            {
                waitforseconds.SetSeconds(seconds);
                waitforseconds.autoRelease = autoRelease;
                waitforseconds.realTime = realTime;
            });
        }

        /// <summary>
        /// Returns the wait to the pool.
        /// </summary>
        public static void ReleaseWaitForSeconds(WaitForSecondsCustom target)
        {
            ObjectPoolManager<WaitForSecondsCustom>.Despawn(target);
        }
    }
}
