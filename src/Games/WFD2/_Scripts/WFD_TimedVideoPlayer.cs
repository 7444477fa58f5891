/*
 * Replays a BaseAnimationPlayer on a timer. Start registers one timed event whose period is the
 * clip length plus delayBetweenPlays, for example 8 s + 2 s = 10 s. Update pumps the timer every
 * frame. A video clip must be assigned by Start.
 */
using _Core._Scripts;
using _Core._Scripts.Entities;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Games.WFD2._Scripts
{
    public class WFD_TimedVideoPlayer : MonoBehaviour
    {
        [SerializeField] private BaseAnimationPlayer videoPlayer;
        [SerializeField] private float delayBetweenPlays;
        [Header("This Timed Event Loop is different from Video Loop. It will loop using 'delayBetweenPlays' above")]
        [SerializeField] private bool timedEventLoop;

        TimedEvents timedEvents = new();

        private void Start()
        {
            var totalLength = videoPlayer.videoPlayer.VideoPlayer.clip.length;
            timedEvents.AddTimedEvent(
                "BackgroundVideo",
                (float)(delayBetweenPlays + totalLength),
                () => { videoPlayer.Play(this); },
                timedEventLoop);
        }

        private void Update()
        {
            timedEvents.ProcessEvents();
        }
    }
}
