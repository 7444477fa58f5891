/*
 * Video-backed symbol whose trigger lifecycle follows its video. TriggerAnimation raises the begin
 * event and resumes playback, and reaching the end of the video pauses it and raises the end
 * event. Appear and AppearRaw both start the video with a callback that pauses it. Appear leaves
 * the symbol transparent, AppearRaw makes it fully opaque, and ResetAnimation returns it to
 * transparent.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_SuperSymbolGridSlotSymbol : SpriteSlotSymbolBase
    {
        [SerializeField] private RendererVideoPlayer rendererVideoPlayer;
        private void OnRendererVideoPlayerEnded(VideoPlayer videoPlayer)
        {
            rendererVideoPlayer.VideoPlayer.Pause();
            InvokeOnTriggerEndEvent();
        }

        /// <summary>
        /// Starts transparent; only AppearRaw sets full alpha.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            alpha = 0;
        }

        void Start()
        {
            //warm up first to avoid small video freezes during the first play
            rendererVideoPlayer.Prepare();
            rendererVideoPlayer.VideoPlayer.loopPointReached += OnRendererVideoPlayerEnded;
        }
        
        public override void Appear(bool immediate=false)
        {
            base.Appear();
            alpha = 0;
            rendererVideoPlayer.Play(null, true, 1, () =>
            {
                rendererVideoPlayer.VideoPlayer.Pause();
            });
        }

        public override void TriggerAnimation()
        {
            base.TriggerAnimation();
            
            InvokeOnTriggerBeginEvent();
            
            rendererVideoPlayer.VideoPlayer.Play();
        }
        
        public override void AppearRaw()
        {
            base.AppearRaw();
            alpha = 1;
            rendererVideoPlayer.Play(null, false, 1, () =>
            {
                rendererVideoPlayer.VideoPlayer.Pause();
            });
        }

        public override void ResetAnimation()
        {
            base.ResetAnimation();
            alpha = 0f;
        }
    }
}
