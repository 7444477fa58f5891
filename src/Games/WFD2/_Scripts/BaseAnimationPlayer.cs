/*
 * Plays one configured animation on demand: a Timeline asset when a director is supplied,
 * otherwise a Spine skeleton, otherwise a video, checked in that order. Play records the director
 * and picks the branch. Each branch shows the canvas group and schedules the sound effect after
 * sfxDelay. When a one-shot Spine animation completes, a one-shot timeline stops or a non-looping
 * video stops playing, Cleanup runs at once, stopping the sound, Spine tracks and the recorded
 * director. Looping playback never cleans up by itself, so the owner must call Cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.common.log;
using QuavoVia.Pool;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Video;
using _Core._Scripts;
using _Core._Scripts.Entities;
using _Core._Scripts.Utility;
using log = com.telbeno.common.log;

namespace Games.WFD2._Scripts
{
    [Serializable]
    public class BaseAnimationPlayer
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_CollectorController));

        public CanvasGroup CanvasGroup;

        public SkeletonGraphic Skeleton;

        public string SkeletonAnimationName;

        public PlayableAsset PlayableAsset;

        public UIRawImageVideoPlayer videoPlayer;

        public bool Loop;

        public float sfxDelay;

        public CustomAudioClip sfx;

        protected AudioPoolObject sfxInstance;

        private PlayableDirector directorReceived;

        public event Action EvtVideoStarted;

        public event Action EvtVideoStopped;

        public event Action<float> EvtVideoUpdateRatio;

        /// <summary>
        /// True when at least one of the three playback targets is assigned; Play uses the same
        /// three to choose a branch.
        /// </summary>
        public bool IsValid => PlayableAsset || Skeleton || videoPlayer;

        public bool IsVideoPlaying => videoPlayer && videoPlayer.IsPlaying;

        public bool HasLoopAnimation()
        {
            return Loop;
        }

        /// <summary>
        /// Seconds Cleanup waits before cleaning up; zero or negative means clean up immediately.
        /// </summary>
        public float cleanupDelay = -1f;

        /// <summary>
        /// The delay is applied only when a coroutine owner is given. The completion handlers below
        /// call Cleanup(null, null), so automatic cleanup never waits for cleanupDelay.
        /// </summary>
        public void Cleanup(MonoBehaviour coroutineOwner = null, Action onCleanupFinished = null)
        {
            if (cleanupDelay > 0 && coroutineOwner)
            {
                InvokeAlternatives.Invoke(coroutineOwner, cleanupDelay,
                    delegate() { InternalCleanup(onCleanupFinished); },
                    false);
            }
            else
            {
                InternalCleanup(onCleanupFinished);
            }
        }

        private void InternalCleanup(Action onCleanupFinished)
        {
            // Stops whatever sound instance PlaySfx stored last.
            Singleton<SoundManager>.Instance.StopSource(sfxInstance);

            // The canvas group is hidden here only when no video player is assigned; with a video
            // player its alpha stays as it was.
            if (!videoPlayer)
            {
                SetCanvasGroupVisibility(false);
            }

            StopSpineAnimation();
            StopTimeline();

            onCleanupFinished?.Invoke();
        }

        protected void StopSpineAnimation()
        {
            Skeleton?.AnimationState?.ClearTracks();
        }

        protected void StopTimeline()
        {
            // Stops the director recorded by the last Play call; does nothing if that call got no
            // director.
            directorReceived?.Stop();
        }

        protected void SetCanvasGroupVisibility(bool isVisible)
        {
            log.PLAYER_DEBUG(LogCategory.ANIM,
                $"Set animation CanvasGroupVisibility {videoPlayer}{Skeleton}{PlayableAsset} set to {isVisible} - {Time.time}");
            if (CanvasGroup)
            {
                CanvasGroup.alpha = isVisible ? 1 : 0;
            }
        }

        public void Play(MonoBehaviour coroutineOwner, PlayableDirector director = null)
        {
            log.DEBUG(LogCategory.ANIM, $"play animation:{videoPlayer}{Skeleton}{PlayableAsset}");
            // Stored even when null, so a Play without a director stops StopTimeline from reaching
            // a director passed earlier.
            directorReceived = director;

            // The timeline branch needs both an asset and a director. With an asset but no
            // director, the skeleton or video branch runs instead.
            if (PlayableAsset && director)
            {
                PlayTimeline(director);
            }
            else if (Skeleton)
            {
                PlaySpine(coroutineOwner, Loop);
            }
            else if (videoPlayer)
            {
                PlayVideo(coroutineOwner);
            }
            else
            {
                log.WARNING(GameLogCategory.GAME, "Could not find target graphic");
            }
        }

        protected SkeletonGraphic PlaySpine(MonoBehaviour coroutineOwner,
            bool loop = false, Action onFinished = null)
        {
            // The serialized Loop flag overrides the argument, so a Loop-configured animation
            // always loops whatever the caller passes.
            loop |= Loop;
            SetCanvasGroupVisibility(true);
            // Track 0 is replaced, so any animation already on it is interrupted.
            Skeleton.AnimationState.SetAnimation(0, SkeletonAnimationName, loop);
            InvokeAlternatives.Invoke(coroutineOwner, sfxDelay, PlaySfx, false);

            if (!loop)
            {
                // A local handler lets it unsubscribe itself, so one completion fires onFinished
                // and cleanup exactly once.
                void OnSkeletonComplete(Spine.TrackEntry trackEntry)
                {
                    Skeleton.AnimationState.Complete -= OnSkeletonComplete;
                    onFinished?.Invoke();
                    Cleanup(null, null);
                }

                Skeleton.AnimationState.Complete += OnSkeletonComplete;
            }

            return Skeleton;
        }

        protected void PlayTimeline(PlayableDirector director,
            bool loop = false)
        {
            // A running director is stopped before its asset is swapped.
            if (director.state == PlayState.Playing)
            {
                director.Stop();
            }

            director.playableAsset = PlayableAsset;
            // Plays on a loop when either the argument or the serialized Loop flag asks for it.
            director.extrapolationMode = loop || Loop ? DirectorWrapMode.Loop : DirectorWrapMode.None;

            if (!loop)
            {
                void OnDirectorStopped(PlayableDirector playableDirector)
                {
                    playableDirector.stopped -= OnDirectorStopped;
                    Cleanup(null, null);
                }

                director.stopped += OnDirectorStopped;
            }

            director.Play();
        }

        protected void PlayVideo(MonoBehaviour coroutineOwner)
        {
            coroutineOwner.StartCoroutine(PlayVideoCoroutine(videoPlayer, coroutineOwner));
        }

        protected IEnumerator PlayVideoCoroutine(UIRawImageVideoPlayer videoPlayerParam,
            MonoBehaviour coroutineOwner)
        {
            // The video's own isLooping setting decides looping here; the Loop field plays no part
            // on this path.
            videoPlayerParam.Play(null, videoPlayerParam.VideoPlayer.isLooping, 1.0f,
                null,
                null);
            yield return videoPlayerParam.waitUntilPrepared;

            // One more frame passes after preparation before the target image is enabled and the
            // group shown.
            yield return null;
            videoPlayerParam.Target.enabled = true;
            SetCanvasGroupVisibility(true);
            EvtVideoStarted?.Invoke();
            InvokeAlternatives.Invoke(coroutineOwner, sfxDelay, PlaySfx, false);

            if (!videoPlayerParam.VideoPlayer.isLooping)
            {
                var vid = videoPlayerParam.VideoPlayer;
                // Reports progress once per frame until the video ends. For example, frame 150 of
                // 300 gives a ratio of 0.5.
                while (vid.isPlaying)
                {
                    var ratio = (float)vid.frame / vid.frameCount;
                    EvtVideoUpdateRatio?.Invoke(ratio);
                    yield return YieldInstructionUtility.WaitForEndOfFrame;
                }

                // Stopped and cleanup fire only for non-looping videos; a looping video ends the
                // coroutine right after it starts.
                EvtVideoStopped?.Invoke();
                Cleanup(null, null);
            }
        }

        private void PlaySfx()
        {
            // The returned instance is kept so InternalCleanup can stop it.
            sfxInstance = Singleton<SoundManager>.Instance.PlayTimeline(sfx, EAudioType.SFX);
        }
    }
}
