/*
 * Turns events from the base game grid and the winline controllers into sounds, particle and
 * animator effects, cabinet light sequences and game recalls. Start gets the grid from the game
 * controller and subscribes handlers, and after that each handler runs on its own whenever its
 * event is raised. The grid's reveal-start event resets a running count of revealed bonus symbols,
 * and the per-column reveal handler uses that count to pick escalating coin clips. Expectation
 * start stores the looping audio source that expectation end later stops, so the two events must
 * come in that order.
 */
namespace Slot.ELNEVIA
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using QuavoVia.Easing;
    using QuavoVia.Pool;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Playables;

    public class FG2Slot_GameLayout : GameLayout

    {
        #region Inspector variables
        [SerializeField] private FG2Slot_PopScaleBehaviour winfieldPopAnimationBehaviour;
        [SerializeField] private FG2Slot_WinlineController winlineController;
        /// <summary>
        /// Each element's intro event goes to WlC_OnWinlinesIntroStartedEvent, while the single
        /// winlineController above is routed to OnWinlinesIntroStartedEvent and PlaySymbolWinSfx
        /// instead.
        /// </summary>
        [SerializeField] private FG2Slot_WinlineControllerBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>[] winlineControllers;
        [SerializeField] private CameraShakeMatrixBehaviour cameraShake;

        [Header("Symbols SFX")]
        [SerializeField] private List<SymbolSFXDefinition> symbolsSfx;

        [SerializeField] private CustomAudioClip anticipationSfx;

        [Header("Expectation")]
        [SerializeField] private Animator[] expectationVfx;

        [Header("Anticipation")]
        [SerializeField] private ParticleSystem[] anticipationVfx;
        #endregion

        #region Animator Hashes
        /// <summary>
        /// Hashed once per instance so the Animator.Play calls below pass ints instead of hashing
        /// strings every time.
        /// </summary>
        private readonly int EXPECTATION_INTRO_HASH = Animator.StringToHash("Lightning_Intro");
        private readonly int EXPECTATION_LOOP_HASH = Animator.StringToHash("Lightning_Loop");
        private readonly int EXPECTATION_OUTRO_HASH = Animator.StringToHash("Lightning_Outro");
        #endregion

        #region Non-inspector variables
        /// <summary>
        /// Stopped together with the expectation loop when the grid reports expectation end.
        /// </summary>
        protected AudioPoolObject paulExpectationSfxTimeline;
        private FG2Slot_Grid baseGameGrid;
        /// <summary>
        /// Starts at 1, is reset to 1 at each reveal start, and grows by the number of bonus
        /// symbols found in each revealed column; it sets the number of the coin clip.
        /// </summary>
        private int revealedExtendedPlaysSymbols = 1;
        #endregion
        /// <summary>
        /// Holds the source returned at expectation start so expectation end can stop it; a second
        /// start before an end replaces the stored source.
        /// </summary>
        private AudioPoolObject expectationLoopSFX;

        /// <summary>
        /// Looked up through the singleton on every access rather than cached.
        /// </summary>
        private FG2Slot_GameController gameController => Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>();

        protected override void Start()
        {
            base.Start();

            // The grid must be fetched after base.Start and before any subscription below, since
            // every grid handler is attached to this instance.
            baseGameGrid = gameController.GetGrid<FG2Slot_Grid>();

            baseGameGrid.OnExpectationStartEvent += BaseGameGrid_OnExpectationStartEvent;
            baseGameGrid.OnExpectationEndEvent += BaseGameGridOnOnExpectationEndEvent;
            baseGameGrid.OnColumnExpectationEndEvent += BaseGameGridOnColumnExpectationEndEvent;
            baseGameGrid.OnAnticipationStartEvent += BaseGameGrid_OnAnticipationStartEvent;
            baseGameGrid.OnAnticipationEndEvent += BaseGameGrid_OnAnticipationEndEvent;
            baseGameGrid.OnRevealSymbolsInEndedEvent += BaseGameGrid_OnRevealSymbolsInEndedEvent;
            baseGameGrid.OnRevealSymbolsInStartedEvent += BaseGameGrid_OnRevealSymbolsInStartedEvent;

            baseGameGrid.OnColumnRevealInEnded += DE_Grid_OnColumnRevealInEnded;

            for(int i = 0; i < winlineControllers.Length; i++)
            {
                winlineControllers[i].OnWinlinesIntroStartedEvent += WlC_OnWinlinesIntroStartedEvent;
            }

            winlineController.OnWinlinesIntroStartedEvent += OnWinlinesIntroStartedEvent;
            // Each single winline loop plays the sound mapped to that winline's own symbol.
            winlineController.OnSingleWinlineLoopStartedEvent += PlaySymbolWinSfx;
        }

        private void BaseGameGrid_OnRevealSymbolsInStartedEvent()
        {
            revealedExtendedPlaysSymbols = 1;
        }

        protected override void GameController_OnGameReadyEvent()
        {
            base.GameController_OnGameReadyEvent();

            Singleton<SoundManager>.Instance.PlayTimeline("BG_DE_forest_loop");
        }

        /// <summary>
        /// Crossfades when the track source is already playing, otherwise starts the soundtrack
        /// with no fade; does nothing when no soundtrack is assigned.
        /// </summary>
        public override void PlayDefaultSoundtrack() {
            if(soundtrack) {
                if(Singleton<SoundManager>.Instance.TrackSource.isPlaying) {
                    Singleton<SoundManager>.Instance.PlayTrackCrossFaded(soundtrack);
                } else {
                    Singleton<SoundManager>.Instance.PlayTrack(soundtrack, 0f);
                }
            }
        }

        protected override void OnBonusStart(int bonusIndex)
        {
            // Bonus index 0 plays no sound here; any other index rings the bell.
            if (bonusIndex != 0)
            {
                Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bell_bns");
            }
        }

        
        /// <summary>
        /// Takes the first non-wild symbol of each winline and keeps the smallest enum value seen,
        /// except that a bonus or freeplays symbol replaces the current pick outright.
        /// Symbol_Extended_A0 is the unset marker, so the method returns false when no winline has
        /// a non-wild slot.
        /// </summary>
        private bool GetHigherWinlineSymbol(List<FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>> winlines, out SymbolType targetSymbol)
        {
            SymbolType currSym = SymbolType.Symbol_Extended_A0; // Start from the default "unset" value

            for (int j = 0; j < winlines.Count; j++)
            {
                if (SymbolTypeFrom(winlines[j].WinlineSlots, out SymbolType newSym))
                {
                    if (newSym == SymbolType.bonus)
                    {
                        currSym = SymbolType.bonus;
                    }
                    else if (newSym == SymbolType.freeplays)
                    {
                        currSym = SymbolType.freeplays;
                    }

                    if (newSym < currSym)
                        currSym = newSym;
                }
            }

            targetSymbol = currSym;
            return currSym != SymbolType.Symbol_Extended_A0;

            // Returns the first non-wild slot symbol; for an empty or all-wild winline it returns
            // false and leaves SYMBOL_SPECIAL in the out value.
            bool SymbolTypeFrom(List<FG2Slot_GridSlotBase> winlineSlots, out SymbolType symbol) {
                symbol = SymbolType.SYMBOL_SPECIAL;

                for(int i = 0; i < winlineSlots.Count; i++) {
                    if(winlineSlots[i].Symbol != SymbolType.wild) {
                        symbol = winlineSlots[i].Symbol;
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Without a bonus trigger, plays the sound for the top-prize winline and a winline light
        /// sequence that falls back to the bonus or base idle after 2 seconds. With a trigger, it
        /// plays the bonus-match lights and takes a recall. In both cases the scatter scan at the
        /// end may add a symbol sound.
        /// </summary>
        private void WlC_OnWinlinesIntroStartedEvent(AbstractWinlinesController<FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>, FG2Slot_GridSlotBase, FG2Slot_WinlineControllerData> winlineController)
        {
            if (!winlineController.Data.bonusTriggering)
            {
                //Prize:
                FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol> higherWinline =
                    (winlineController as FG2Slot_WinlineController).Winlines.OrderByDescending(wl => wl.WinlineData.prize).ThenBy(wl => (int)wl.WinlineData.symbol).FirstOrDefault();

                if (higherWinline != null)
                {
                    if (higherWinline.WinlineSlots != null && higherWinline.WinlineSlots.Count > 0)
                    {
                        // Wild stays as the lookup key when every slot on the winline is wild.
                        SymbolType winlineSymbol = SymbolType.wild;

                        for (int i = 0; i < higherWinline.WinlineSlots.Count; i++)
                        {
                            if (higherWinline.WinlineSlots[i].Symbol != SymbolType.wild)
                            {
                                winlineSymbol = higherWinline.WinlineSlots[i].Symbol;
                                break;
                            }
                        }

                        symbolsSfx.FirstOrDefault(sfxDefinition => sfxDefinition.type == winlineSymbol).symbolSFX.Play();
                    }
                }

                // The idle sequence the lights return to depends on whether the game is currently
                // in a bonus.
                if (gameController.InBonus)
                    cabinetLightController.PlaySequence("BaseGame_Winline", "Lumberjack_Idle", 2f);
                else
                    cabinetLightController.PlaySequence("BaseGame_Winline", "BaseGame_Idle", 2f);
            }
            else
            {
                cabinetLightController?.Play("BaseGame_BonusMatch");


                Singleton<AbstractGameController>.Instance.TakeGameRecall("Feature Trigger", 0.5f);
            }

            // Only the first scatter winline matters: freeplays or bonus plays its sound and
            // returns, and any other scatter symbol stops the scan.
            for (int i = 0; i < winlineController.Winlines.Count; i++)
            {
                var data = winlineController.Winlines[i].WinlineData;

                if (data.IsScatter)
                {
                    if (data.symbol == SymbolType.freeplays)
                    {
                        Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_extended_play_symbol");
                        return;
                    }
                    else if (data.symbol == SymbolType.bonus)
                    {
                        Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_symbol_bunyans_babes");
                        return;
                    }
                    break;
                }

            }
        }

        /// <summary>
        /// Unlike the handler above, this one reads the symbol from WinlineData instead of scanning
        /// the slots. Without a bonus trigger it plays one sound for the top winline, ordered the
        /// same way; with a trigger it plays every winline's sound, so several can overlap.
        /// </summary>
        public void OnWinlinesIntroStartedEvent(AbstractWinlinesController<FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>, FG2Slot_GridSlotBase, FG2Slot_WinlineControllerData> wlController) {
            if(!wlController.Data.bonusTriggering) {
                //Prize:
                FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol> higherWinline =
                    (wlController as FG2Slot_WinlineController).Winlines.OrderByDescending(wl => wl.WinlineData.prize).ThenBy(wl => (int)wl.WinlineData.symbol).FirstOrDefault();

                if(higherWinline != null) {
                    PlaySymbolWinSfx(higherWinline);
                }
                return;
            } else {
                for(int i = 0; i < wlController.Winlines.Count; i++) {
                    PlaySymbolWinSfx(wlController.Winlines[i]);
                }
            }
        }

        public void PlaySymbolWinSfx(FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol> winline) {
            // The sound is found by matching the winline's reported symbol against the symbolsSfx
            // entries.
            symbolsSfx.FirstOrDefault(sfxDefinition => sfxDefinition.type == winline.WinlineData.symbol).symbolSFX.Play();
        }

        private void BaseGameGrid_OnRevealSymbolsInEndedEvent()
        {
            // Takes a recall with no delay once the grid finishes revealing symbols.
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0f);
        }

        private void BigWinUI_OnBigWinEnd()
        {
            // Winlines paused when the big win started are resumed here, and then the default
            // soundtrack is restored.
            winlineController?.ResumeWinlines();
            PlayDefaultSoundtrack();
        }

        private void BigWinUI_OnBigWinStart()
        {
            winlineController?.PauseWinlines();
        }

        public void SetWinOutput(int winValue)
        {
            // The pop animation runs before the base class updates the displayed value; the three
            // collector sounds follow.
            winfieldPopAnimationBehaviour?.Pop(this);

            base.SetWinOutput(winValue);

            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_update");
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_collecting_values_reveled_land");
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_bns_collector_win_field_land");
        }

        /// <summary>
        /// The shake delay comes from the Grid AnticipationDuration setting and not from the
        /// duration argument: a setting of 2 starts the shake after 2.2 seconds, using strength 1.3
        /// and 0.8.
        /// </summary>
        private void BaseGameGrid_OnAnticipationStartEvent(float duration) {
            float anticipationDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
            if (cameraShake != null)
            {
                InvokeAlternatives.Invoke(this, anticipationDuration * 1.1f, () => cameraShake.Shake(1.3f, 0.8F));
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
                // StopEmitting, with children included, lets live particles finish instead of
                // clearing them at once.
                anticipationVfx[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        /// <summary>
        /// Starts one looping sound for the whole expectation, then plays the intro on each listed
        /// column's animator and schedules the switch to its loop.
        /// </summary>
        private void BaseGameGrid_OnExpectationStartEvent(List<int> expectColumns) {
            expectationLoopSFX = Singleton<SoundManager>.Instance.PlayTimeline(anticipationSfx);
            for(int i = 0; i < expectColumns.Count; i++) {
                expectationVfx[expectColumns[i] - 2].Play(EXPECTATION_INTRO_HASH);
                StartCoroutine(PlayLightningLoop(expectationVfx[expectColumns[i] - 2]));
            }
        }

        private IEnumerator PlayLightningLoop(Animator animator)
        {
            // After a fixed 0.633 second delay, the animator is moved from the intro to the loop
            // state.
            yield return new WaitForSeconds(0.633f);
            animator.Play(EXPECTATION_LOOP_HASH);
        }
        
        private void BaseGameGridOnColumnExpectationEndEvent(int expectationColumnIndex) {
            // Uses the same column minus 2 mapping as expectation start.
            expectationVfx[expectationColumnIndex - 2].Play(EXPECTATION_OUTRO_HASH);
        }

        private void BaseGameGridOnOnExpectationEndEvent(bool isBonus) {
            // Both expectation sources are stopped before the result sound plays; a bonus outcome
            // also plays an extra animation sound.
            SoundManager.StopSourceDelayed(expectationLoopSFX, 0f);
            Singleton<SoundManager>.Instance.StopSource(paulExpectationSfxTimeline);
            if(isBonus) {
                Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_babe_animation_expectation");
            }
            Singleton<SoundManager>.Instance.PlaySingle(isBonus ? "SFX_DE_expectation_success" : "SFX_DE_expectation_fail");
        }

        /// <summary>
        /// Fades linearly from transparent white to opaque white over the duration, 0.35 seconds by
        /// default, passing each step to the callback.
        /// </summary>
        private void FadeInSpriteRenderer(System.Action<UpdateResult<Color>> targetCallback, float duration = 0.35f) {
            StartCoroutine(CoroutineUtility.ColorRoutine(new Color(1, 1, 1, 0), new Color(1, 1, 1, 1), duration, EaseStyle.Linear, targetCallback));
        }

        private void DE_Grid_OnColumnRevealInEnded(int columnIndex)
        {
            // Counts the bonus symbols that landed in the column that just finished revealing.
            int newExtendedSymbols = baseGameGrid.GetColumnSlots<FG2Slot_GridSlotBase>(columnIndex).Where(slotSymbol => slotSymbol.Symbol == SymbolType.bonus).Count();

            if (newExtendedSymbols > 0)
            {
                // One symbol uses the current count and two or more add 1. After a reset, a column
                // with one bonus plays clip 1 and raises the count to 2; a next column with two
                // plays clip 3 and raises it to 4.
                int clip = revealedExtendedPlaysSymbols + (newExtendedSymbols == 1 ? 0 : 1);
                Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_expectation_coin_" + clip);
                revealedExtendedPlaysSymbols += newExtendedSymbols;
            }
        }

        /// <summary>
        /// Serializable so the symbolsSfx list can be filled in the inspector, pairing each symbol
        /// type with its clip.
        /// </summary>
        [System.Serializable]
        private class SymbolSFXDefinition
        {
            public CustomAudioClip symbolSFX;
            public SymbolType type;
        }
    }
}
