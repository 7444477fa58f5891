/*
 * Drives one pickable coin in the collector feature: clicking it raises OnCoinSelected, and the
 * caller then drives its reveal, movement and prize display. RevealCoin stores the pick data,
 * plays the toss effect, starts the value timeline and arcs the coin sideways. ShowPrize or
 * ShowGreyTextOnly then fill and show the prize texts, and MoveCoinTextTo flies the text to a
 * target. Start records the starting position, scale and text offsets, and ResetState uses them to
 * restore the coin, so Start must run before any reset. The tweens use DOTween and the reveal
 * animations share a single PlayableDirector whose asset is swapped per step.
 */
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using QuavoVia.Easing;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
namespace DoubleEagle
{
    public class DE_CollectorCoinItem : MonoBehaviour
    {
        public int index;

        [SerializeField] private SpriteRenderer coinSpriteRenderer;
        [SerializeField] private GameObject prizeGroup;
        [SerializeField] private TMP_Text prizeText;
        [SerializeField] private TMP_Text grayedPrizeText;
        [SerializeField] private SpriteButton interactionButton;
        
        [SerializeField] private PlayableDirector revealDirector;
        [SerializeField] private PlayableAsset flipAnimationAsset;
        [SerializeField] private PlayableAsset valueAnimationAsset;
        [SerializeField] private Vector3 airFlipDistance;
        [SerializeField] private float airFlipPower = 1f;
        [SerializeField] private float airFlipDuration = 0.5f;
        [SerializeField] private float coinUpMovementDuration = 1f;
        [SerializeField] private float coinDownMovementDuration = 1f;
        [SerializeField] private float coinUpMovementAmount = 3f;
        [SerializeField] private float prizeStageMoveDuration = 0.5f;
        [SerializeField] private float moveCoinTextDuration;
        
        [Header("Initial Stage Configuration")]
        [SerializeField] private Transform initialTransformPivot;
        
        [Header("Prize Stage Configuration")]
        [SerializeField] private Transform prizeStageTransform;
        
        [Header("VFX Configuration")]
        [SerializeField] private ParticleSystem fireworkVfx;
        [SerializeField] private ParticleSystem tossCoinVfx;

        [SerializeField] private Sprite CoinBackSide;
        [SerializeField] private Sprite CoinFrontSide;
        public GameObject squareBackBg;
        private Vector3 initialPosition;
        private Vector3 initialLocalScale;

        private Vector3 initialCoinPrizeTextPosition;
        private Vector3 initialCoinPrizeTextPositionGrayed;

        public SpriteButton InteractionButton => interactionButton;
        
        [Header("Visual Glow")]
        [SerializeField] private GameObject selectedGlow;
        
        public event System.Action<DE_CollectorCoinItem> OnCoinSelected;

        public bool Interactable { set => interactionButton.Interactable = value; }
        public bool Enable { set => interactionButton.gameObject.SetActive(value); }

        private DE_CollectorPickData collectorPickData;
        public DE_CollectorPickData PickData => collectorPickData;

        private void Awake()
        {
            // The lambda ignores the clicked button argument and reports this coin, so listeners
            // can tell which coin of a group was chosen.
            interactionButton.onClickEvent += buttonClicked => OnCoinSelected?.Invoke(this);
        }

        private void Start()
        {
            initialPosition = transform.position;
            initialLocalScale = transform.localScale;

            initialCoinPrizeTextPosition = prizeText.transform.localPosition;
            initialCoinPrizeTextPositionGrayed = grayedPrizeText.transform.localPosition;

            // The button object is switched on but left non-interactable, so a coin shows its
            // button yet ignores clicks until a caller sets Interactable to true.
            interactionButton.gameObject.SetActive(true);

            Interactable = false;
        }

        public void ShowBackSide(bool value)
        {
            // True shows the back sprite and false shows the front sprite.
            coinSpriteRenderer.sprite = value ? CoinBackSide : CoinFrontSide;
        }

        public void SetPick(DE_CollectorPickData pick)
        {
            collectorPickData = pick;

            TriggerTossCoinVFX();
        }

        public void GoToPrizeStagePosition()
        {
            // Only the position is tweened, over prizeStageMoveDuration, which defaults to half a
            // second.
            transform.DOMove(prizeStageTransform.position, prizeStageMoveDuration);
        }

        public void GoToInitialPosition()
        {
            // The director is set to the flip asset here and played twice: once at the start of
            // the lift and again at the peak, as the coin starts to fall.
            revealDirector.playableAsset = flipAnimationAsset;
            revealDirector.Play();

            var peakPosition = transform.position;
            // The peak is measured from the current position, so with the default amount of 3 a
            // coin at y = 1 rises to y = 4 before dropping to the pivot.
            peakPosition.y += coinUpMovementAmount;

            // The scale tween covers both movement phases, taking 2 seconds with the defaults of 1
            // second up and 1 second down, so it ends as the coin lands.
            transform.DOScale(initialTransformPivot.localScale, coinUpMovementDuration + coinDownMovementDuration);
            transform.DOMove(peakPosition, coinUpMovementDuration).OnComplete(() =>
            {
                revealDirector.Play();
                transform.DOMove(initialTransformPivot.position, coinDownMovementDuration);
            });
        }

        public IEnumerator MoveCoinTextTo(Vector3 endPosition, System.Action<int> onCoinTextMovementFinish = null)
        {
            var actualCoinText = prizeText;
            // The completion callback is attached before waiting, so the text is already hidden
            // and the callback has run by the time this coroutine resumes.
            yield return actualCoinText.gameObject.transform.DOMove(endPosition, moveCoinTextDuration)
                .OnComplete(() =>
                {
                    actualCoinText.gameObject.SetActive(false);
                    // The callback receives the stored pick's Value, so SetPick or RevealCoin must
                    // have run before this.
                    onCoinTextMovementFinish?.Invoke(PickData.Value);
                })
                .WaitForCompletion();
        }

        public IEnumerator MoveCoinTextTo(Vector3 endPosition)
        {
            yield return prizeText.transform.DOMove(endPosition, moveCoinTextDuration).WaitForCompletion();
            // This overload only empties the text and does not hide it, unlike the overload above.
            prizeText.text = string.Empty;
        }

        private void UpdatePrizeText(int value)
        {
            prizeText.text = value.FormatCash();
            // Both texts get the same formatted value, so the coloured text and the grey text
            // always match.
            grayedPrizeText.text = value.FormatCash();
        }

        public void ShowGreyTextOnly(int value)
        {
            grayedPrizeText.text = value.FormatCash();
            prizeGroup.gameObject.SetActive(true);
            grayedPrizeText.gameObject.SetActive(true);
            prizeText.gameObject.SetActive(false);
        }
        

        public IEnumerator RevealCoin(DE_CollectorPickData pickData, System.Action onSelected = null)
        {
            SetPick(pickData);
            
            revealDirector.playableAsset = valueAnimationAsset;

            var currentPosition = transform.position;
            var jumpEndPosition = currentPosition + airFlipDistance;

            // The jump uses one bounce of height airFlipPower and ends airFlipDistance away from
            // where the coin started; squareBackBg appears only when the jump ends.
            transform.DOJump(jumpEndPosition, airFlipPower, 1, airFlipDuration).OnComplete(() =>
            {
                squareBackBg.SetActive(true);
            });
            revealDirector.Play();
            
            // The coroutine waits just one frame, so a caller that yields on it carries on while
            // the jump and the timeline are still playing.
            yield return null;
        }

        public void ShowPrize(int value)
        {
            UpdatePrizeText(value);
            
            prizeGroup.gameObject.SetActive(true);
            prizeText.gameObject.SetActive(true);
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
        /// Each flag restores one part independently: position and scale, the prize texts and their
        /// offsets, and the visibility of the prize group.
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

        public void ToggleSelect(bool state)
        {
            selectedGlow.SetActive(state);
        }

        public void SetAlpha(float value)
        {
            var imageColor = coinSpriteRenderer.color;
            imageColor.a = value;
            coinSpriteRenderer.color = imageColor;
        }

        public void FadeOut(float time)
        {
            var imageColor = coinSpriteRenderer.color;
            // The tween animates the alpha of a local copy of the colour and writes the whole copy
            // back on every update, because a SpriteRenderer colour cannot be changed in place.
            DOTween.To(() => imageColor.a, x => imageColor.a = x, 0f, time)
                .OnUpdate(() => coinSpriteRenderer.color = imageColor)
                .SetEase(Ease.InOutCubic);
        }

        private IEnumerator StartFadeOut()
        {
            // The alpha drops by one unit per second of frame time, so a fully opaque coin fades
            // out in about a second, and it is clamped at zero so the loop ends.
            while (coinSpriteRenderer.color.a > 0)
            {
                var tempColor = coinSpriteRenderer.color;
                tempColor.a -= Time.deltaTime;
                if (tempColor.a < 0f)
                {
                    tempColor.a = 0f;
                }
                coinSpriteRenderer.color = tempColor;
                yield return null;
            }
            // Only the prize texts are reset here; the position, scale and prize group stay as
            // they are.
            ResetState(false, true, false);
        }
    }
}
