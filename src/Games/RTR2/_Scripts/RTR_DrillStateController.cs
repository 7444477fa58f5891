//This script controls the state of the drill stage feature.
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.VFX;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// Runs the drilling sequence of the bonus. On the bonus-start event it resets the scene and
    /// gives each drill object a prize. On the start-drilling event it moves the drill down through
    /// the objects in list order, rolling up the prize field and raising the heat gauge, until an
    /// object marked to break the drill or the end of the list is reached.
    /// </summary>
    public class RTR_DrillStateController : MonoBehaviour
    {

        [SerializeField] RTR_DrillBabyDrillController bonusController;


        [Header("Pressure Gauge")]
        [SerializeField] float pointerSize = 8.6f;
        [SerializeField] SymbolType featureSymbol = SymbolType.GOLD;

        [Header("Prize Field")]
        [SerializeField] GameObject prizeHolder;
        [SerializeField] TMP_Text prize;

        [Header("Drill")]
        [SerializeField] RTR_DrillVisualController drill;


        [Header("Drill VFXes")]
        [SerializeField] VisualEffect drillOnStone;
        [SerializeField] List<VisualEffect> soilDrillVFX;
        [SerializeField] Transform pressureGaugePointer;
        [SerializeField] Animator pressureGaugeAnimator;
        

        PressureGaugeController GaugeController;

        /// <summary>
        /// Current and target pairs let each new tween start from the value the last one reached,
        /// so the gauge and the prize counter keep moving on without jumps.
        /// </summary>
        float currentHeatRatio;
        float targetHeatRatio;
        float currentRollUpValue;
        float targetRollUpValue;
        Coroutine drillingRoutine;
        Coroutine rollUpRoutine;
        Coroutine heatRoutine;

        /// <summary>
        /// How many rock layers the drill gets through, from 0 to 3. SetupDrillObjectPrizes sets it
        /// from the prize band.
        /// </summary>
        int rockLayersDrillPasses = 0;
        /// <summary>
        /// Number of objects, counted from the top of the list, that get real prize shares. The
        /// object just after them is the one that breaks the drill.
        /// </summary>
        int objectsWillBeDrilled;
        List<float> customWeights;
        List<float> customFakeWeights;

        [Header("Drill Stage Objects")]
        [SerializeField] List<RTR_DrillBabyDrill_Object> drillObjects = new List<RTR_DrillBabyDrill_Object>();


        [Header("Misc")]
        [SerializeField] Transform interactableObjectsParent;
        [Header("Underground Init")]
        [SerializeField] List<TMP_Text> undergroundPrizes;
        [SerializeField] PlayableDirector drillTransition;
        
        int maxDrillableObjects => drillObjects.Count;

        public event Action EvtDrillingStarted;
        public event Action EvtDrillingPaused;

        /// <summary>
        /// GaugeController is built here and ResetFeature uses it, so the bonus-start event must
        /// not fire before Start has run.
        /// </summary>
        void Start()
        {
            bonusController.EvtStartDrilling += StartDrilling;
            bonusController.OnSkipEvent += OnSkip;
            bonusController.OnBonusStartedEvent += SetupObjects;

            GaugeController = new(pressureGaugeAnimator, pressureGaugePointer);
        }

        void OnDestroy()
        {
            bonusController.EvtStartDrilling -= StartDrilling;
            bonusController.OnSkipEvent -= OnSkip;
            bonusController.OnBonusStartedEvent -= SetupObjects;
        }

        void OnSkip()
        {
            OnDrillingFinished();
        }

        #region Drilling Methods
        void StartDrilling()
        {
            EvtDrillingStarted?.Invoke();
            SetDrillVFX(drillObjects[0]);
            drill.PlaySpineAnimation("drill", true);
            // Moves the drill to a local Y of -10 before the per-object loop starts. Each later
            // drill target is taken as targetY - 10 from this base, while the scene pivot moves
            // the opposite way by targetY.
            drill.DrillMovementTransform.DOLocalMoveY(-10, 3.333f).SetEase(Ease.Linear).onComplete += (() =>
            {
                Drilling();
            });
            prizeHolder.SetActive(true);
            drillTransition.Play();
            drill.StartCameraShake(0.5f);
        }

        void Drilling()
        {
            drillingRoutine = StartCoroutine(DrillingRoutine());
        }

        IEnumerator DrillingRoutine()
        {
            drill.StartCameraShake(0.5f, true);

            // Objects are drilled in list order, each tween timed by its own duration. The loop
            // waits on a completed flag that the tween's onComplete sets.
            for (int i = 0; i < drillObjects.Count; i++)
            {

                RTR_DrillBabyDrill_Object drillObject = drillObjects[i];
                SetDrillVFX(drillObject);
                drillObject.StartDrillingInteraction();

                bool completed = false;
                // Only the last object in the list counts as the jackpot, and it is reached only
                // if no earlier object breaks the drill.
                bool isJackpot = i == drillObjects.Count - 1;
                if (drillObject.type == RTR_DrillBabyDrill_Object.DrillObjectType.ROCK)
                {
                    drill.SetCameraShakeIntensity(1);
                    drill.PlayCameraZoomInOut(40, drillObject.duration, 1.5f, 0.75f);
                }
                else
                {
                    drill.SetCameraShakeIntensity(0.5f);
                }

                // A breaking object stops the drill at 96.5% of its depth and drives the heat to
                // full. After a smoke burst and a 2.5 second pause it plays the break celebration
                // and leaves the loop. No prize from this object is rolled up.
                if (drillObject.willBreakDrill)
                {
                    drill.DrillMovementTransform.DOLocalMoveY(drillObject.targetY * 0.965f - 10, drillObject.duration * 0.965f).SetEase(Ease.Linear).onComplete += (() =>
                    {
                        completed = true;
                    });
                    drill.SceneMovementPivot.DOLocalMoveY(-drillObject.targetY * 0.965f, drillObject.duration * 0.965f).SetEase(Ease.Linear);
                    SetHeat(1, drillObject.duration * 0.95f);
                    yield return new WaitWhile(() => !completed);

                    drill.PlayCollectSmokeExplosion();
                    drill.SetEmptyAnimation(1f);
                    StopAllDrillVFX();
                    yield return YieldInstructionUtility.RequestWaitForSeconds(2.5f);

                    drill.PlayPrizeCelebration(RTR_DrillVisualController.CelebrationType.BREAK);
                    break;
                }
                else
                {
                    drill.DrillMovementTransform.DOLocalMoveY(drillObject.targetY - 10, drillObject.duration).SetEase(Ease.Linear).onComplete += (() =>
                    {
                        completed = true;
                    });
                    drill.SceneMovementPivot.DOLocalMoveY(-drillObject.targetY, drillObject.duration).SetEase(Ease.Linear);
                }

                // Oil prizes are not rolled up during the drilling. They are added in one quick
                // roll-up after the celebration, further below.
                if (drillObject.type != RTR_DrillBabyDrill_Object.DrillObjectType.OIL)
                {
                    RollUp(drillObject.prize, drillObject.duration);
                }
                // The heat tween lasts at least 2 seconds. For example, a duration of 1 gives
                // 0.95, which is clamped to 2, so the gauge can still be moving after the drill
                // has stopped.
                SetHeat(drillObject.maxHeat, Mathf.Clamp(drillObject.duration * 0.95f, 2, float.PositiveInfinity));

                yield return new WaitWhile(() => !completed);

                if (drillObject.stopDelay > 0)
                {
                    yield return YieldInstructionUtility.RequestWaitForSeconds(drillObject.stopDelay);
                }

                // An oil object plays a celebration, ends its interaction, then adds its prize
                // over 0.25 seconds, with short pauses before and after.
                if (drillObject.type == RTR_DrillBabyDrill_Object.DrillObjectType.OIL)
                {
                    if (isJackpot)
                    {
                        drill.PlayPrizeCelebration(RTR_DrillVisualController.CelebrationType.JACKPOT);
                    }
                    else
                    {
                        drill.PlayPrizeCelebration(RTR_DrillVisualController.CelebrationType.PRIZE);
                    }

                    drillObject.EndDrillingInteraction();


                    yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
                    RollUp(drillObject.prize, 0.25f);
                    yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f);

                }
            }

            // Reached when the loop runs through the whole list, or after the break celebration.
            OnDrillingFinished();
        }

        void SetDrillVFX(RTR_DrillBabyDrill_Object drillObj)
        {
            StopAllDrillVFX();

            // Turns off every drill effect first, so only one effect plays at a time. Soil uses
            // the effect indexed by the object's stage, rock uses the stone effect at the object's
            // intensity, and any other type shows none.
            if (drillObj.type == RTR_DrillBabyDrill_Object.DrillObjectType.SOIL)
            {
                soilDrillVFX[drillObj.stage].gameObject.SetActive(true);            
            }
            else if (drillObj.type == RTR_DrillBabyDrill_Object.DrillObjectType.ROCK)
            {
                drillOnStone.SetFloat("SpawnRateMultiplier", drillObj.vfxIntensity);
                drillOnStone.gameObject.SetActive(true);
            }
        }

        void StopAllDrillVFX()
        {
            drillOnStone.gameObject.SetActive(false);
            for (int i = 0; i < soilDrillVFX.Count; i++)
            {
                soilDrillVFX[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds targetValue to a running total and tweens the text from the current value to that
        /// total over 90% of the duration. For example, with 0 shown, RollUp(200, 2) and then
        /// RollUp(300, 1) count up to 200 and then from about 200 to 500.
        /// </summary>
        void RollUp(int targetValue, float duration)
        {
            targetRollUpValue += targetValue;
            rollUpRoutine = StartCoroutine(CoroutineUtility.FloatRoutine(currentRollUpValue, targetRollUpValue, duration * 0.9f, EaseStyle.SineEaseOut, (UpdateResult<float> result) =>
            {
                currentRollUpValue = result.value;
                prize.text = PulltabsUtility.FormatCash((int)currentRollUpValue);
            }));

            InvokeAlternatives.Invoke(this, duration * 0.95f, () =>
            {
                PulltabsUtility.FormatCash((int)targetRollUpValue);
            });
        }

        /// <summary>
        /// Tweens the gauge pointer and the drill temperature together from the current ratio to
        /// the given ratio.
        /// </summary>
        void SetHeat(float ratio, float duration)
        {
            targetHeatRatio = ratio;
            heatRoutine = StartCoroutine(CoroutineUtility.FloatRoutine(currentHeatRatio, targetHeatRatio, duration, EaseStyle.SineEaseInOut,
            (UpdateResult<float> result) =>
            {
                currentHeatRatio = result.value;
                GaugeController.SetPressureGaugePointer(currentHeatRatio, pointerSize);
                drill.SetTemperature(currentHeatRatio);
            }));
        }

        #endregion Drilling Methods

        #region Feature Initialization

        /// <summary>
        /// Runs on bonus start. The reset comes first, and break flags are cleared before prizes
        /// are split, so a break flag from an earlier round can't end this round too soon.
        /// </summary>
        void SetupObjects()
        {
            ResetFeature();
            ResetDrillObjects();
            SetupDrillObjectPrizes();
            SetupZoomedOutUndergroundPrizes();
        }

        /// <summary>
        /// Splits the awarded prize over the drill objects. How deep the drill gets depends on the
        /// prize's share of the highest bonus prize in the paytable for featureSymbol.
        /// </summary>
        void SetupDrillObjectPrizes()
        {
            int prize = bonusController.prize;
            int maxPrize = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetHighestBonusPrizeUsingLinQ(featureSymbol).value;

            float prizeRatio = (float)prize / (float)maxPrize;

            // For example, a prize of 300 against a top prize of 1000 gives 0.3, which falls in
            // the second band, so the drill gets through 1 or 2 rock layers.
            if (prizeRatio <= 0.1f)
            {
                rockLayersDrillPasses = 0;
            }
            else if (prizeRatio <= 0.55f)
            {
                rockLayersDrillPasses = UnityEngine.Random.Range(1, 3); // 1 or 2
            }
            else if (prizeRatio <= 0.85f)
            {
                rockLayersDrillPasses = UnityEngine.Random.Range(2, 4); // 2 or 3
            }
            else
            {
                rockLayersDrillPasses = 3;
            }
            
            // In each case the real and fake weight lists have 9 entries between them (1+8, 4+5,
            // 7+2, 9+0), matching a list of nine drill objects. Each real weight list has one
            // entry per object drilled.
            switch (rockLayersDrillPasses)
            {
                case (0):
                    objectsWillBeDrilled = 1;
                    customWeights = new() { 1 };
                    customFakeWeights = new() { 0.5f, 0, 0.1f, 0.2f, 0, 0.05f, 0.15f, 0 };
                    break;

                case (1):
                    objectsWillBeDrilled = 4;
                    customWeights = new() { 0.2f, 0.6f, 0, 0.2f };
                    customFakeWeights = new() { 0.6f, 0, 0.1f, 0.3f, 0 };
                    break;

                case (2):
                    objectsWillBeDrilled = 7;
                    customWeights = new() { 0.1f, 0.4f, 0, 0.1f, 0.3f, 0, 0.1f };
                    customFakeWeights = new() { 1, 0 };
                    break;

                case (3):
                    objectsWillBeDrilled = 9;
                    customWeights = new() { 0.45f, 0, 0.1f, 0.2f, 0, 0.05f, 0.15f, 0, 0.05f };
                    customFakeWeights = new();
                    break;
            }

            // The real prize shares go to the first objectsWillBeDrilled objects by index, so the
            // list must hold at least that many objects.
            List<int> drilledObjectPrizes = PulltabsUtility.SplitValue(prize, objectsWillBeDrilled, false, customWeights);
            for (int i = 0; i < drilledObjectPrizes.Count; i++)
            {
                drillObjects[i].prize = drilledObjectPrizes[i];
            }


            // If not every object is drilled, the first undrilled object breaks the drill. What is
            // left of the top prize is split over it and the objects below it, so the prizes that
            // are never reached add up to the highest prize.
            if (objectsWillBeDrilled < maxDrillableObjects)
            {
                //setup drill with extra prizes
                drillObjects[objectsWillBeDrilled].willBreakDrill = true;
                List<int> fakePrizes = PulltabsUtility.SplitValue(maxPrize - prize, maxDrillableObjects - objectsWillBeDrilled, false, customFakeWeights);

                for (int i = 0; i < fakePrizes.Count; i++)
                {
                    drillObjects[i + objectsWillBeDrilled].prize = fakePrizes[i];
                }
            }

        }

        /// <summary>
        /// Fills the zoomed-out labels in list order with the prize of each oil object.
        /// undergroundPrizes needs one label for each oil object.
        /// </summary>
        void SetupZoomedOutUndergroundPrizes()
        {
            //Initialize zoomed out screen
            int oilIndex = 0;
            for (int i = 0; i < drillObjects.Count; i++)
            {
                if (drillObjects[i].type == RTR_DrillBabyDrill_Object.DrillObjectType.OIL)
                {
                    undergroundPrizes[oilIndex].text = PulltabsUtility.FormatCashNoCents(drillObjects[i].prize);
                    oilIndex++;
                }
            }
        }

        /// <summary>
        /// Puts the drill, scene pivot, gauge, prize field, objects, timeline, effects and visuals
        /// back to their starting state. It also zeroes the heat and roll-up values that the next
        /// tweens start from.
        /// </summary>
        void ResetFeature()
        {
            drill.SceneMovementPivot.localPosition = Vector3.zero;
            drill.DrillMovementTransform.localPosition = new Vector3(0, 0, 0);
            GaugeController.ResetState();
            prize.text = PulltabsUtility.FormatCash(0);
            prizeHolder.SetActive(false);
            for (int i = 0; i < drillObjects.Count; i++)
            {
                drillObjects[i].ResetObject();
            }
            currentHeatRatio = 0;
            targetHeatRatio = 0;
            currentRollUpValue = 0;
            targetRollUpValue = 0;
            drillTransition.Stop();
            drillTransition.time = 0;
            StopAllDrillVFX();
            drill.ResetVisuals();
        }

        void ResetDrillObjects()
        {
            for (int i = 0; i < drillObjects.Count; i++)
            {
                drillObjects[i].prize = 0;
                drillObjects[i].willBreakDrill = false;
            }
        } 
        #endregion Feature Initialization

        /// <summary>
        /// Also reached from the skip event, so skipping stops the sequence wherever it is and
        /// hands control back to the bonus controller.
        /// </summary>
        void OnDrillingFinished()
        {
            StopDrillingRoutine();
            drill.SetEmptyAnimation(1f);
            bonusController.OnDrillingFinished();
        }

        void StopDrillingRoutine()
        {
            if (drillingRoutine != null)
            {
                StopCoroutine(drillingRoutine);
            }
            if (rollUpRoutine != null)
            {
                StopCoroutine(rollUpRoutine);
            }

            if (heatRoutine != null)
            {
                StopCoroutine(heatRoutine);
            }
            drill.StopAllDrillingVisuals();
            StopAllDrillVFX();
            // Shows the full awarded prize whatever the roll-up had reached, so stopping early
            // still leaves the final value on screen.
            prize.text = PulltabsUtility.FormatCash(bonusController.prize);
            EvtDrillingPaused?.Invoke();
        }
    }
}
