/*
 * Scene grid slot that adds scale, tint and prize handling on top of ELNEVIA_GridSlotBase. Awake
 * records the starting scale, which ResetAnimation and the soaring-wild finish restore after
 * AppearRaw shrinks a pot_collector_free slot. Hold-and-respin methods show or hide the slot and
 * set its sprite tint, and expectation, idle-breaker and collect calls pass through to the
 * ELNEVIA_GridSlotSymbol. The prize and jackpot type are only stored here for other code to read.
 */
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using _Core._Scripts.Utility;

namespace ELNEVIA
{
	public class ELNEVIA_GridSlot : ELNEVIA_GridSlotBase
	{
		[Header("Expectation Soaring Wilds"), SerializeField]
		float expectationAppearScale = 0.75f;
		[SerializeField]
		float soaringWildsExpectAnimEndDelay = 0.8f;
		[SerializeField]
		float soaringWildsExpectRowDelayMultiplier = 0.2f;

		public int SlotPrize => prize;
		public SymbolType JackpotType => jackpotType;

		private Vector3 defaultGridSlotScale;
		private int prize;
		private SymbolType jackpotType;

		protected override void Awake()
		{
			base.Awake();
			// Captured once; every later scale reset returns to this value.
			defaultGridSlotScale = transform.localScale;
		}

		public void SetJackpot(SymbolType type)
		{
			jackpotType = type;
		}

		public override void Appear(bool immediate = false)
		{
			base.Appear(immediate);
			SlotSymbol.renderEnabled = true;
		}

		public override void AppearRaw()
		{
			base.AppearRaw();
			SlotSymbol.renderEnabled = true;
			// Shrinks to expectationAppearScale, 0.75 by default, until ResetAnimation or
			// StopSoaringWildExpectationScale scales it back.
			if (Symbol == SymbolType.pot_collector_free)
				transform.localScale = Vector3.one * expectationAppearScale;
		}

		public void SetSlotColor(Color darkenedColorInCollector)
		{
			SpriteRenderer.color = darkenedColorInCollector;
		}

		public void HighlightSlot(int value)
		{
			// The value is always stored, but only a positive value restores the white tint; zero
			// or less keeps the current colour.
			ShowPrize(value);

			if (value > 0)
				SetSlotColor(Color.white);
		}
		public void ShowPrize(int value)
		{
			prize = value;
		}

		public override void SetSortingOrder(int sortingOrder)
		{
			base.SetSortingOrder(sortingOrder);
		}

		#region Hold and Respin
		public void AppearForHnR(bool setDark)
		{
			Appear();
			SetSlotColor(setDark ? darkenColor : Color.white);
		}

		public void HideForHnR()
		{
			Hide();
			SetSlotColor(darkenColor);
		}

		public void FadeOut(float time)
		{
			// Copies the current colour, tweens only its alpha to 0 over the given seconds, and
			// writes the whole colour back on each update.
			var emptyColor = SpriteRenderer.color;
			DOTween.To(() => emptyColor.a, x => emptyColor.a = x, 0, time).OnUpdate(() =>
			{
				SpriteRenderer.color = emptyColor;
			}).SetEase(Ease.InOutCubic);
		}

		IEnumerator StartFadeOut()
		{
			// Lowers alpha by elapsed seconds each frame, so a fully opaque slot fades out in
			// about one second; alpha is clamped at 0.
			while (SpriteRenderer.color.a > 0)
			{
				var color = SpriteRenderer.color;
				color.a -= Time.deltaTime;
				if (color.a < 0)
					color.a = 0;

				SpriteRenderer.color = color;
				yield return null;
			}
		}
		#endregion

		public override void Expect()
		{
			base.Expect();
			SetFocused(true);
		}

		public void StopExpect()
		{
			GetSlotSymbol<ELNEVIA_GridSlotSymbol>().StopExpect();
			// Calls SetFocused(true), the same as Expect.
			SetFocused(true);
		}

		public void StopSoaringWildExpectationScale()
		{
			StartCoroutine(SoaringWildAnimFinish());
		}

		IEnumerator SoaringWildAnimFinish()
		{
			// The delay grows with the row. With the defaults it is 0.8 + y * 0.2, so row 2 waits
			// 1.2 s before scaling back to the saved scale.
			yield return WaitForSecondsCustom.Get(soaringWildsExpectAnimEndDelay + GetCoords().y * soaringWildsExpectRowDelayMultiplier, true);
			transform.ScaleTo(this, AnimRoutineConfigVector3.Get(), defaultGridSlotScale, Interpolator.Get(EaseStyle.CircleEaseOut));
		}

		public void PlayIdleBreaker()
		{
			ELNEVIA_GridSlotSymbol gridSlotSymbol = GetSlotSymbol<ELNEVIA_GridSlotSymbol>();
			gridSlotSymbol.ResetAnimation();
			gridSlotSymbol.PlayIdleBreaker();
		}

		public bool SymbolHasIdleAnimationBreaker()
		{
			return GetSlotSymbol<ELNEVIA_GridSlotSymbol>().HasIdleBreakerAnimation();
		}

		/// <summary>
		/// Does nothing when the slot symbol is not an ELNEVIA_GridSlotSymbol.
		/// </summary>
		public virtual void Collect()
		{
			(SlotSymbol as ELNEVIA_GridSlotSymbol)?.Collect();

		}

		public override void ResetAnimation()
		{
			base.ResetAnimation();
			transform.localScale = defaultGridSlotScale;
		}

		public override void SetFocused(bool value, bool useTransition = true)
		{
			base.SetFocused(value, useTransition);
		}
	}
}
