/*
 * Expectation animation behaviour that spawns pooled BFExpectationAnimation instances. Before each
 * use, it copies duration and scale from the inspector-configured template onto the instance.
 */
using _Core._Scripts;
using _Core._Scripts.Utility;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Games.BF._Scripts
{
	public class BFExpectationAnimationBehaviour : SlotSymbolAnimationBehaviour
	{
		[SerializeField] private BFExpectationAnimation expectationAnimation;

		protected override SlotSymbolAnimation GetPooledInstance()
		{
			return ObjectPoolManager<BFExpectationAnimation>.Spawn();
		}

		/// <summary>
		/// Assumes the pooled instance is a BFExpectationAnimation. The serialized template is
		/// never played; only its values are copied.
		/// </summary>
		protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
		{
			var expectationAnimation = revealAnimation as BFExpectationAnimation;
			expectationAnimation.duration = this.expectationAnimation.duration;
			expectationAnimation.scale=this.expectationAnimation.scale;
			return expectationAnimation as ANIMATION;
		}
	}
}
