using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using _Core._Scripts.Utility;

namespace DoubleEagle
{
    /// <summary>
    /// Base-game grid cell: a prize label for collector coins, dimming and fading, expectation, idle
    /// breakers, and the shrink of soaring wilds while they are expected.
    /// </summary>
    public class DE_GridSlot : DE_GridSlotBase
    {
        [Header("Expectation Soaring Wilds")]
        [SerializeField] private float expectationAppearScale = .75f;
        [SerializeField] private float soaringWildsExpectAnimEndDelay = .8f;
        [SerializeField] private float soaringWildsExpectRowDelayMultiplier = .2f;

        [SerializeField] private TextMeshPro prizeValue;

        private Vector3 defaultGridSlotScale;

        protected override void Awake()
        {
            base.Awake();
            // Kept so ResetAnimation and the soaring-wild scale can restore it.
            defaultGridSlotScale = transform.localScale;
        }

        public override void Appear(bool immediate = false)
        {
            base.Appear(immediate);
            SlotSymbol.renderEnabled = true;
        }

        /// <summary>
        /// A soaring wild appears shrunk (0.75 by default) and grows back in
        /// StopSoaringWildExpectationScale or ResetAnimation.
        /// </summary>
        public override void AppearRaw()
        {
            base.AppearRaw();
            SlotSymbol.renderEnabled = true;

            if (Symbol == SymbolType.wild4)
            {
                transform.localScale = Vector3.one * expectationAppearScale;
            }
        }

        public void SetDarkColor(Color darkenedColor)
        {
            SpriteRenderer.color = darkenedColor;
        }

        /// <summary>
        /// Zero or less hides the label.
        /// </summary>
        public void ShowPrize(int value)
        {
            if (value > 0)
            {
                prizeValue.gameObject.SetActive(true);
                prizeValue.text = PulltabsUtility.FormatCash(value, false);
            }
            else
            {
                prizeValue.gameObject.SetActive(false);
            }
        }

        public void FadeOut(float time)
        {
            Color color = SpriteRenderer.color;
            DOTween.To(() => color.a, x => color.a = x, 0, time)
                .OnUpdate(() => SpriteRenderer.color = color)
                .SetEase(DG.Tweening.Ease.InOutCubic);
        }

        public override void Expect()
        {
            base.Expect();
            SetFocused(true, true);
        }

        public void StopExpect()
        {
            GetSlotSymbol<DE_GridSlotSymbol>().StopExpect();
            SetFocused(true, true);
        }

        public void PlayIdleBreaker()
        {
            DE_GridSlotSymbol symbol = GetSlotSymbol<DE_GridSlotSymbol>();
            symbol.ResetAnimation();
            symbol.PlayIdleBreaker();
        }

        public bool SymbolHasIdleAnimationBreaker()
        {
            return GetSlotSymbol<DE_GridSlotSymbol>().HasIdleBreakerAnimation();
        }

        public override void ResetAnimation()
        {
            base.ResetAnimation();
            transform.localScale = defaultGridSlotScale;
        }

        public void StopSoaringWildExpectationScale()
        {
            StartCoroutine(ExpectationScaleRoutine());
        }

        /// <summary>
        /// Rows are staggered: with the defaults, row 2 waits 0.8 + 2 * 0.2 = 1.2 s before growing
        /// back.
        /// </summary>
        private IEnumerator ExpectationScaleRoutine()
        {
            yield return WaitForSecondsCustom.Get(soaringWildsExpectAnimEndDelay + GetCoords().y * soaringWildsExpectRowDelayMultiplier);
            transform.ScaleTo(this, AnimRoutineConfigVector3.Get(default, default, 0.25f, default(EAnimTimeType), 0, false, 1f), defaultGridSlotScale, Interpolator.Get(QuavoVia.Easing.EaseStyle.BackEaseOut));
        }
    }
}
