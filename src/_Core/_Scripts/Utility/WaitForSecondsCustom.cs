/*
 * A poolable, reusable coroutine wait that counts down its own timer each time Unity polls
 * keepWaiting. It can use scaled or unscaled time and an adjustable speed. When the time runs out
 * it resets itself for reuse and, if autoRelease is set, returns itself to the ObjectPoolManager
 * pool.
 */
using UnityEngine;

namespace _Core._Scripts.Utility
{
    public class WaitForSecondsCustom : CustomYieldInstruction, IPoolableObject, IAnimRoutine
    {
        public bool autoRelease;
        public bool realTime;

        private float currentSeconds;

        public float Seconds { get; private set; }
        public float time { get => currentSeconds; set => currentSeconds = value; }
        public float duration => Seconds;
        /// <summary>
        /// Each poll subtracts one frame's delta times speed. Example: a 1 s wait at speed 2 ends
        /// after about 0.5 s.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                currentSeconds -= (realTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
                
                if (currentSeconds > 0.0f)
                    return true;

                if (autoRelease)
                    Release();

                // Refills the countdown so the same instance can be yielded again.
                Reset();
                
                return false;
            }
        }

        public float speed { get; set; } = 1f;

        public bool isPooled { get; set; } = false;
        public bool isReleased { get; set; } = false;

        public WaitForSecondsCustom(float seconds)
        {
            SetSeconds(seconds);
        }

        /// <summary>
        /// Leaves Seconds at 0 until SetSeconds is called.
        /// </summary>
        public WaitForSecondsCustom() { }

        public override void Reset()
        {
            currentSeconds = Seconds;
        }

        public void SetSeconds(float seconds)
        {        
            Seconds = seconds;
            currentSeconds = seconds;
        }

        /// <summary>
        /// Takes an instance from the pool and overwrites every setting, including speed and the
        /// released flag, so nothing from earlier use carries over.
        /// </summary>
        public static WaitForSecondsCustom Get(float seconds, bool autoRelease = true, bool realTime = false)
        {
            var returned = ObjectPoolManager<WaitForSecondsCustom>.Spawn(null);
            returned.SetSeconds(seconds);
            returned.autoRelease = autoRelease;
            returned.realTime = realTime;
            returned.isReleased = false;
            returned.speed = 1f;
            return returned;
        }

        public void Release()
        {
            isReleased = true;
            ObjectPoolManager<WaitForSecondsCustom>.Despawn(this);
        }

        public void ClearReferences()
        {
          
        }
    }
}
