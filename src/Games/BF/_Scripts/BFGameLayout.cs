/*
 * Plays the sounds, cabinet light sequences and game recalls that go with grid reveals and winline
 * intros for this game. Start fetches the grid from the game controller and subscribes to its
 * reveal events and to the winline controllers' events. When a reveal starts, the p13 counter
 * resets to 1. As each column finishes revealing, that counter picks a numbered coin sound and
 * then moves forward. When a winline intro starts, the highest-prize winline is chosen and the
 * sound for its symbol is played. The initial screen buttons are hooked up once the game is ready,
 * and either click turns off input on that screen.
 */
using QuavoVia.Easing;
using QuavoVia.Pool;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Games.BF._Scripts
{
	public class BFGameLayout : GameLayout
	{
		#region vars

		/// <summary>
		/// Popped by SetWinOutput before the base output updates, and only when it is assigned.
		/// </summary>
		[SerializeField] BFPopScaleBehaviour winfieldPopAnimationBehaviour;
		[SerializeField] private BFWinlineController winlineController;
		/// <summary>
		/// Every entry feeds WlC_OnWinlinesIntroStartedEvent; winlineController is subscribed
		/// separately, so it has its own intro handler.
		/// </summary>
		[SerializeField] private BFWinlineControllerBase<BFGridSlotBase, BFGridSlotSymbol>[] winlineControllers;
		[SerializeField] private CameraShakeMatrixBehaviour cameraShake;

		/// <summary>
		/// Set in Start; DE_Grid_OnColumnRevealInEnded reads the revealed column's slots from it.
		/// </summary>
		private BFGrid baseGameGrid;

		/// <summary>
		/// Maps a symbol type to its clip; lookups take the first entry whose type matches.
		/// </summary>
		[Serializable]
		private class SymbolSFXDefinition
		{
			public CustomAudioClip symbolSFX;
			public SymbolType type;
		}

		[Header("Symbols SFX")]
		[SerializeField]
		private List<SymbolSFXDefinition> symbolsSfx;
		private AudioPoolObject m_AudioPoolBGM;

		[Header("Anticipation")]
		[SerializeField]
		private ParticleSystem[] anticipationVfx;

		[Header("Gold Mode / Initial Screen")]
		[SerializeField] UIRawImageVideoPlayer transitionVideoPlayer;
		[SerializeField] CanvasGroup initialScreenCanvasGroup;
		[SerializeField] ImageButton initialScreenStandardModeButton;
		[SerializeField] ImageButton initialScreenGoldModeButton;

		protected AudioPoolObject paulExpectationSfxTimeline;
		private AudioPoolObject expectationLoopSFX;
		
		/// <summary>
		/// Resolved through the singleton on every access rather than cached.
		/// </summary>
		private BFGameController gameController => Singleton<AbstractGameController>.InstanceAs<BFGameController>();

		readonly int EXPECTATION_INTRO_HASH = Animator.StringToHash("Lightning_Intro");
		readonly int EXPECTATION_LOOP_HASH = Animator.StringToHash("Lightning_Loop");
		readonly int EXPECTATION_OUTRO_HASH = Animator.StringToHash("Lightning_Outro");

		/// <summary>
		/// Running count of p13 symbols used to pick the coin sound index; reset to 1 at each
		/// reveal start.
		/// </summary>
		private int revealedExtendedPlaysSymbols = 1;

		#endregion

		#region unity functions

		protected override void Start()
		{
			base.Start();

			baseGameGrid = gameController.GetGrid<BFGrid>();
			baseGameGrid.OnRevealSymbolsInEndedEvent += BaseGameGrid_OnRevealSymbolsInEndedEvent;
			baseGameGrid.OnRevealSymbolsInStartedEvent += BaseGameGrid_OnRevealSymbolsInStartedEvent;
			baseGameGrid.OnColumnRevealInEnded += DE_Grid_OnColumnRevealInEnded;
			for (int i = 0; i < winlineControllers.Length; i++)
			{
				winlineControllers[i].OnWinlinesIntroStartedEvent += WlC_OnWinlinesIntroStartedEvent;
			}
			winlineController.OnWinlinesIntroStartedEvent += OnWinlinesIntroStartedEvent;
			// Single winline loops reuse the same per-symbol lookup as the intro handler.
			winlineController.OnSingleWinlineLoopStartedEvent += PlaySymbolWinSfx;
		}

		/// <summary>
		/// Disables the clicked button and stops the whole canvas group from taking clicks or
		/// raycasts, so no second choice can be made.
		/// </summary>
		private void IS_OnGoldModeButtonClicked(GenericButton button)
		{
			button.Disabled = true;
			initialScreenCanvasGroup.interactable = false;
			initialScreenCanvasGroup.blocksRaycasts = false;
		}

		private void IS_OnStandardModeButtonClicked(GenericButton button)
		{
			button.Disabled = true;
			initialScreenCanvasGroup.interactable = false;
			initialScreenCanvasGroup.blocksRaycasts = false;
		}
		
		/// <summary>
		/// Reset here so that coin sound numbering starts again on every reveal.
		/// </summary>
		private void BaseGameGrid_OnRevealSymbolsInStartedEvent()
		{
			revealedExtendedPlaysSymbols = 1;
		}

		#endregion

		#region methods

		protected override void GameController_OnGameReadyEvent()
		{
			base.GameController_OnGameReadyEvent();

			initialScreenStandardModeButton.onClickEvent += IS_OnStandardModeButtonClicked;
			initialScreenGoldModeButton.onClickEvent += IS_OnGoldModeButtonClicked;
			Singleton<SoundManager>.Instance.PlayTimeline("BG_DE_forest_loop");
		}

		public override void PlayDefaultSoundtrack()
		{
			// When the track source is already playing, the overload with extra arguments is used;
			// the returned handle is kept so OnBonusStart can stop it.
			if (soundtrack)
			{
				if (Singleton<SoundManager>.Instance.TrackSource.isPlaying)
				{
					m_AudioPoolBGM = Singleton<SoundManager>.Instance.PlayTimeline(this.soundtrack, 0.5f, false, 0.15f);
				}
				else
				{
					m_AudioPoolBGM = Singleton<SoundManager>.Instance.PlayTimeline(this.soundtrack);
				}
			}
		}

		protected override void OnBonusStart(int bonusIndex)
		{
			Singleton<SoundManager>.Instance.StopSource(m_AudioPoolBGM);
			// Bonus index 0 stops the music without the bell.
			if (bonusIndex != 0)
			{
				Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bell_bns");
			}
		}

		/// <summary>
		/// Outside a bonus trigger, winlines are ordered by prize and ties go to the lower symbol
		/// enum value. For example, prize 50 on p3 and prize 50 on p1 picks p1. The sound key is
		/// the first non-wild slot's symbol. On a bonus trigger, the handler plays the bonus lights
		/// and takes a recall instead.
		/// </summary>
		private void WlC_OnWinlinesIntroStartedEvent(AbstractWinlinesController<BFWinlineModuleBase<BFGridSlotBase, BFGridSlotSymbol>, BFGridSlotBase, BFWinlineControllerData> winlineController)
		{
			if (!winlineController.Data.bonusTriggering)
			{
				var winline = ((BFWinlineController)winlineController).Winlines
					.OrderByDescending(wl => wl.WinlineData.prize)
					.ThenBy(wl => (int)(wl.WinlineData.symbol))
					.FirstOrDefault();

				if (winline != null)
				{
					if (winline.WinlineSlots != null && winline.WinlineSlots.Count > 0)
					{
						// Stays wild only when every slot in the line is wild.
						SymbolType winlineSymbol = SymbolType.wild;
						for (int i = 0; i < winline.WinlineSlots.Count; i++)
						{
							if (winline.WinlineSlots[i].Symbol != SymbolType.wild)
							{
								winlineSymbol = winline.WinlineSlots[i].Symbol;
								break;
							}
						}
						
						symbolsSfx
							.FirstOrDefault(sfxDefinition => sfxDefinition.type == winlineSymbol)
							.symbolSFX.Play();
					}
				}
				
				// The lights return to the bonus idle or the base idle after the two-second
				// winline sequence.
				if (gameController.InBonus)
				{
					cabinetLightController.PlaySequence("BaseGame_Winline", "Lumberjack_Idle", 2f);
				}
				else
				{
					cabinetLightController.PlaySequence("BaseGame_Winline", "BaseGame_Idle", 2f);
				}
			}
			else
			{
				if (cabinetLightController != null)
				{
					cabinetLightController.Play("Bonuses");
				}
				Singleton<AbstractGameController>.Instance.TakeGameRecall("Feature Trigger", 0.5f);
			}

			// The loop stops at the first scatter line. A p12 scatter and a p13 scatter each have
			// their own sound; any other scatter plays nothing.
			for (int i = 0; i < winlineController.Winlines.Count; i++)
			{
				WinlineData data = winlineController.Winlines[i].WinlineData;
				if (data.IsScatter)
				{
					if (data.symbol == SymbolType.p12)
					{
						Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_extended_play_symbol");
						break;
					}
					else if (data.symbol == SymbolType.p13)
					{
						Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_symbol_bunyans_babes");
						break;
					}
					else
					{
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// This uses the same prize-then-symbol ordering as above. On a bonus trigger, every
		/// winline plays its sound, in list order.
		/// </summary>
		public void OnWinlinesIntroStartedEvent(AbstractWinlinesController<BFWinlineModuleBase<BFGridSlotBase, BFGridSlotSymbol>, BFGridSlotBase, BFWinlineControllerData> wlController)
		{
			if (!wlController.Data.bonusTriggering)
			{
				var winline = ((BFWinlineController)wlController).Winlines
					.OrderByDescending(wl => wl.WinlineData.prize)
					.ThenBy(wl => (int)(wl.WinlineData.symbol))
					.FirstOrDefault();

				if (winline != null)
				{
					PlaySymbolWinSfx(winline);
				}
			}
			else
			{
				foreach (var winline in wlController.Winlines)
				{
					PlaySymbolWinSfx(winline);
				}
			}
		}
		
		/// <summary>
		/// Keys on the winline's own data symbol, unlike the slot scan in
		/// WlC_OnWinlinesIntroStartedEvent.
		/// </summary>
		public void PlaySymbolWinSfx(BFWinlineModuleBase<BFGridSlotBase, BFGridSlotSymbol> winline)
		{
			symbolsSfx
				.FirstOrDefault(sfxDefinition => sfxDefinition.type == winline.WinlineData.symbol)
				.symbolSFX.Play();
		}

		private void BaseGameGrid_OnRevealSymbolsInEndedEvent()
		{
			Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0f);
		}

		public void SetWinOutput(int winValue)
		{
			if (winfieldPopAnimationBehaviour != null)
			{
				winfieldPopAnimationBehaviour.Pop(this);
			}
			base.SetWinOutput(winValue);
			
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_update");
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_collecting_values_reveled_land");
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_field_land");
		}
		
		/// <summary>
		/// The shake delay is 1.1 times the grid's AnticipationDuration setting; a setting of 2
		/// gives 2.2 seconds.
		/// </summary>
		private void BaseGameGrid_OnAnticipationStartEvent(float duration)
		{
			var animationDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
			
			if (cameraShake != null)
			{
				InvokeAlternatives.Invoke(this, animationDuration*1.1f, () =>
				{
					cameraShake.Shake(1.3f, 0.8f);
				});
			}

			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_anticipation_character_animation_covering_grid");
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_anticipation");
			for (int i = 0; i < anticipationVfx.Length; i++)
			{
				anticipationVfx[i].Play();
			}
		}
		private void BaseGameGrid_OnAnticipationEndEvent() { }
		private void BaseGameGrid_OnExpectationStartEvent(List<int> expectColumns) { }

		/// <summary>
		/// Both expectation sounds are stopped before the result sound plays; a bonus outcome adds
		/// the babe animation sound before the success sound.
		/// </summary>
		private void BaseGameGridOnOnExpectationEndEvent(bool isBonus)
		{
			SoundManager.StopSourceDelayed(expectationLoopSFX, 0f);
			Singleton<SoundManager>.Instance.StopSource(paulExpectationSfxTimeline);
			if (isBonus) Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_babe_animation_expectation");
			Singleton<SoundManager>.Instance.PlaySingle(isBonus ? "SFX_DE_expectation_success" : "SFX_DE_expectation_fail");
		}

		/// <summary>
		/// Eases white from alpha 0 to 1 with QuartEaseOut, passing each step to the callback.
		/// </summary>
		private void FadeInSpriteRenderer(System.Action<UpdateResult<Color>> targetCallback, float duration = 0.35f) {
			base.StartCoroutine(CoroutineUtility.ColorRoutine(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), duration, EaseStyle.QuartEaseOut, targetCallback));
		}

		private void DE_Grid_OnColumnRevealInEnded(int columnIndex)
		{
			// Counts only p13 slots in the column that just finished revealing.
			var extendedPlaySymbolsCount = baseGameGrid.GetColumnSlots<BFGridSlotBase>(columnIndex).Count(slotSymbol => slotSymbol.Symbol == SymbolType.p13);
			if (extendedPlaySymbolsCount > 0)
			{
				// Adds one extra when a column holds several p13. Start 1: a column with one gives
				// coin_1 (count becomes 2); a next column with two gives coin_3 (count becomes 4).
				var count = revealedExtendedPlaysSymbols + (extendedPlaySymbolsCount == 1 ? 0 : 1);
				
				Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_expectation_coin_" + count);
				// The counter moves forward by the full column count, so numbering carries across
				// columns until the next reveal starts.
				revealedExtendedPlaysSymbols += extendedPlaySymbolsCount;
			}
		}

		#endregion
	}
}
