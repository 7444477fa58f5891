/*
 * Drives one pickable coin. It stores its pick data, tosses into the air and plays the value
 * timeline on reveal, shows its prize as normal and grayed text, and can fly the prize text to a
 * target. Start records the coin's world position, scale and the two text positions, and
 * ResetState writes those back, so Start must run before the first reset. GoToInitialPosition
 * lifts the coin and then drops it onto a pivot while the flip timeline plays, and
 * GoToPrizeStagePosition slides it to a prize-stage point. Alpha can be set at once or tweened
 * down to zero.
 */
using System;
using System.Collections;
using DG.Tweening;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Ease = DG.Tweening.Ease;

namespace Slot.ELNEVIA
{
    public class FG2Slot_CollectorCoinItem : MonoBehaviour
    {
        /// <summary>
        /// Null until SetPick or RevealCoin has run.
        /// </summary>
        public FG2Slot_CollectorPickData PickData => collectorPickData;

        public int index;

        /// <summary>
        /// Coin SpriteRenderer (Front Side)
        /// </summary>
        [SerializeField]
        private SpriteRenderer coinSpriteRenderer;

        [SerializeField]
        private GameObject prizeGroup;

        [SerializeField]
        private TMP_Text prizeText;

        [SerializeField]
        private TMP_Text grayedPrizeText;

        [SerializeField]
        private PlayableDirector revealDirector;

        [SerializeField]
        private PlayableAsset flipAnimationAsset;

        [SerializeField]
        private PlayableAsset valueAnimationAsset;

        [SerializeField]
        private float airFlipPower = 1f;

        [SerializeField]
        private float airFlipDuration = 0.5f;

        [SerializeField]
        private Vector3 airFlipDistance;

        [SerializeField]
        private float moveCoinTextDuration;

        [Header("Initial Stage Configuration")]
        [SerializeField]
        private Transform initialTransformPivot;

        [SerializeField]
        private float coinUpMovementDuration = 1f;

        [SerializeField]
        private float coinDownMovementDuration = 1f;

        [SerializeField]
        private float coinUpMovementAmount = 3f;

        [Header("Prize Stage Configuration")]
        [SerializeField]
        private Transform prizeStageTransform;

        [SerializeField]
        private float prizeStageMoveDuration = 0.5f;

        [Header("VFX Configuration")]
        [SerializeField]
        private ParticleSystem fireworkVfx;

        [SerializeField]
        private ParticleSystem tossCoinVfx;

        /// <summary>
        /// Captured in Start together with the fields below; ResetState restores them.
        /// </summary>
        private Vector3 initialPosition;

        private Vector3 initialLocalScale;

        private Vector3 initialCoinPrizeTextPosition;

        private Vector3 initialCoinPrizeTextPositionGrayed;

        private FG2Slot_CollectorPickData collectorPickData;

        private void Start()
        {
            initialPosition = transform.position;
            initialLocalScale = transform.localScale;
            initialCoinPrizeTextPosition = prizeText.transform.localPosition;
            initialCoinPrizeTextPositionGrayed = grayedPrizeText.transform.localPosition;
        }

        public void SetPick(FG2Slot_CollectorPickData pick)
        {
            // Every pick assignment also plays the toss effect, if one is assigned.
            collectorPickData = pick;
            TriggerTossCoinVFX();
        }

        public void GoToPrizeStagePosition()
        {
            // Starts a tween without waiting for it; the move finishes prizeStageMoveDuration
            // seconds later.
            transform.DOMove(prizeStageTransform.position, prizeStageMoveDuration);
        }

        public void GoToInitialPosition()
        {
            // The flip asset stays assigned, so the second Play in the completion callback uses it
            // again, unless another asset was set in the meantime.
            revealDirector.playableAsset = flipAnimationAsset;
            revealDirector.Play();
            Vector3 endValue = transform.position;
            endValue.y += coinUpMovementAmount;
            // The scale tween spans both legs, so with the 1 s defaults the coin reaches the
            // pivot's scale after 2 s, as it lands.
            transform.DOScale(initialTransformPivot.localScale, coinUpMovementDuration + coinDownMovementDuration);
            // The up leg targets coinUpMovementAmount above the current position (3 units by
            // default). Only when it completes does the down leg to the pivot start.
            TweenSettingsExtensions.OnComplete(transform.DOMove(endValue, coinUpMovementDuration), delegate
            {
                revealDirector.Play();
                transform.DOMove(initialTransformPivot.position, coinDownMovementDuration);
            });
        }

        /// <summary>
        /// The callback receives PickData.Value, so a pick must have been set first. On arrival the
        /// text object is hidden, not cleared.
        /// </summary>
        public IEnumerator MoveCoinTextTo(Vector3 endPosition, Action<int> onCoinTextMovementFinish = null)
        {
            TMP_Text actualCoinText = prizeText;
            yield return TweenSettingsExtensions.OnComplete(actualCoinText.gameObject.transform.DOMove(endPosition, moveCoinTextDuration), delegate
            {
                actualCoinText.gameObject.SetActive(false);
                onCoinTextMovementFinish?.Invoke(PickData.Value);
            }).WaitForCompletion();
        }

        /// <summary>
        /// Overload without a callback. It leaves the text active and empties it after arrival.
        /// </summary>
        public IEnumerator MoveCoinTextTo(Vector3 endPosition)
        {
            yield return prizeText.transform.DOMove(endPosition, moveCoinTextDuration).WaitForCompletion();
            prizeText.text = string.Empty;
        }

        /// <summary>
        /// Both texts get the same formatted value. ShowPrize or ShowGreyTextOnly decides which of
        /// them is visible.
        /// </summary>
        private void UpdatePrizeText(int value)
        {
            prizeText.text = PulltabsUtility.FormatCash(value);
            grayedPrizeText.text = PulltabsUtility.FormatCash(value);
        }

        /// <summary>
        /// Only the grayed text is visible; the normal text keeps whatever it held before.
        /// </summary>
        public void ShowGreyTextOnly(int value)
        {
            grayedPrizeText.text = PulltabsUtility.FormatCash(value);
            prizeGroup.gameObject.SetActive(value: true);
            grayedPrizeText.gameObject.SetActive(true);
            prizeText.gameObject.SetActive(false);
        }

        public IEnumerator RevealCoin(FG2Slot_CollectorPickData pickData, Action onSelected = null)
        {
            SetPick(pickData);
            // Replaces the flip asset; GoToInitialPosition sets the flip asset back before it
            // plays.
            revealDirector.playableAsset = valueAnimationAsset;
            Vector3 airFlipPosition = transform.position + airFlipDistance;
            // A single jump by airFlipDistance from the current position, airFlipPower high, over
            // airFlipDuration. The jump is not awaited.
            transform.DOJump(airFlipPosition, airFlipPower, 1, airFlipDuration);
            revealDirector.Play();
            // Yields one frame, so waiting callers resume right after the jump and timeline start,
            // not when they end.
            yield return null;
        }

        public void ShowPrize(int value)
        {
            UpdatePrizeText(value);
            prizeGroup.gameObject.SetActive(value: true);
            prizeText.gameObject.SetActive(true);
            // Unlike ShowGreyTextOnly, this shows both the normal and the grayed text.
            grayedPrizeText.gameObject.SetActive(true);
        }

        private void TriggerTossCoinVFX()
        {
            if (tossCoinVfx != null)
            {
                tossCoinVfx.Play();
            }
        }

        /// <summary>
        /// Each flag resets one part: the transform, the text content and positions, or the prize
        /// group's visibility. All three default to true.
        /// </summary>
        public void ResetState(bool initialPosAndScale = true, bool price = true, bool hidePrizeCoinSR = true)
        {
            if (initialPosAndScale)
            {
                transform.position = initialPosition;
                transform.localScale = initialLocalScale;
            }

            if (price)
            {
                prizeText.text = string.Empty;
                grayedPrizeText.text = string.Empty;
                prizeText.transform.localPosition = initialCoinPrizeTextPosition;
                grayedPrizeText.transform.localPosition = initialCoinPrizeTextPositionGrayed;
            }

            if (hidePrizeCoinSR)
            {
                prizeGroup.SetActive(false);
            }
        }

        public void SetAlpha(float value)
        {
            Color color = coinSpriteRenderer.color;
            color.a = value;
            coinSpriteRenderer.color = color;
        }

        /// <summary>
        /// Tweens a local copy of the colour and writes it back on each update with InOutCubic
        /// easing, so the coin is fully transparent after time seconds. The position and texts are
        /// left unchanged.
        /// </summary>
        public void FadeOut(float time)
        {
            Color color = coinSpriteRenderer.color;
            Tween tween = DOTween.To(() => color.a, delegate(float x)
            {
                color.a = x;
            }, 0f, time).OnUpdate(delegate
            {
                coinSpriteRenderer.color = color;
            });
            tween.SetEase(Ease.InOutCubic);
        }

        private IEnumerator StartFadeOut()
        {
            while (coinSpriteRenderer.color.a > 0f)
            {
                Color color = coinSpriteRenderer.color;
                color.a -= Time.deltaTime;
                if (color.a < 0f)
                {
                    color.a = 0f;
                }

                coinSpriteRenderer.color = color;
                yield return null;
            }

            ResetState(initialPosAndScale: false, price: true, hidePrizeCoinSR: false);
        }
    }
}
