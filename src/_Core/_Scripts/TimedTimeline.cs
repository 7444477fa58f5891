/*
 * Replays a PlayableDirector every delaySeconds while the timer is active, counting from Awake and
 * from each replay.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace _Core._Scripts
{
    public class TimedTimeline : MonoBehaviour
    {
        [SerializeField] private bool timerActive = true;
        [SerializeField] private PlayableDirector director;
        [SerializeField] private float delaySeconds;
    
        private float nextPlay;
        
        private void Awake()
        {   
            ResetTimer();
        }

        void ResetTimer()
        {   
            nextPlay = Time.time + delaySeconds;
        }
        
        void Update()
        {   
            if (!timerActive)
                return;
            if (Time.time < nextPlay)
                return;

            // The next play is scheduled from the frame this one fires, so frame lateness adds to
            // each interval.
            ResetTimer();
            director.Play();
        }

        /// <summary>
        /// Turning the timer on restarts the full delay instead of firing at once for time already
        /// passed. Turning it off does not stop a director that is already playing.
        /// </summary>
        public void ChangeTimerActiveState(bool state)
        {
            timerActive = state;
            if (timerActive)
            {
                ResetTimer();
            }
        }
    }
}
