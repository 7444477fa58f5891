/*
 * Drives a slot symbol's sprite animations by hashed ids for the expectation, landing and
 * idle-breaker states, and relays collect start and end through events. Expect starts an
 * expectation animation taken from expectationAnimationBehaviour, plus a looping sprite animation
 * for pot_collector. StopExpect, also run by ResetAnimation, stops and releases that animation and
 * sets pot_collector back to idle. A landing animation plays only for tiki_coin when its appear
 * animation ends.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
	public class ELNEVIA_GridSlotSymbol : ELNEVIA_GridSlotSymbolBase
	{
		public event Action OnCollectEndEvent;
		public event Action OnCollectBeginEvent;

		[HideInInspector]
		public SlotSymbolAnimationBehaviour expectationAnimationBehaviour = null;

		IDDescriptor expectationIDDescriptor = new IDDescriptor("expectation");
		IDDescriptor landingIDDescriptor = new IDDescriptor("landing");
		protected IDDescriptor idleBreakerIDDescriptor = new IDDescriptor("idlebreaker");

		private ELNEVIA_ExpectationAnimation expectationAnimation;

		protected override void Awake()
		{
			base.Awake();
			OnAppearEndEvent += DE_GridSlotSymbol_OnAppearEndEvent;
		}

		private void DE_GridSlotSymbol_OnAppearEndEvent()
		{
			// Only tiki_coin plays the landing animation after appearing.
			if (Symbol != SymbolType.tiki_coin)
				return;

			spriteAnimationController.Play(landingIDDescriptor.idHash, GetSymbolHash(), 1, false, 0, null, null, null, Singleton<AbstractGameController>.Instance);
		}

		public override void Expect()
		{
			base.Expect();
			// expectationAnimationBehaviour must be assigned from code before Expect, and it must
			// return an ELNEVIA_ExpectationAnimation or Play throws.
			expectationAnimation = expectationAnimationBehaviour.GetAnimation() as ELNEVIA_ExpectationAnimation;
			expectationAnimation.Play(this);

			if (Symbol != SymbolType.pot_collector)
				return;

			spriteAnimationController.Play(expectationIDDescriptor.idHash, GetSymbolHash(), 1, false, -1, null, null, null, Singleton<AbstractGameController>.Instance);
		}

		public override void ResetAnimation()
		{
			base.ResetAnimation();
			StopExpect();
		}

		public void StopExpect()
		{
			// Can run without an earlier Expect, for example from ResetAnimation; the null checks
			// skip the stop and release calls then.
			expectationAnimation?.Stop(this);
			expectationAnimation?.Release();
			expectationAnimation = null;

			// Only pot_collector is returned to its idle animation at frame time 0.
			if (Symbol != SymbolType.pot_collector)
				return;

			spriteAnimationController.SetAnimation(idleIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol), 0, false, 0, false);
		}

		public void PlayIdleBreaker()
		{
			spriteAnimationController.Play(idleBreakerIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol), 1, false, onEnd: () =>
			{
				// When the idle breaker ends, the animation is rewound to normalized time 0 while
				// externalControlled is true, then control is handed back.
				spriteAnimationController.externalControlled = true;
				spriteAnimationController.SetNormalizedTime(0);
				spriteAnimationController.externalControlled = false;
			});
		}

		public bool HasIdleBreakerAnimation()
		{
			// Only the first animation definition for this symbol's hash is searched for the
			// idle-breaker id.
			var objects = spriteAnimationController.Library.GetObjects(GetSymbolHash());
			if (objects.Count > 0)
			{
				var animationsDefinition = objects[0];
				if (animationsDefinition != null)
				{
					for (int a = 0; a < animationsDefinition.Animations.Count; ++a)
					{
						if (animationsDefinition.Animations[a].HashID.Equals(idleBreakerIDDescriptor.idHash))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public void InvokeOnCollectEndEvent()
		{
			OnCollectEndEvent?.Invoke();
		}

		public void PlayAnimation(IDDescriptor animationID)
		{
			spriteAnimationController.Play(animationID.idHash, SymbolTypeMapper.GetHashFromType(Symbol), 1, false);
		}

		private void OnCollectDirectorStopped(PlayableDirector playableDirector)
		{
			// Unsubscribes first, so one subscription yields one end event.
			playableDirector.stopped -= OnCollectDirectorStopped;
			InvokeOnCollectEndEvent();
		}

		public virtual void Collect()
		{
			// Collect has no extra logic here; it only triggers the base animation.
			TriggerAnimation();
		}

		public void InvokeOnCollectBeginEvent()
		{
			OnCollectBeginEvent?.Invoke();
		}
	}
}
