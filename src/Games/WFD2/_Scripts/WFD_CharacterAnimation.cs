/*
 * Drives the dragon character's full-screen video. One shared VideoPlayer plays the idle, win,
 * chest, basket, quick-cash and transition clips, each through the PlayVideo coroutine. At Start
 * it hooks big-win, chest-bonus and red-egg events from other controllers, then begins idle.
 * Non-looping clips chain to a follow-up through onComplete, usually idle or treasure idle.
 * Looping clips run until another clip replaces them. A request counter lets only the newest
 * clip's completion callback run, so starting a clip mid-playback cancels the older chain.
 */
using System.Collections;
using _Core._Scripts;
using _Core._Scripts.Utility;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Games.WFD2._Scripts
{
    public class WFD_CharacterAnimation : MonoBehaviour
    {
        #region SerializeFields

        //REFERENCES

        [SerializeField] private WFD_ModularGrid grid;
        [SerializeField] private WFD_DragonsChestController dragonChestGrid;
        [SerializeField] private WFD_DragonTreasureGrid dragonTreasureGrid;
        [SerializeField] private WFD_GrowingWin growingWin;
        [SerializeField] private WFD_DragonEyeCollectorController dragonCollectorController;
        [SerializeField] private Canvas dragonCharCanvas;
        
        [Header("Animations")]

        //VIDEO CLIPS
        [SerializeField] private VideoClip win1Clip;
        [SerializeField] private VideoClip win2Clip;
        [SerializeField] private VideoClip win3Clip;
        [SerializeField] private VideoClip idle1Clip;
        [SerializeField] private VideoClip idle2Clip;
        [SerializeField] private VideoClip dragonTransitionClip;
        [SerializeField] private VideoClip dragonBlueChestClip;
        [SerializeField] private VideoClip dragonRedChestClip;
        [SerializeField] private VideoClip dragonRedEggBasketClip;
        [SerializeField] private VideoClip dragonTreasureIdleClip;
        [SerializeField] private VideoClip dragonQuickCashClip;
        
        //VIDEO PLAYER
        [SerializeField] VideoPlayer dragonVideoPlayer;
        
        [SerializeField] UIRawImageVideoPlayer wildTransitionVideoPlayer;
        [SerializeField] UIRawImageVideoPlayer treasureTransitionVideoPlayer;

        [Header("Audios")]

        //AUDIOS
        [SerializeField] private CustomAudioClip idle1CustomAudioClip;
        [SerializeField] private CustomAudioClip idle2CustomAudioClip;
        /// <summary>
        /// Handle of the idle sound now playing; PlayIdle stops it before starting the next one, so
        /// idle sounds don't stack.
        /// </summary>
        protected AudioPoolObject dragonidleSfxPoolObject;
        
        [SerializeField] private CustomAudioClip dragonWin1CustomAudioClip;
        [SerializeField] private CustomAudioClip dragonWin2CustomAudioClip;
        [SerializeField] private CustomAudioClip featureTransition;
        [SerializeField] private CustomAudioClip DragonChestSFX;

        /// <summary>
        /// Sorting orders for the dragon canvas: the default puts it in front, and the hidden value
        /// pushes it behind while the higher-level win clip plays.
        /// </summary>
        const int DRAGON_DEFAULT_SORTING_ORDER = 49;
        const int DRAGON_HIDDEN_SORTING_ORDER = -5;
        #endregion
        
        private static readonly com.telbeno.common.log.ILog log = com.telbeno.common.log.LoggerFactory.getLogger(typeof(WFD_CharacterAnimation));

        /// <summary>
        /// Every PlayVideo call increments this after its delay; a waiting call compares its own
        /// copy against it to tell whether a newer clip has taken over.
        /// </summary>
        private int videoRequestId;
        
        void Start()
        {
            growingWin.OnBigWinStart += PlayDragonWin;
            dragonChestGrid.onBonusStart += PlayDragonChestBlue;
            dragonTreasureGrid.OnRedEggLanded += PlayBasketFire;
            // Idle starts at once; the subscribed handlers then replace it as features trigger.
            PlayIdle();
        }

        private void PlayBasketFire()
        {
            // After the basket clip, the dragon stays in the looping treasure idle instead of the
            // base idle.
            StartCoroutine(PlayVideo(dragonRedEggBasketClip, onComplete : PlayTreasureIdle));
        }

        #region Video Clips

        public void PlayDragonChestRed()
        {
            StartCoroutine(PlayVideo(dragonRedChestClip, DragonChestSFX, onComplete: PlayIdle));
        }
        
        public void PlayDragonChestBlue()
        {
            StartCoroutine(PlayVideo(dragonBlueChestClip, DragonChestSFX, onComplete: PlayIdle));
        }

        public void PlayIdle()
        {
            Singleton<SoundManager>.Instance.StopSource(dragonidleSfxPoolObject);
            // Picks either idle clip with equal chance and pairs it with the matching sound, so
            // video and audio always agree.
            var clip = Random.value < 0.5f ? idle1Clip : idle2Clip;
            var audioClip = clip == idle1Clip ? idle1CustomAudioClip : idle2CustomAudioClip;
            dragonidleSfxPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(audioClip, EAudioType.SFX);
            // Looping, so there is no onComplete: idle plays until another PlayVideo call swaps
            // the clip.
            StartCoroutine(PlayVideo(clip, loop: true));
        }
        
        public void PlayTreasureIdle()
        {
            StartCoroutine(PlayVideo(dragonTreasureIdleClip, loop: true));
        }
        
        public void PlayDragonTreasureTransition(System.Action onComplete)
        {
            StartCoroutine(PlayVideo(win3Clip, dragonWin2CustomAudioClip, onComplete: onComplete));
        }
        
        public void PlayDragonQuickCash(System.Action onComplete = null)
        {
            // Treasure idle starts before the caller's callback runs, so the caller finds the
            // dragon already back in its treasure loop.
            StartCoroutine(PlayVideo(dragonQuickCashClip, onComplete : () => { PlayTreasureIdle(); onComplete?.Invoke(); }));
        }

        public void PlayTreasureTransition()
        {
            featureTransition.Play();
            // Uses its own raw-image player, not the dragon VideoPlayer, so it neither bumps the
            // request counter nor interrupts the dragon's clip.
            treasureTransitionVideoPlayer.Play(onPlayFinished: null);
        }

        public void PlayDragonWildTransition()
        {
            featureTransition.Play();
            StartCoroutine(PlayVideo(dragonTransitionClip, onComplete: PlayIdle));
        }

        #endregion

        public void PlayWildTransition()
        {
            wildTransitionVideoPlayer.Play(onPlayFinished: null);
        }

        void PlayDragonWin()
        {
            var clip = win1Clip;
            var audioClip = dragonWin1CustomAudioClip;
            // Level 0 plays the first win clip. Any level of 1 or more plays the second clip with
            // its sound and drops the canvas to the hidden order; for example, CurrentLevel 2
            // gives win2Clip and order -5.
            if (growingWin.CurrentLevel >= 1)
            {
                clip = win2Clip;
                audioClip = dragonWin2CustomAudioClip;
                dragonCharCanvas.sortingOrder = DRAGON_HIDDEN_SORTING_ORDER;
            }
            
            // In both cases the completion restores the default sorting order and returns to idle.
            // If a newer clip starts first, this callback is skipped and the order stays as it
            // was.
            StartCoroutine(PlayVideo(clip, audioClip, onComplete: () => { dragonCharCanvas.sortingOrder = DRAGON_DEFAULT_SORTING_ORDER; PlayIdle(); }));
        }

        private IEnumerator PlayVideo(VideoClip clip, CustomAudioClip audioClip = null, bool loop = false, float delay = 0, System.Action onComplete = null)
        {
            // The request id is taken after the delay, so ids follow the order in which clips
            // actually start.
            yield return YieldInstructionUtility.RequestWaitForSeconds(delay);
            int requestId = ++videoRequestId;
            dragonVideoPlayer.clip = clip;
            dragonVideoPlayer.isLooping = loop;
            dragonVideoPlayer.Play();
            audioClip?.Play();
            if (!loop)
            {
                // Waits until the clip stops or a newer PlayVideo call claims the player, and
                // onComplete runs only in the first case. For example, a win clip holding id 4
                // that is interrupted by idle (id 5) ends its wait with 4 != 5 and skips its
                // callback.
                yield return new WaitWhile(() => dragonVideoPlayer.isPlaying && requestId == videoRequestId);
                if (requestId == videoRequestId)
                    onComplete?.Invoke();
            }
        }
    }
}
