/*
 * Turns events from the base game grid and the winline controllers into sound, particle and
 * animator effects, camera shake, cabinet light sequences and game recalls. Start has to run
 * before any of it happens, because that is where the grid is fetched from the game controller
 * singleton and every handler is subscribed. Two pieces of state link the handlers.
 * revealedExtendedPlaysSymbols is reset when a reveal starts and advanced as each column lands.
 * expectationLoopSFX is set when expectation starts and faded out when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavoVia.Easing;
using QuavoVia.Pool;
using UnityEngine;
using Random = System.Random;

namespace DoubleEagle
{
	public class DE_GameLayout : GameLayout
	{
		//------------------------------------------------------

		#region Serialized Fields

		//------------------------------------------------------

		#region Unity Events

		#endregion

		//------------------------------------------------------

		#region Public Members

		[SerializeField] private DE_PopScaleBehaviour winfieldPopAnimationBehaviour;
		
		#endregion

		//------------------------------------------------------

		#region Properties

		#endregion

		[SerializeField] private DE_WinlineController winlineController;
		[SerializeField] private DE_GridColumnBackgroundBehaviour gridBackgroundBehaviour;

		/// <summary>
		/// Each controller in this array has its intro event routed to
		/// WlC_OnWinlinesIntroStartedEvent. That handler casts the controller to
		/// DE_WinlineController, so every element must be that type at runtime.
		/// </summary>
		[SerializeField] private DE_WinlineControllerBase<DE_GridSlotBase,DE_GridSlotSymbol>[] winlineControllers;
		/// <summary>
		/// Optional: if no camera shake is assigned, anticipation still plays its sound and
		/// particles.
		/// </summary>
		[SerializeField] private CameraShakeMatrixBehaviour cameraShake;
		[SerializeField] private DE_ExtendedPlaysWinlineController extendedPlaysWinlineController;

		private DE_Grid baseGameGrid;
		
		/// <summary>
		/// The expectation animators use these state hashes. Each one is computed once per instance
		/// so the string is not hashed on every Play call.
		/// </summary>
		private readonly int EXPECTATION_INTRO_HASH = Animator.StringToHash("Lightning_Intro");
		private readonly int EXPECTATION_LOOP_HASH = Animator.StringToHash("Lightning_Loop");
		private readonly int EXPECTATION_OUTRO_HASH = Animator.StringToHash("Lightning_Outro");

		#region Bonus Game

		#endregion

		#region SFX Fields

		[Header("Symbols SFX")] 
		[SerializeField] private List<SymbolSFXDefinition> symbolsSfx;
		/// <summary>
		/// Links a symbol type to its clip. Symbol SFX handlers take the first entry whose type
		/// matches, so any later duplicates are ignored.
		/// </summary>
		[Serializable]private class SymbolSFXDefinition
		{
			public CustomAudioClip symbolSFX;
			public SymbolType type;
		}
		[SerializeField] private CustomAudioClip anticipationSfx;
		/// <summary>
		/// Counts BunyanWild symbols landed during the current reveal and picks the next coin
		/// sound. It starts at 1 so the first coin sound is number 1, and it is set back to 1 each
		/// time a reveal starts.
		/// </summary>
		private int revealedExtendedPlaysSymbols = 1;
		#endregion

		#region VFX Fields

		/// <summary>
		/// Element i belongs to grid column i + 2, because the expectation handlers subtract 2 from
		/// the column index.
		/// </summary>
		[Header("Expectation")]
		[SerializeField] private Animator[] expectationVfx;
		[Header("Anticipation")]
		[SerializeField] private ParticleSystem[] anticipationVfx;

		#endregion

		#endregion
		
		#region Private Members
		protected AudioPoolObject paulExpectationSfxTimeline;
		private AudioPoolObject expectationLoopSFX;
		#endregion

		//------------------------------------------------------

		#region Private & Protected members

		DE_GameController gameController => Singleton<AbstractGameController>.InstanceAs<DE_GameController>();

		#endregion

		//------------------------------------------------------

		#region Public Methods

		protected override void Start()
		{
			base.Start();
			// Start needs the game controller to already hold a DE_Grid; every subscription below
			// goes through this reference.
			baseGameGrid = gameController.GetGrid<DE_Grid>();
			baseGameGrid.OnExpectationStartEvent += BaseGameGrid_OnExpectationStartEvent;
			baseGameGrid.OnExpectationEndEvent += BaseGameGridOnOnExpectationEndEvent;
			baseGameGrid.OnColumnExpectationEndEvent += BaseGameGridOnColumnExpectationEndEvent;
			baseGameGrid.OnAnticipationStartEvent += BaseGameGrid_OnAnticipationStartEvent;
			baseGameGrid.OnAnticipationEndEvent += BaseGameGrid_OnAnticipationEndEvent;
			baseGameGrid.OnRevealSymbolsInEndedEvent += BaseGameGrid_OnRevealSymbolsInEndedEvent;
			baseGameGrid.OnRevealSymbolsInStartedEvent += BaseGameGrid_OnRevealSymbolsInStartedEvent;
			baseGameGrid.OnColumnRevealInEnded += DE_Grid_OnColumnRevealInEnded;
			
			for (int i = 0; i < winlineControllers.Length; i++)
			{
				winlineControllers[i].OnWinlinesIntroStartedEvent += WlC_OnWinlinesIntroStartedEvent;
			}

			winlineController.OnWinlinesIntroStartedEvent += OnWinlinesIntroStartedEvent;
			extendedPlaysWinlineController.OnWinlinesIntroStartedEvent += OnExtentedWinlinesIntroStartedEvent;
			// The main winline controller also plays a symbol sound each time a single winline
			// loop starts, on top of its intro handler.
			winlineController.OnSingleWinlineLoopStartedEvent += PlaySymbolWinSfx;
		}

		private void OnExtentedWinlinesIntroStartedEvent(AbstractWinlinesController<DE_WinlineModuleBase<DE_GridSlotExtendedPlays, DE_GridSlotSymbol>, DE_GridSlotExtendedPlays, DE_WinlineControllerData> controller)
		{
			foreach (DE_WinlineModuleBase<DE_GridSlotExtendedPlays, DE_GridSlotSymbol> winlineItem in controller.Winlines )
			{
				SymbolSFXDefinition sfxCandidate;
				// A Babe winline borrows the BunyanWild clip. Every other symbol uses its own
				// entry. Each symbol reaching here needs an entry, or reading symbolSFX on the
				// missing entry throws.
				if (winlineItem.WinlineData.symbol == SymbolType.Babe) {
					sfxCandidate = symbolsSfx.FirstOrDefault((sfxDefinition) => sfxDefinition.type == SymbolType.BunyanWild);
				} else {
					sfxCandidate = symbolsSfx.FirstOrDefault((sfxDefinition) => sfxDefinition.type == winlineItem.WinlineData.symbol);
				}
				sfxCandidate.symbolSFX.Play();
			}
		}

		private void BaseGameGrid_OnRevealSymbolsInStartedEvent()
		{
			revealedExtendedPlaysSymbols = 1;
		}

		protected override void GameController_OnGameReadyEvent()
		{
			base.GameController_OnGameReadyEvent();
			Singleton<SoundManager>.Instance.PlayTimeline("BG_DE_forest_loop", EAudioType.MUSIC);
		}

		public override void PlayDefaultSoundtrack()
		{
			// If a track is already playing, the new one crossfades in over half a second.
			// Otherwise it starts right away without a fade.
			if (soundtrack)
			{
				if (Singleton<SoundManager>.Instance.TrackSource.isPlaying) {
					Singleton<SoundManager>.Instance.PlayTrackCrossFaded(soundtrack, 0.5f, false);
				} else {
					Singleton<SoundManager>.Instance.PlayTrack(soundtrack, 0);
				}
			}
		}

		protected override void OnBonusStart(int bonusIndex)
		{
			// Bonus index 0 gets no bell. The base implementation is not called here.
			if (bonusIndex != 0)
			{
				Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bell_bns");
			}
		}

		/// <summary>
		/// Scans winlines for their first non-blank symbol. A BunyanWild or Babe result replaces
		/// the current pick, and then any symbol with a lower enum value than the current pick
		/// replaces it. For example, if one winline gives Babe and a later one gives a symbol that
		/// sorts below Babe, the later symbol wins. The method returns false only if no winline had
		/// a non-blank slot.
		/// </summary>
		bool GetHigherWinlineSymbol(List<DE_WinlineModuleBase<DE_GridSlotBase, DE_GridSlotSymbol>> winlines, out SymbolType targetSymbol)
		{
			SymbolType higherSymbol = SymbolType.Unknown;
			SymbolType firstSymbolFoundInFirstPos = SymbolType.NONE;
			
			for (int i = 0; i < winlines.Count; i++)
			{
				if (GetWinlineSymbol(out firstSymbolFoundInFirstPos, winlines[i].WinlineSlots)) {
					if (firstSymbolFoundInFirstPos == SymbolType.BunyanWild) {
						higherSymbol = SymbolType.BunyanWild;
					}

					if (firstSymbolFoundInFirstPos == SymbolType.Babe) {
						higherSymbol = SymbolType.Babe;
					}
					if (firstSymbolFoundInFirstPos < higherSymbol) {
						higherSymbol = firstSymbolFoundInFirstPos;
					}
				}
			}

			targetSymbol = higherSymbol;
			return (higherSymbol != SymbolType.Unknown);
		}

		private void WlC_OnWinlinesIntroStartedEvent(AbstractWinlinesController<DE_WinlineModuleBase<DE_GridSlotBase,DE_GridSlotSymbol>,DE_GridSlotBase,DE_WinlineControllerData> winlineController)
		{
			// SFX for currently highest winline
			if (winlineController.Data.bonusTriggering == false) {
				// Picks the winline with the largest prize. On ties, the lowest symbol enum value
				// wins.
				var highestPrizeWinline = ((DE_WinlineController) winlineController).Winlines.OrderByDescending((wl) => wl.WinlineData.prize).ThenBy(wl => (int) wl.WinlineData.symbol).FirstOrDefault();
				if (highestPrizeWinline != null) {
					if (highestPrizeWinline.WinlineSlots != null && highestPrizeWinline.WinlineSlots.Count > 0) {
						// Takes the first non-blank slot symbol. If every slot is blank it looks
						// up the BLANK entry, so symbolsSfx needs an entry for every symbol that
						// can reach this line.
						SymbolType winlineSymbol = SymbolType.BLANK;
						for (int i = 0; i < highestPrizeWinline.WinlineSlots.Count; i++)
						{
							if (highestPrizeWinline.WinlineSlots[i].Symbol != SymbolType.BLANK)
							{
								winlineSymbol = highestPrizeWinline.WinlineSlots[i].Symbol;
								break;
							}
						}

						symbolsSfx.FirstOrDefault((sfxDefinition) => sfxDefinition.type == winlineSymbol).symbolSFX.Play();
					}
				}

				// After the winline light sequence, the cabinet goes back to the lumberjack idle
				// sequence during a bonus, or to the base game idle otherwise.
				if (gameController.InBonus)
				{
					cabinetLightController.PlaySequence("BaseGame_Winline", "Lumberjack_Idle",2f);
				} else {
					cabinetLightController.PlaySequence("BaseGame_Winline", "BaseGame_Idle",2f);
				}
			} else {
				// Winlines that trigger a bonus skip the symbol sound. They play the bonus match
				// lights instead and take a recall tagged "Feature Trigger".
				cabinetLightController?.Play("BaseGame_BonusMatch");
				Singleton<AbstractGameController>.Instance.TakeGameRecall("Feature Trigger", 0.5f);
			}
			
			// Only the first scatter winline is checked. The loop breaks there even if its symbol
			// is neither Babe nor BunyanWild.
			for (int i = 0; i < winlineController.Winlines.Count; i++)
			{
				var wlData = winlineController.Winlines[i].WinlineData;
				if (wlData.IsScatter)
				{
					if (wlData.symbol == SymbolType.Babe)
					{
						Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_extended_play_symbol");
					} else if (wlData.symbol == SymbolType.BunyanWild) {
						Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_symbol_bunyans_babes");
					}
					break;
				}
			}
		}
		
		public void OnWinlinesIntroStartedEvent(AbstractWinlinesController<DE_WinlineModuleBase<DE_GridSlotBase,DE_GridSlotSymbol>,DE_GridSlotBase,DE_WinlineControllerData> wlController)
		{
			// SFX for currently highest winline
			if (wlController.Data.bonusTriggering == false) {
				var highestPrizeWinline = ((DE_WinlineController) wlController).Winlines.OrderByDescending((wl) => wl.WinlineData.prize).ThenBy(wl => (int) wl.WinlineData.symbol).FirstOrDefault();
				if (highestPrizeWinline != null)
				{
					PlaySymbolWinSfx(highestPrizeWinline);
				}
			} else {
				foreach (var wl in wlController.Winlines)
				{
					PlaySymbolWinSfx(wl);
				}
			}
		}

		public void PlaySymbolWinSfx(DE_WinlineModuleBase<DE_GridSlotBase, DE_GridSlotSymbol> winline)
		{
			// Looks up the clip by the winline's own symbol, with no Babe remapping. An unmatched
			// symbol throws here.
			symbolsSfx.FirstOrDefault((sfxDefinition) => sfxDefinition.type == winline.WinlineData.symbol).symbolSFX.Play();
		}

		private void BaseGameGrid_OnRevealSymbolsInEndedEvent()
		{
			Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0f);
			// Stopping the background first, then fading it to 0 over 0.35 s, undoes the fade to 1
			// that expectation start schedules.
			gridBackgroundBehaviour.ForceStop();
			gridBackgroundBehaviour.FadeBackgroundTo(0f,0.35f);
		}

        void BigWinUI_OnBigWinEnd()
        {
            // Winlines are resumed before the default soundtrack is restarted.
            winlineController?.ResumeWinlines(false);
            PlayDefaultSoundtrack();
        }

		void BigWinUI_OnBigWinStart()
		{
			winlineController?.PauseWinlines(false);
		}

		/// <summary>
		/// This hides the base method instead of overriding it. Only calls made through a
		/// DE_GameLayout reference run the pop animation and the three collector sounds; the base
		/// output update still runs in between.
		/// </summary>
		public new void SetWinOutput(int winValue)
		{
			winfieldPopAnimationBehaviour?.Pop(this);
			base.SetWinOutput(winValue);
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_update");
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_collecting_values_reveled_land");
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_field_land");
        }
		#endregion

		#region Private Methods

		private void BaseGameGrid_OnAnticipationStartEvent(float duration)
		{
			// The shake timing comes from the grid's AnticipationDuration setting, not from the
			// duration argument. With a setting of 2, the shake fires 2.2 s after anticipation
			// starts.
			var animDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");

			if (cameraShake != null)
			{
				InvokeAlternatives.Invoke(this, animDuration * 1.1f,
					() => { cameraShake.Shake(1.3f, 0.8f, false); }, false);
			}
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_anticipation_character_animation_covering_grid");
			
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_anticipation");

			for (int i = 0; i < anticipationVfx.Length; i++)
			{
				anticipationVfx[i].Play();
			}
		}

		private void BaseGameGrid_OnAnticipationEndEvent()
		{
			Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_anticipation_uncovering_grid");
			for (int i = 0; i < anticipationVfx.Length; i++)
			{
				// StopEmitting stops new particles but lets the ones already emitted finish their
				// lifetime instead of vanishing.
				anticipationVfx[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
		}

		private void BaseGameGrid_OnExpectationStartEvent(List<int> expectColumns)
		{
			// The returned pool object is kept so the expectation end handler can fade out this
			// same loop.
			expectationLoopSFX = Singleton<SoundManager>.Instance.PlayTimeline(anticipationSfx);
			
			// The background fade waits for the grid's UpdateExpectationStatusDelay setting, so it
			// does not start at the same moment as the sound.
			InvokeAlternatives.Invoke(this, AbstractGameController.GetFloatSetting("Grid", "UpdateExpectationStatusDelay"),
				() =>
				{
					gridBackgroundBehaviour.FadeBackgroundTo(1f, 0.35f);
				}, false);

			for (int i = 0; i < expectColumns.Count; i++)
			{
				// Columns below 2, or beyond the animator count plus 1, fall outside the array.
				// For example, column 4 drives expectationVfx[2].
				expectationVfx[expectColumns[i]-2].Play(EXPECTATION_INTRO_HASH);
				StartCoroutine(PlayLightningLoop(expectationVfx[expectColumns[i]-2]));
			}
		}

		IEnumerator PlayLightningLoop(Animator animator) {
			// After 0.633 s the intro gives way to the loop state. This coroutine has no cancel
			// check, so the loop can still start after an early outro.
			yield return new WaitForSeconds(0.633f);
			animator.Play(EXPECTATION_LOOP_HASH);
		}

		private void BaseGameGridOnColumnExpectationEndEvent(int expectationColumnIndex)
		{
			// Uses the same column-minus-2 mapping as expectation start, so the outro plays on the
			// animator that played the intro.
			expectationVfx[expectationColumnIndex-2].Play(EXPECTATION_OUTRO_HASH);
		}

		private void BaseGameGridOnOnExpectationEndEvent(bool isBonus)
		{
			// The anticipation loop stops after a short delay and is faded out. The separately
			// held expectation timeline is stopped right away.
			SoundManager.StopSourceDelayed(expectationLoopSFX, 0.1f, true, 0.5f);
			Singleton<SoundManager>.Instance.StopSource(paulExpectationSfxTimeline);
			if (isBonus) {
				Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_babe_animation_expectation");
			}
			// The success or fail sound follows isBonus; on success the babe expectation sound
			// plays first.
			Singleton<SoundManager>.Instance.PlaySingle(isBonus ? "SFX_DE_expectation_success" : "SFX_DE_expectation_fail");
		}

		/// <summary>
		/// Fades white from alpha 0 to 1 with QuadEaseOut easing, handing each step's colour to the
		/// callback.
		/// </summary>
		void FadeInSpriteRenderer(Action<UpdateResult<Color>> targetCallback, float duration = 0.35f)
		{
			// The colour coroutine runs on this component, so it stops if the layout object is
			// disabled or destroyed.
			StartCoroutine(
				CoroutineUtility.ColorRoutine(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), duration,
					EaseStyle.QuadEaseOut, targetCallback));
		}

		private void DE_Grid_OnColumnRevealInEnded(int columnIndex)
		{
			// The variable is called babesCount, but it counts BunyanWild slots in the column that
			// just landed.
			var babesCount = baseGameGrid.GetColumnSlots<DE_GridSlotBase>(columnIndex).Where(slotSymbol => slotSymbol.Symbol == SymbolType.BunyanWild).Count();
			if (babesCount > 0) {
				// Double babe on same column
				var sfxIndex = revealedExtendedPlaysSymbols + ((babesCount == 1) ? 0 : 1);
				Singleton<SoundManager>.Instance.PlaySingle($"SFX_DE_expectation_coin_{sfxIndex}");
				revealedExtendedPlaysSymbols += babesCount;
			}
		}

		/// <summary>
		/// Gives the first non-blank symbol. An empty or all-blank list returns false with NONE.
		/// </summary>
		internal static bool GetWinlineSymbol(out SymbolType symbol, List<DE_GridSlotBase> winlineSlots)
		{
			// Set before the loop so the out parameter holds NONE whenever no non-blank slot is
			// found.
			symbol = SymbolType.NONE;
			for (int i = 0; i < winlineSlots.Count; i++)
			{
				if (winlineSlots[i].Symbol != SymbolType.BLANK)
				{
					symbol = winlineSlots[i].Symbol;
					return true;
				}
			}
			return false;
		}
		
		#endregion

	}
}
