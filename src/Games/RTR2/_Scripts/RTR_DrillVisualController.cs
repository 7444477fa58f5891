/*
 * Drives what the drill looks like and how the camera moves, on behalf of a controller that calls
 * its public methods and tweens the two exposed transforms. It sets the Spine animation, the
 * temperature value on the drill material and sparks effect, the smoke and celebration animator
 * triggers, an endless camera shake and a camera zoom in and out. StopAllDrillingVisuals kills the
 * transform tweens and ends the shake and the zoom together. The camera's starting field of view
 * is read in Start, so zoom calls made before Start would start from and return to zero.
 */
using System;
using DG.Tweening;
using QuavoVia.Easing;
using Spine.Unity;
using UnityEngine;
using UnityEngine.VFX;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// Holds the drill's visual references and the camera state that the drill state controller
    /// uses while drilling.
    /// </summary>
    public class RTR_DrillVisualController : MonoBehaviour
    {
        [Header("Main References")]
        [SerializeField] SkeletonAnimation drillSkeleton;
        [SerializeField] Material drillMaterial;
        [SerializeField] Camera featureCam;
        

        [Header("VFX & Animations")]
        [SerializeField] VisualEffect sparksVFX;
        [SerializeField] Animator collectSmoke;
        [SerializeField] GameObject engineSmokeHolder;
        [SerializeField] float engineSmokeDelay;
        [SerializeField] Animator prizeCelebration;

        [Header("Transforms")]
        [SerializeField] Transform sceneMovementPivot;
        [SerializeField] Transform drillMovementTransform;
        public Transform SceneMovementPivot => sceneMovementPivot;
        public Transform DrillMovementTransform => drillMovementTransform;
        
        [Header("Camera Shake")]
        [SerializeField] Transform shakeRoot;
        [SerializeField] Shaker shaker;

        Vector3 shakeRootInitialPos;
        Coroutine cameraShakeRoutine;
        float shakeMultiplier = 1;

        float camInitialFOV;
        Coroutine zoomRoutine;

        public event Action OnResetVisuals;

        /// <summary>
        /// Delayed engine-smoke calls are scheduled on this game controller instance rather than on
        /// this component.
        /// </summary>
        AbstractGameController gameController => Singleton<AbstractGameController>.Instance;


        void Start()
        {
            camInitialFOV = featureCam.fieldOfView;
        }


        public void ResetVisuals()
        {
            SetEmptyAnimation();
            SetTemperature(0);
            SetEngineSmokeActive(false);
            OnResetVisuals?.Invoke();
        }

        public void PlaySpineAnimation(string animationName, bool loop = false)
        {
            drillSkeleton.AnimationState.SetAnimation(0, animationName, loop);
        }

        public void SetEmptyAnimation(float mix = 0)
        {
            drillSkeleton.AnimationState.SetEmptyAnimations(mix);
        }

        /// <summary>
        /// The offsets mean a value of 0 sends 0.2 to the material and 0.4 to the sparks effect.
        /// </summary>
        public void SetTemperature(float value)
        {
            drillMaterial.SetFloat("Temperature", value + 0.2f);
            sparksVFX.SetFloat("Temperature", value + 0.4f);
        }

        public enum CelebrationType
        {
            PRIZE,
            JACKPOT,
            BREAK
        }

        public void PlayCollectSmokeExplosion()
        {
            collectSmoke.SetTrigger("Animate");
            SetEngineSmokeActive(true, engineSmokeDelay);
        }

        public void PlayPrizeCelebration(CelebrationType type)
        {
            if (type == CelebrationType.PRIZE)
            {
                prizeCelebration.SetTrigger("Animate");
            }
            else if (type == CelebrationType.JACKPOT)
            {
                prizeCelebration.SetTrigger("AnimateJackpot");
            }
            else
            {
                prizeCelebration.SetTrigger("AnimateBreak");
            }

        }

        public void SetEngineSmokeActive(bool value, float delay = 0)
        {
            InvokeAlternatives.Invoke(gameController, delay, () =>
            {
                engineSmokeHolder.SetActive(value);
            });
        }


        #region Camera Methods
        /// <summary>
        /// Sets the base position for the shake, either the root's current position or a fixed
        /// position, and stops any shake already running without moving the root. The shaker then
        /// runs with no end. Each update puts the root at the base plus the shake offset times
        /// shakeMultiplier, and the root goes back to the base when the shake ends.
        /// </summary>
        public void StartCameraShake(float intensity = 1, bool useCustomRootInitialPos = false)
        {

            //useCustomRootInitialPosition is used to fix buggy positions on the smaller drills of the underground sequence
            if (useCustomRootInitialPos)
            {
                shakeRootInitialPos = shakeRoot.position;
            }
            else
            {
                shakeRootInitialPos = new Vector3(80, -19.2f, -33);
            }
            StopCameraShake(false);

            shakeMultiplier = intensity;
            shaker.duration = float.PositiveInfinity;

            cameraShakeRoutine = shaker.Play(this, (Vector3 shakeResult) =>
            {
                shakeRoot.transform.position = shakeRootInitialPos + shakeResult * shakeMultiplier;
            },
            () =>
            {
                shakeRoot.position = shakeRootInitialPos;
            });
        }

        public void StopCameraShake(bool resetRoot = true)
        {
            if (cameraShakeRoutine != null)
            {
                StopCoroutine(cameraShakeRoutine);
                cameraShakeRoutine = null;
            }

            shaker.Stop();
            if (resetRoot)
            {
                ResetShakerRootPosition();
            }
        }

        public void ResetShakerRootPosition()
        {
            shakeRoot.position = shakeRootInitialPos;
        }

        /// <summary>
        /// Changes the strength of a running shake on its next update without restarting it.
        /// </summary>
        public void SetCameraShakeIntensity(float value)
        {
            shakeMultiplier = value;
        }

        /// <summary>
        /// Zooms from the starting field of view, not the current one, to targetFOV, holds for
        /// zoomedDuration, then zooms back. zoomRoutine is replaced by the zoom-out routine once
        /// that starts.
        /// </summary>
        public void PlayCameraZoomInOut(float targetFOV, float zoomInDuration, float zoomedDuration, float zoomOutDuration)
        {
            zoomRoutine = StartCoroutine(CoroutineUtility.FloatRoutine(camInitialFOV, targetFOV, zoomInDuration, EaseStyle.SineEaseInOut, (UpdateResult<float> update) =>
            {
                featureCam.fieldOfView = update.value;
            },
            () =>
            {
                featureCam.fieldOfView = targetFOV;
                InvokeAlternatives.Invoke(this, zoomedDuration, () =>
                {
                    zoomRoutine = StartCoroutine(CoroutineUtility.FloatRoutine(targetFOV, camInitialFOV, zoomOutDuration, EaseStyle.SineEaseInOut, (UpdateResult<float> update) =>
                    {
                        featureCam.fieldOfView = update.value;
                    }));
                });
            }));
        }

        /// <summary>
        /// Stops whichever zoom coroutine is stored and sets the starting field of view back at
        /// once.
        /// </summary>
        public void StopCameraZoom()
        {
            if (zoomRoutine != null)
            {
                StopCoroutine(zoomRoutine);
            }
            featureCam.fieldOfView = camInitialFOV;
        }
        #endregion Camera Methods

        public void StopAllDrillingVisuals()
        {
            DrillMovementTransform.DOKill();
            SceneMovementPivot.DOKill();
            StopCameraShake();
            StopCameraZoom();
        }
    }
}
