/*
 * Loops the configured Spine animation from Start and freezes it while a bonus runs: the
 * controller's bonus transition-in event pauses it and the transition-out event unpauses it.
 * OnDestroy unsubscribes through the controller cached in Start, so it relies on Start having run.
 */
using UnityEngine;

namespace Games.RTR2._Scripts
{
	public class RTR_BackgroundSpine:SpineControllerBase
	{
		[SerializeField]
		private string loopAnimationName;

		private RTR_GameController gameController;

		void Start()
		{
			gameController = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
			gameController.OnBonusTransitionOutStartEvent += OnTransitionOutStart;
			gameController.OnBonusTransitionInStart += OnTransitionInStart;
			PlayAnimationLooping(loopAnimationName);
		}

		private void OnDestroy()
		{
			gameController.OnBonusTransitionOutStartEvent -= OnTransitionOutStart;
			gameController.OnBonusTransitionInStart -= OnTransitionInStart;
		}

		private void OnTransitionInStart(BonusBase bonus)
		{
			PauseAt(-1);
		}

		private void OnTransitionOutStart(BonusBase bonus)
		{
			Unpause();
		}
	}
}
