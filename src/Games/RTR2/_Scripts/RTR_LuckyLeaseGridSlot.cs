/*
 * Extends a grid slot with what the bonus grid needs: a prize label, a blocked flag for landed
 * firelink symbols, and several animations. Prize text is formatted from an integer value, and
 * CollectPrizeRoutine flies that text to a screen point. Expect and EndExpectation start and stop
 * a pulsing scale loop. TriggerAnimation plays a per-symbol timeline once, when a symbol first
 * becomes blocked, and raises sorting orders that are lowered again two seconds later. The
 * remaining methods forward to the slot symbol cast as RTR_LuckyLeaseGridSlotSymbol.
 */
using System.Collections;
using _Core._Scripts.Utility;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Games.RTR2._Scripts.Grid;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using _Core._Scripts;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseGridSlot : AbstractGridSlot
    {
        public bool blockedRevealSlot { get; private set; }
        /// <summary>
        /// Used as the duration of the final shrink in CollectPrizeRoutine.
        /// </summary>
        public const float RestDurationToFinishAnimation = 0.4f;
        public const float RestDurationToFinishAnimationDelay = 0.3f;

        /// <summary>
        /// The pulse scales from 1 to 1.1 in 0.17 s, then alternates 1.1 to 0.9 and 0.9 to 1.1,
        /// taking 0.35 s each.
        /// </summary>
        private AnimRoutineConfigVector3 popInStartConfig = new AnimRoutineConfigVector3
        (Vector3.one, Vector3.one * 1.1f, 0.17f);

        private AnimRoutineConfigVector3 popOutConfig = new AnimRoutineConfigVector3
        (Vector3.one * 1.1f, Vector3.one * 0.9f, 0.35f);

        private AnimRoutineConfigVector3 popInConfig = new AnimRoutineConfigVector3
        (Vector3.one * 0.9f, Vector3.one * 1.1f, 0.35f);

        /// <summary>
        /// Its start is overwritten with the current scale at each use, so only the end of 1 and
        /// the 0.35 s duration are fixed.
        /// </summary>
        private AnimRoutineConfigVector3 resetConfig = new AnimRoutineConfigVector3
        (Vector3.zero, Vector3.one, 0.35f);

        [TooltipAttribute("Prize of firelink symbol")]
        public TMP_Text prizeValueText;

        [SerializeField] private PlayableDirector winlineFrameAnimationDirector;
        [SerializeField] private RTR_SymbolConfigScriptableObject symbolsAnimationConfig;

        private const float collectScaleDuration = 0.5f;
        private const float collectDelayDuration = 0.1f;

        private Coroutine popAnimation;

        [SerializeField]
        protected PlayableDirector symbolAnimationDirector;

        /// <summary>
        /// Set when a slot first becomes blocked and cleared by TriggerAnimation once the landing
        /// timeline has played.
        /// </summary>
        public bool newlyLandedSpecialSymbol;
        private int currentWager;

        internal void SetCurrentWager(int wager)
        {
            currentWager = wager;
        }

        internal void EnablePrizeText()
        {
            prizeValueText.gameObject.SetActive(true);
        }

        /// <summary>
        /// Restores default scale, position and sorting orders (25 for text, 18 for the symbol),
        /// and hides and empties the text. It also clears both flags, so the slot can be hidden and
        /// revealed again and its next firelink landing counts as new.
        /// </summary>
        public void Reset()
        {
            prizeValueText.transform.localScale = Vector3.one;
            prizeValueText.gameObject.SetActive(false);
            SlotSymbol.transform.localPosition = Vector3.zero;
            prizeValueText.GetComponent<Renderer>().sortingOrder = 25;
            SlotSymbol.SetSortingOrder(18);

            SetDarkenSymbol();
            prizeValueText.text = string.Empty;
            blockedRevealSlot = false;
            newlyLandedSpecialSymbol = false;
            (SlotSymbol as RTR_LuckyLeaseGridSlotSymbol).SetMaskInteraction(SpriteMaskInteraction.VisibleInsideMask);
        }

        /// <summary>
        /// The skip path stops every coroutine on this slot, including the pulse and collect
        /// routines, then hides the text at normal scale.
        /// </summary>
        public void SetFirelinkSymbol(bool isSkip = false)
        {
            if (isSkip)
            {
                StopAllCoroutines();
                prizeValueText.transform.localScale = Vector3.one;
                prizeValueText.gameObject.SetActive(false);
                return;
            }
            prizeValueText.gameObject.SetActive(true);
        }

        /// <summary>
        /// The new-landing flag is raised only on the first block. Later calls find it already
        /// cleared by TriggerAnimation, so the timeline plays once per landing.
        /// </summary>
        public void SetBlockRevealSlot()
        {
            if (!blockedRevealSlot)
            {
                newlyLandedSpecialSymbol = true;
            }
            blockedRevealSlot = true;
            TriggerAnimation();
        }

        public void SetDarkenSymbol()
        {
            SetColor(darkenColor);
        }

        /// <summary>
        /// A zero or negative prize hides the text and darkens the slot. Otherwise a nonzero
        /// remainder modulo 100 picks FormatCash: 250 leaves 50 and uses it. A multiple of 100 such
        /// as 300 uses FormatCashNoCents.
        /// </summary>
        public void SetPrizeValue(int prize)
        {
            if (prize <= 0)
            {
                prizeValueText.gameObject.SetActive(false);
                SetColor(darkenColor);
                return;
            }

            if ((prize % 100) > 0)
            {
                prizeValueText.text = PulltabsUtility.FormatCash(prize, false);
            }
            else
            {
                prizeValueText.text = PulltabsUtility.FormatCashNoCents(prize);
            }
            SetColor(Color.white);
        }
        /// <summary>
        /// Equals the routine's own waits, 0.5 s of scale-up plus 0.1 s of delay. The 0.8 s move
        /// and the final shrink keep running after that.
        /// </summary>
        public float CollectPrizeRoutineDuration { get { return 0.6f; } }

        public IEnumerator CollectPrizeRoutine(Vector3 destination, TextMeshProUGUI dynamicTextToAnimate, Camera camera)
        {
            prizeValueText.gameObject.SetActive(false);
            dynamicTextToAnimate.text = prizeValueText.text;

            // The label being animated is screen-space UI text, so the slot text's world position
            // is converted through the given camera. The destination is interpolated in that same
            // space.
            var startPos = dynamicTextToAnimate.transform.position = camera.WorldToScreenPoint(prizeValueText.transform.position);

            StartCoroutine(CoroutineUtility.EaseRoutine(0.8f, EaseStyle.QuadEaseInOut,
                (t, v) =>
                {
                    dynamicTextToAnimate.transform.position = Vector3.Lerp(startPos, destination, v);
                }));
            yield return dynamicTextToAnimate.transform.DOScale(1.6f, collectScaleDuration).SetEase(Ease.InQuad).WaitForCompletion();
            yield return WaitForSecondsCustom.Get(collectDelayDuration);

            dynamicTextToAnimate.transform.DOScale(.6f, 0.2f).SetEase(Ease.OutQuad);
            dynamicTextToAnimate.transform.DOScale(0, RestDurationToFinishAnimation).SetEase(Ease.OutQuad);
        }

        public override void Expect()
        {
            popAnimation = StartCoroutine(PopAnimation());
        }

        public void EndExpectation()
        {
            // Stops the loop, then eases from whatever scale it reached back to 1 over 0.35 s.
            StopPopAnimation();
            StartCoroutine(ResetOriginalScaleAnimation());
        }

        IEnumerator PopAnimation()
        {
            yield return CoroutineUtility.ScaleTo(popInStartConfig, SlotSymbol.transform, new Interpolator(EaseStyle.QuadEaseOut), null, UpdateResult);

            while (true)
            {
                yield return CoroutineUtility.ScaleTo(popOutConfig, SlotSymbol.transform, new Interpolator(EaseStyle.QuadEaseInOut), null, UpdateResult);
                yield return CoroutineUtility.ScaleTo(popInConfig, SlotSymbol.transform, new Interpolator(EaseStyle.QuadEaseOut), null, UpdateResult);
            }
        }

        IEnumerator ResetOriginalScaleAnimation()
        {
            resetConfig.Start = SlotSymbol.transform.localScale;
            yield return CoroutineUtility.ScaleTo(resetConfig, SlotSymbol.transform, new Interpolator(EaseStyle.Linear), null, UpdateResult);
        }

        void UpdateResult(UpdateResult<Vector3> result)
        {
            SlotSymbol.transform.localScale = result.value;
        }

        void StopPopAnimation()
        {
            if (popAnimation != null)
                StopCoroutine(popAnimation);
        }

        #region TriggerAnimation
        /// <summary>
        /// The timeline plays only for a newly landed symbol whose config has a win-line director,
        /// and clearing the flag keeps it to once. ResetSorting is scheduled by name on every call,
        /// 2 s later, whether or not the timeline played.
        /// </summary>
        public override void TriggerAnimation()
        {
            var config = GetSymbolConfig();

            if (newlyLandedSpecialSymbol && config.HasValue && config.Value.SymbolWinLineDirector)
            {
                Singleton<SoundManager>.Instance.PlaySingle("DFR2_coin_win");
                SlotSymbol.SetSortingOrder(24);
                prizeValueText.GetComponent<Renderer>().sortingOrder = 26;
                PlayAnimationDirector(config.Value.SymbolWinLineDirector);
                newlyLandedSpecialSymbol = false;
            }

            Invoke("ResetSorting", 2f);
        }

        private void ResetSorting()
        {
            (SlotSymbol as RTR_LuckyLeaseGridSlotSymbol).ResetOrder();
            prizeValueText.GetComponent<Renderer>().sortingOrder = 20;
        }

        private void PlayAnimationDirector(TimelineAsset timelineAsset)
        {
            symbolAnimationDirector.playableAsset = timelineAsset;
            // With wrap mode None the timeline neither holds its last frame nor loops after it
            // ends.
            symbolAnimationDirector.extrapolationMode = DirectorWrapMode.None;
            symbolAnimationDirector.Play();
        }

        /// <summary>
        /// Returns the first config matching this slot's symbol type, or null when none matches.
        /// </summary>
        private SymbolConfig? GetSymbolConfig()
        {
            for (var i = 0; i < symbolsAnimationConfig.SymbolConfigs.Count; i++)
            {
                var config = symbolsAnimationConfig.SymbolConfigs[i];
                if (Symbol == config.SymbolType)
                {
                    return config;
                }
            }

            return null;
        }
        #endregion

        public void ToggleTheSprite(bool toggle)
        {
            (slotSymbol as RTR_LuckyLeaseGridSlotSymbol).ToggleSprite(toggle);
        }
        public void RandomSprite(Sprite sprite)
        {
            (slotSymbol as RTR_LuckyLeaseGridSlotSymbol).UpdateRandomSprite(sprite);
        }

        public void AddSpriteBackTheParent()
        {
            (slotSymbol as RTR_LuckyLeaseGridSlotSymbol).AddBackToParent();
        }

        public void UpdateSpawnPoint()
        {
            (slotSymbol as RTR_LuckyLeaseGridSlotSymbol).UpdateTheSpawnPoint();
        }
        public void SetSpawnPoint(Transform spawnPoint)
        {
            (slotSymbol as RTR_LuckyLeaseGridSlotSymbol).SetSpawnPosition(spawnPoint);
        }
    }
}
