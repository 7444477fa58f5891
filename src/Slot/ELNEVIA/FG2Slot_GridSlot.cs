/*
 * Grid cell behaviour for this slot. It turns symbol rendering back on after each appear and shows
 * or hides a cash prize label. It darkens or fades the sprite, and forwards expectation and
 * idle-breaker calls to FG2Slot_GridSlotSymbol. A pot_collector_free cell appears shrunk and is
 * scaled back to its cached size, either at once by ResetAnimation or, after
 * StopSoaringWildExpectationScale, after a delay that grows with its row.
 */
using System.Collections;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using _Core._Scripts.Utility;

namespace Slot.ELNEVIA
{
	public class FG2Slot_GridSlot : FG2Slot_GridSlotBase
	{
		[Header("Expectation Soaring Wilds")]
		[SerializeField] private float expectationAppearScale = .75f;

		[SerializeField] private float soaringWildsExpectAnimEndDelay = .8f;
		/// <summary>
		/// The regrow delay is soaringWildsExpectAnimEndDelay plus row times this value; row 2
		/// gives .8 + 2 * .2 = 1.2 seconds.
		/// </summary>
		[SerializeField] private float soaringWildsExpectRowDelayMultiplier = .2f;

		[SerializeField] private TextMeshPro prizeValue;

		Vector3 defaultGridSlotScale;

		protected override void Awake()
		{
			base.Awake();
			
			// Cached so ResetAnimation and the expectation scale routine can restore it after
			// pot_collector_free shrinks the cell.
			defaultGridSlotScale = transform.localScale;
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

			if (Symbol == SymbolType.pot_collector_free)
			{
				// pot_collector_free appears shrunk, here 0.75; it grows back to the cached scale in
				// ExpectationScaleRoutine or ResetAnimation.
				transform.localScale = Vector3.one * expectationAppearScale;
			}
		}

		public void SetDarkColor(Color darkenedColorInCollector)
		{
			SpriteRenderer.color = darkenedColorInCollector;
		}

		/// <summary>
		/// Zero or negative values hide the label instead of showing it.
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
		
		/// <summary>
		/// Tweens the alpha of a local Color copy to 0 with InOutCubic and writes the copy back on
		/// every update, since Color is a struct.
		/// </summary>
		public void FadeOut(float time)
		{
			var color = SpriteRenderer.color;
			DG.Tweening.DOTween.To(() => color.a, x => color.a = x, 0, time).OnUpdate(() =>
				{
					SpriteRenderer.color = color;
				})
				.SetEase(Ease.InOutCubic);
		}

		/// <summary>
		/// Per-frame fade that lowers alpha by Time.deltaTime each frame, clamped at 0, so it drops
		/// one alpha unit per second; starting from 1 it ends after about one second.
		/// </summary>
		IEnumerator StartFadeOut()
		{
			while (SpriteRenderer.color.a > 0)
			{
				Color color = SpriteRenderer.color;
				color.a -= Time.deltaTime;

				if (color.a < 0)
				{
					color.a = 0;
				}

				SpriteRenderer.color = color;

				yield return null;
			}
		}

		public override void Expect()
		{
			base.Expect();

			SetFocused( true, true );
		}

		public void StopExpect()
		{
			GetSlotSymbol<FG2Slot_GridSlotSymbol>().StopExpect();
			// Keeps the cell focused after its expectation stops.
			SetFocused( true, true );
		}
		
		public void PlayIdleBreaker()
		{
			FG2Slot_GridSlotSymbol symbol = GetSlotSymbol<FG2Slot_GridSlotSymbol>();
			// Reset first, so the idle breaker starts from the reset state.
			symbol.ResetAnimation();
			symbol.PlayIdleBreaker();
		}

		public bool SymbolHasIdleAnimationBreaker()
		{
			FG2Slot_GridSlotSymbol symbol = GetSlotSymbol<FG2Slot_GridSlotSymbol>();
			return symbol.HasIdleBreakerAnimation();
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
		
		private IEnumerator ExpectationScaleRoutine()
		{
			yield return WaitForSecondsCustom.Get(soaringWildsExpectAnimEndDelay + GetCoords().y * soaringWildsExpectRowDelayMultiplier);
			// After the row-based delay, scales back to the cached Awake scale over 0.25 with
			// BackEaseOut.
			transform.ScaleTo(this,AnimRoutineConfigVector3.Get(default, default, 0.25f, default(EAnimTimeType), 0, false, 1f),defaultGridSlotScale,Interpolator.Get(EaseStyle.BackEaseOut));
		}
	}
}
