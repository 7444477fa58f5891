/*
 * Plays sound effects in response to events from the base grid, the fire-link grid, the
 * fire-dragon controller and the game controller. Start subscribes each handler and OnDestroy
 * removes the same set, so every new subscription needs a matching removal. Looping reveal sounds
 * are kept as pool handles so the stop handlers end the source that the play handler started.
 * Win-line audio plays a general clip plus a clip for the best symbol among the lines.
 */
using System.Collections.Generic;
using _Core._Scripts;
using UnityEngine;

namespace Games.WFD2._Scripts
{
	public class WFD_GridAudio : MonoBehaviour
	{
		[SerializeField] private WFD_ModularGrid grid;
        [SerializeField] private WFD_DragonTreasureGrid fireLink;
        [SerializeField] private WFD_FireDragonController fireDragon;

        [SerializeField] private WFD_FireDragonGrid fireDragonGrid;


        [SerializeField] private WFD_GrowingWin growingWin;

		[Header("Anticipation")]
		[SerializeField] private CustomAudioClip anticipationStartedCustomAudioClip;
		[SerializeField] private CustomAudioClip anticipationBgustomAudioClip;

		[Header("Reveal")]
		[SerializeField] private CustomAudioClip revealInCustomAudioClip;
        [SerializeField] private CustomAudioClip revealLoop;
        /// <summary>
        /// Each PlayRevealAudio call replaces this handle, and StopRevealAudio stops whichever
        /// handle is held at that moment.
        /// </summary>
        protected QuavoVia.Pool.AudioPoolObject RevealSfxPoolObject;

        [SerializeField] private CustomAudioClip revealOutCustomAudioClip;

		[Header("Collector")]
		[SerializeField] private CustomAudioClip coinMovementCustomAudioClip;

		[Header("WinLines")]
		[SerializeField] private CustomAudioClip winLineCustomAudioClip;
		[SerializeField] private List<WinLineAudioClipConfig> winLineAudioClipConfigs;

		[Header("Pop up and bonus")]
		[SerializeField] private CustomAudioClip bellCustomAudioClip;

        [Header("Fire Link")]
        [SerializeField] private CustomAudioClip fireLinkRevealCustomAudioClip;
        protected QuavoVia.Pool.AudioPoolObject fireLinkRevealSfxPoolObject;

        [SerializeField] private CustomAudioClip fireLinkPrizeCollectedCustomAudioClip;

        /// <summary>
        /// Resolved through the singleton on every access.
        /// </summary>
        protected WFD_GameController gameController => Singleton<AbstractGameController>.InstanceAs<WFD_GameController>();

		private void Start()
		{
			grid.EvtStateChanged += OnGridStepStateChanged;
            fireDragonGrid.EvtStateChanged += OnFireDragonGridStepStateChanged;
            grid.OnRevealSymbolsOutStartedEvent += PlayRevealOut;
            gameController.OnTransitionInStartedEvent += GameController_OnTransitionInStartedEvent;
            // The same event plays both the reveal-out clip and the reveal loop.
            grid.OnRevealSymbolsOutStartedEvent += PlayRevealAudio;
            fireDragon.OnRevealOutEvent += PlayRevealAudio;
            grid.OnRevealFinishedEvent += StopRevealAudio;
            fireDragon.OnRevealFinishEvent += StopRevealAudio;

            fireLink.OnRevealStartedEvent += PlayFireLinkReveal;
            fireLink.OnRevealEndedEvent += StopFireLinkReveal;
            fireLink.OnShakeEvent += PlayFireLinkPrizeCollected;
            fireDragon.OnRevealOutEvent += PlayRevealOut;


        }



        private void OnDestroy()
        {
            grid.EvtStateChanged -= OnGridStepStateChanged;
            fireDragonGrid.EvtStateChanged -= OnFireDragonGridStepStateChanged;
            grid.OnRevealSymbolsOutStartedEvent -= PlayRevealOut;
            gameController.OnTransitionInStartedEvent -= GameController_OnTransitionInStartedEvent;
            grid.OnRevealSymbolsOutStartedEvent -= PlayRevealAudio;
            fireDragon.OnRevealOutEvent -= PlayRevealAudio;
            grid.OnRevealFinishedEvent -= StopRevealAudio;
            fireDragon.OnRevealFinishEvent -= StopRevealAudio;

            fireLink.OnRevealStartedEvent -= PlayFireLinkReveal;
            fireLink.OnRevealEndedEvent -= StopFireLinkReveal;
            fireLink.OnShakeEvent -= PlayFireLinkPrizeCollected;
            fireDragon.OnRevealOutEvent -= PlayRevealOut;

        }

        private void PlayRevealAudio()
        {
            RevealSfxPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(revealLoop);
        }

        private void StopRevealAudio()
        {
            Singleton<SoundManager>.Instance.StopSource(RevealSfxPoolObject);
        }

        private void PlayRevealOut()
        {
            revealOutCustomAudioClip?.Play();
        }

        public void PlayFireLinkReveal()
        {
            fireLinkRevealSfxPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(fireLinkRevealCustomAudioClip);
        }

        public void StopFireLinkReveal()
        {
            Singleton<SoundManager>.Instance.StopSource(fireLinkRevealSfxPoolObject);
        }
        private void PlayFireLinkPrizeCollected()
        {
            fireLinkPrizeCollectedCustomAudioClip?.Play();
        }
        private void OnFireDragonGridStepStateChanged(GridState currentState, GridState lastState)
        {

        }

        /// <summary>
        /// Counts lines whose symbol is in the grid's wild set. The general clip plays when there
        /// is more than one line, or one line with that count below MinimunScatterToTrigger. For
        /// example, one wild line with a threshold of 1 gives a count of 1, so no general clip
        /// plays. The symbol-specific clip is attempted either way.
        /// </summary>
        public void OnFireDragonWinLineState()
        {
            if (fireDragon.currentPlay.winlinesData != null && fireDragon.currentPlay.winlinesData.Length > 0)
            {
                int scatterCounter = 0;
                for (int i = 0; i < fireDragon.currentPlay.winlinesData.Length; i++)
                {
                    if (fireDragon.grid.WildSymbols.Contains(fireDragon.currentPlay.winlinesData[i].symbol))
                    {
                        scatterCounter++;
                    }

                }
                if (fireDragon.currentPlay.winlinesData.Length > 1 || (fireDragon.currentPlay.winlinesData.Length == 1 && (scatterCounter < fireDragon.grid.MinimunScatterToTrigger)))
                {
                    winLineCustomAudioClip?.Play();
                }
            }
            PlayHigherSymbolWinLineAudioClip(fireDragon.currentPlay.winlinesData);
        }
        private void OnGridStepStateChanged(GridState currentState, GridState lastState)
		{
			// Only Anticipation plays sounds; the other listed states do nothing.
			switch (currentState)
			{
				case GridState.Anticipation:
					anticipationStartedCustomAudioClip?.Play();
					anticipationBgustomAudioClip?.Play();
					break;
				case GridState.Reveal:
				case GridState.Collect:
				case GridState.WinLine:
					break;
			}
		}

		public void OnWinLineState()
		{
            winLineCustomAudioClip?.Play();
            PlayHigherSymbolWinLineAudioClip(grid.currentData.winlinesData);
        }

		private void PlayHigherSymbolWinLineAudioClip(WinlineData[] winlinesData)
		{
            if (winlinesData == null)
            {
                return;
            }

            // Starts at S10 and keeps the lowest enum value seen, so any line at or below S10
            // replaces it. If no line qualifies, S10 itself is looked up.
            SymbolType higherSymbol = SymbolType.S10;
			for (int i = 0; i < winlinesData.Length; i++)
			{
				WinlineData winlineData = winlinesData[i];
				if (winlineData.symbol <= higherSymbol)
				{
					higherSymbol = winlineData.symbol;
				}
			}

			for (int i = 0; i < winLineAudioClipConfigs.Count; i++)
			{
				WinLineAudioClipConfig config = winLineAudioClipConfigs[i];
				// Only the first config matching the chosen symbol is played.
				if (config.Type == higherSymbol)
				{
					config.SymbolAudioClip.Play();
					break;
				}
			}
		}

		private void GameController_OnTransitionInStartedEvent()
		{
			// Rings the bell whenever a game-controller transition in starts.
			bellCustomAudioClip?.Play();
		}
	}
}
