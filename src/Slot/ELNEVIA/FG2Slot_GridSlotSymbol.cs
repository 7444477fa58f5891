/*
 * Symbol animations for a grid cell. When its appear ends, tiki_coin plays a landing clip. Expect
 * plays a shared expectation animation taken from the behaviour, and pot_collector also plays its
 * own expectation clip; StopExpect and ResetAnimation stop and release the shared animation. The
 * class also checks for an idle breaker clip and plays it, rewinding the controller when that play
 * ends.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Slot.ELNEVIA
{
	public class FG2Slot_GridSlotSymbol : FG2Slot_GridSlotSymbolBase
	{
		[HideInInspector]
		public SlotSymbolAnimationBehaviour expectationAnimationBehaviour;
		/// <summary>
		/// Held from Expect until StopExpect stops, releases and clears it.
		/// </summary>
		private FG2Slot_ExpectationAnimation expectationAnimation;
		protected IDDescriptor idleBreakerIDDescriptor = new IDDescriptor("idlebreaker");
		private IDDescriptor expectationIDDescriptor = new IDDescriptor("expectation");
		private IDDescriptor landingIDDescriptor = new IDDescriptor("landing");

		protected override void Awake()
		{
			base.Awake();
			// Only tiki_coin plays a landing animation once its appear finishes.
			OnAppearEndEvent += DE_GridSlotSymbol_OnAppearEndEvent;
		}

		private void DE_GridSlotSymbol_OnAppearEndEvent()
		{
			if (Symbol != SymbolType.tiki_coin)
				return;

			spriteAnimationController.Play(landingIDDescriptor.idHash, GetSymbolHash(), 1f, false, 0, default,
				default, default, Singleton<AbstractGameController>.Instance,
				default);
		}

		public override void Expect()
		{
			base.Expect();
			
			// Needs expectationAnimationBehaviour to be assigned and to return an
			// FG2Slot_ExpectationAnimation.
			expectationAnimation = expectationAnimationBehaviour.GetAnimation() as FG2Slot_ExpectationAnimation;
			expectationAnimation.Play( this );
			
			// pot_collector additionally plays its own expectation clip on top of the shared animation.
			if (Symbol != SymbolType.pot_collector)
				return;

			spriteAnimationController.Play(expectationIDDescriptor.idHash, GetSymbolHash(), 1f, false, -1,
				default, default, default, Singleton<AbstractGameController>.Instance,
				default);
		}

		public override void ResetAnimation()
		{
			base.ResetAnimation();
			// Also stops any expectation, so no shared animation stays attached after a reset.
			StopExpect();
		}

		public void StopExpect()
		{
			// The null-conditional calls let StopExpect run without a prior Expect; then only the
			// pot_collector idle reset has an effect.
			expectationAnimation?.Stop( this );
			expectationAnimation?.Release();
			expectationAnimation = null;

			if (Symbol != SymbolType.pot_collector)
				return;

			// pot_collector is put back on its idle clip, since its expectation clip was started separately.
			spriteAnimationController.SetAnimation(idleIDDescriptor.idHash,
				SymbolTypeMapper.GetHashFromType(Symbol), 0, false, 0, false);
		}
		
		public void PlayIdleBreaker()
		{
			// Passes GetBreakerAnimToIdleAndResetFlags in the callback slot of Play.
			spriteAnimationController.Play(
				idleBreakerIDDescriptor.idHash,
				SymbolTypeMapper.GetHashFromType(Symbol),
				1,
				false,
				0,
				null,
				null,
				GetBreakerAnimToIdleAndResetFlags,
				null, null);
		}
		
		/// <summary>
		/// Looks only at the first animation definition for the symbol hash, and returns true if
		/// any of its animations has the idlebreaker hash.
		/// </summary>
		public bool HasIdleBreakerAnimation()
		{
			List<ObjectAnimationsDefinition<Sprite, string>> objectAnimationsDefinitions =
				spriteAnimationController.Library.GetObjects(GetSymbolHash());
			if (objectAnimationsDefinitions.Count > 0)
			{
				var anim = objectAnimationsDefinitions[ 0 ];
				if (anim != null)
				{
					for (int j = 0; j < anim.Animations.Count; j++)
					{
						if (anim.Animations[ j ].HashID.Equals(idleBreakerIDDescriptor.idHash))
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		
		public void PlayAnimation(IDDescriptor animationID)
		{
			spriteAnimationController.Play(animationID.idHash,
				SymbolTypeMapper.GetHashFromType(Symbol));
		}
		
		private void GetBreakerAnimToIdleAndResetFlags()
		{
			// Rewinds the current clip to its start with externalControlled raised during the
			// call, then hands control back.
			spriteAnimationController.externalControlled = true;
			spriteAnimationController.SetNormalizedTime(0.0f);
			spriteAnimationController.externalControlled = false;
		}
	}
}
