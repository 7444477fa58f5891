/*
 * Plays the dragon's chest bonus as one timed coroutine. The chest fills, coins burst and animate,
 * the total prize from the main grid is shown, and then the bonus reports its end. StartBonus
 * clears the prize label before it starts the sequence. The sequence closes through
 * InvokeBeforeBonusEnd, which hides and rewinds the coin visuals between the transition-out start
 * and end events, so the next run starts hidden. Subscribers to onBonusStart are notified before
 * the first wait.
 */
using _Core._Scripts;
using _Core._Scripts.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using Spine.Unity;

namespace Games.WFD2._Scripts
{
	public class WFD_DragonsChestController : BonusBase {

		[SerializeField] TextMeshProUGUI totalPrizeText;
		[SerializeField] SkeletonGraphic coinSpineAnimation;
		[SerializeField] CanvasGroup coinCanvasGroup;
		[SerializeField] ParticleSystem coinsPFX;
		[SerializeField] WFD_Grid mainGrid;
        [SerializeField] private CustomAudioClip collectorCoinShowerCustomAudioClip;
        [SerializeField] private WFD_CollectorVisualController chestVisualController;

        public event Action onBonusStart;

		public override void Setup()
		{
            // Nothing to prepare here; InvokeBeforeBonusEnd resets the coin visuals at the end of
            // each run.
            return;
		}

        public override void StartBonus(int prize)
        {
            base.StartBonus(prize);
            // Keeps the label empty during the 0.4 seconds between its object being activated and
            // the prize being written.
            totalPrizeText.text = string.Empty;
            StartCoroutine(MainRoutine());
        }

        /// <summary>
        /// The waits add up to 7.4 seconds (1 + 1.5 + 0.5 + 0.5 + 0.4 + 2 + 1.5) before the end
        /// events fire, followed by one more frame. The numbered debug logs mark progress through
        /// the steps.
        /// </summary>
        IEnumerator MainRoutine() {
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE,"LINE 1");
			onBonusStart?.Invoke();

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 2");

            yield return YieldInstructionUtility.RequestWaitForSeconds(1f);

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 3");
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 4");
			chestVisualController.FillChest();

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 5");

            coinsPFX.Play();
			logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 6");

			yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f);

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 7");
            coinSpineAnimation.gameObject.SetActive(true);
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 8");

			// Plays the "All" animation once on track 0; its tracks are cleared in
			// InvokeBeforeBonusEnd.
			coinSpineAnimation.AnimationState.SetAnimation(0, "All", false);
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 09");

			yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f);
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 10");

			// The coins become visible half a second after their animation starts.
			coinCanvasGroup.alpha = 1;

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 11");

            yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f);
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 12");

			totalPrizeText.gameObject.SetActive(true);
			
			logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 13");

			yield return YieldInstructionUtility.RequestWaitForSeconds(0.4f);
            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 14");

			// The prize is read from the main grid's current ticket data, so that data must be set
			// before this point.
			totalPrizeText.text = PulltabsUtility.FormatCash(mainGrid.currentData.totalPrize);

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 15");
			chestVisualController.ResetChest();


            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 16");
            yield return YieldInstructionUtility.RequestWaitForSeconds(2);

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 17");

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 18");
            yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f);

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 19");
            totalPrizeText.gameObject.SetActive(false);

			InvokeBeforeBonusEnd();

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 20");
            yield return null;

            logger.PLAYER_DEBUG(GameLogCategory.BESPOKE, "LINE 21");
        }

        /// <summary>
        /// Can also be called directly. It raises transition-out start, hides the coin visuals and
        /// sets their alpha to zero, clears the animation tracks, and then raises transition-out
        /// end and bonus-ended, in that order.
        /// </summary>
        public void InvokeBeforeBonusEnd()
        {
            InvokeOnTransitionOutStartEvent();
            coinSpineAnimation.gameObject.SetActive(false);
            coinCanvasGroup.alpha = 0;
            coinSpineAnimation.AnimationState.ClearTracks();

			InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent();
        }
    }
}
