/*
 * Routes animation names to one UI element's sources: a Spine skeleton, a sprite-sheet Animator, a
 * shader Animator, a VideoPlayer and a particle system. Play and StopAll send the two reserved
 * names straight to video or particles. Any other name is tried on Spine, then the sprite sheet,
 * then the shader Animator. Each Animator acts only if its controller holds a clip of that exact
 * name. StartPopup is a separate coroutine path that plays the in-animation asset once on its own
 * skeleton reference and waits for it to finish.
 */
namespace SharedGames_5_50
{
    using Spine.Unity;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Video;

    public class BaseAnimation : MonoBehaviour
    {
        [SerializeField]
        protected SkeletonGraphic m_Spine;
        [SerializeField]
        protected Animator m_ShaderAnimation;
        [SerializeField]
        protected Animator m_SpriteSheet;
        [SerializeField]
        protected VideoPlayer m_Video;
        [SerializeField]
        protected ParticleSystem m_Particle;

        /// <summary>
        /// Left empty, nothing plays on Awake; otherwise it plays with the serialized loop flag
        /// from the Utilities region.
        /// </summary>
        [Header("Play Animation on Awake"), SerializeField] private string m_DefaultAnimation;
        private void Awake()
        {
            if (!string.IsNullOrEmpty(m_DefaultAnimation))
            {
                Debug.Log("Test 0");
                Play(m_DefaultAnimation, loop);
            }
        }
        public SkeletonGraphic Spine { get => m_Spine; set => m_Spine = value; }

        public Animator ShaderAnimation { get => m_ShaderAnimation; set => m_ShaderAnimation = value; }

        public Animator SpriteSheet { get => m_SpriteSheet; set => m_SpriteSheet = value; }

        public VideoPlayer Video { get => m_Video; set => m_Video = value; }

        public ParticleSystem Particle { get => m_Particle; set => m_Particle = value; }

        /// <summary>
        /// A one-argument call binds to this overload rather than the one with a defaulted loop, so
        /// it never loops.
        /// </summary>
        public void Play(string animName)
        {
            Play(animName, false);
        }

        public void Play(string animName, bool loop = false)
        {
            // Reserved names return before Spine or the Animators are tried; only this path sets
            // the video's loop flag.
            if (animName == "VIDEOPLAYER")
            {
                m_Video.isLooping = loop;
                m_Video.Play();
                return;
            }
            else if (animName == "PARTICLE_FX")
            {
                m_Particle.Play();
                return;
            }

            // Spine does not end the call, so a name held by the skeleton and by an Animator plays
            // on both.
            if (m_Spine != null)
            {
                Debug.Log("********Play Spine Animation");
                PlaySpineAnimation(animName, loop);
            }

            if (m_SpriteSheet != null)
            {
                // A match ends the call, so the shader Animator is reached only when the sprite
                // sheet lacks the clip.
                foreach (var clip in m_SpriteSheet.runtimeAnimatorController.animationClips)
                {
                    if (clip.name == animName)
                    {
                        // Re-enabled here because StopAll stops an Animator by disabling it, not
                        // by resetting its state.
                        m_SpriteSheet.enabled = true;
                        m_SpriteSheet.Play(animName);
                        return;
                    }
                }
            }

            if (m_ShaderAnimation != null)
            {
                foreach (var clip in m_ShaderAnimation.runtimeAnimatorController.animationClips)
                {
                    if (clip.name == animName)
                    {
                        m_ShaderAnimation.enabled = true;
                        m_ShaderAnimation.Play(animName);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// With Spine set, any non-reserved name stops every coroutine on this component, including
        /// a running StartPopup, and hides the Spine object whether or not it holds that animation.
        /// </summary>
        public void StopAll(string animName)
        {
            if (animName == "VIDEOPLAYER")
            {
                m_Video.isLooping = false;
                m_Video.Stop();
                return;
            }
            else if (animName == "PARTICLE_FX")
            {
                m_Particle.Stop();
                return;
            }

            if (m_Spine != null)
            {
                Debug.Log("********Stop Spine Animation");
                StopAllCoroutines();
                m_Spine.transform.gameObject.SetActive(false);
            }

            if (m_SpriteSheet != null)
            {
                foreach (var clip in m_SpriteSheet.runtimeAnimatorController.animationClips)
                {
                    if (clip.name == animName)
                    {
                        m_SpriteSheet.enabled = false;
                        return;
                    }
                }
            }

            if (m_ShaderAnimation != null)
            {
                foreach (var clip in m_ShaderAnimation.runtimeAnimatorController.animationClips)
                {
                    if (clip.name == animName)
                    {
                        m_ShaderAnimation.enabled = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The clip is stored first so a "VIDEOPLAYER" name plays it; with any other name it only
        /// stays assigned.
        /// </summary>
        public void PlayAnimation(string animName, bool loop, VideoClip clip)
        {
            m_Video.clip = clip;
            Play(animName, loop);
        }

        public void PlaySpineAnimation(string animName, bool loop = false)
        {
            // As with the Animators in Play, only an animation of this name that the skeleton holds
            // plays, so a name meant for the sprite sheet or shader Animator passes on to them.
            if (m_Spine.Skeleton.Data.FindAnimation(animName) == null) return;
            // Activated because StopAll and StartPopup leave this object hidden.
            m_Spine.transform.gameObject.SetActive(true);
            m_Spine.AnimationState.SetAnimation(0, animName, loop);
        }

        /// <summary>
        /// Must be run with StartCoroutine. The callback fires once the in-animation on the
        /// skeleton field completes, and then the m_Spine object is hidden.
        /// </summary>
        public IEnumerator StartPopup(Action onLoopAnimationStarted = null)
        {
            m_Spine.transform.gameObject.SetActive(true);

            PlayAnimation(inAnimation, false);
            yield return waitForAnimation;
            onLoopAnimationStarted?.Invoke();
            m_Spine.transform.gameObject.SetActive(false);
        }

        #region Utilities
        /// <summary>
        /// Read only by Awake for the default animation.
        /// </summary>
        [SerializeField] private bool loop;

        /// <summary>
        /// This can be a different skeleton from m_Spine: StartPopup animates this one but toggles
        /// m_Spine's object.
        /// </summary>
        [SerializeField] private SkeletonGraphic skeleton;

        [SerializeField]
        private AnimationReferenceAsset inAnimation;

        [SerializeField]
        private AnimationReferenceAsset outAnimation;

        WaitForSpineAnimationComplete waitForAnimation;

        /// <summary>
        /// The wait is built from track 0 right after SetAnimation, so it follows the entry just
        /// started.
        /// </summary>
        private void PlayAnimation(AnimationReferenceAsset asset, bool loop)
        {
            skeleton.AnimationState.SetAnimation(0, asset, loop);
            waitForAnimation = new WaitForSpineAnimationComplete(skeleton.AnimationState.GetCurrent(0));
        }
        #endregion
    }
}
