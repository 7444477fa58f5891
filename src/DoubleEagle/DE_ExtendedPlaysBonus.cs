/*
 * Runs the extended-plays bonus. Setup reads the free-play data and resets the panels. The
 * transition-in routine shows the welcome popup and video, then MainRoutine steps through the
 * plays by index. For each play it reveals the grid and animates column wild trails when the play
 * has substitutions. It then shows the paying winlines, and on plays with awards it highlights
 * retrigger symbols and shows the awards popup. totalPlays, updatedTotalPlays, currentPlayIndex
 * and totalWin are shared by the loop, Skip and the info panel; Skip, raised from the panel's
 * button, jumps the grid and counters to the final play.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using QuavoVia.Easing;
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_ExtendedPlaysBonus : DE_BonusBase
    {
        [Header("Grid")]
        [SerializeField]
        DE_ExtendedPlayGrid grid;

        [SerializeField]
        DE_ExtendedPlaysWinlineController winlineController;

        [Header("UI")]
        [SerializeField]
        DE_ExtendedPlaysInfoPanel infoPanel;
        public DE_ExtendedPlaysInfoPanel InfoPanel => infoPanel;

        [SerializeField]
        DE_PopupAwardsExtendedPlays awardsPopup;

        [SerializeField]
        TMPro.TextMeshProUGUI playsOnTop;

        [Header("Transition")]
        [SerializeField]
        UIRawImageVideoPlayer transitionVideoPlayer;

        [SerializeField]
        UnityEngine.Video.VideoClip transtionInClip;

        [SerializeField]
        UnityEngine.Video.VideoClip transtionOutClip;

        [Header("Soaring Wilds")]
        [SerializeField]
        private List<DE_ExtendedPlaysWildTrail> soaringWildsVfxList;

        /// <summary>
        /// Per play, maps a column index to the coordinates that turn wild in it, in reverse order
        /// of the substitution list; rebuilt by WildRoutine and read again by Skip to hide the
        /// trails.
        /// </summary>
        Dictionary<int, List<Vector2Int>> columnWildsSteps = new Dictionary<int, List<Vector2Int>>();

        [SerializeField]
        private float soaringSpeed = 10f;

        [SerializeField]
        private float soaringChangingSymbolTime = 0.5f;

        [SerializeField]
        private float soaringDelayBetweenChanges = 0.2f;

        [SerializeField]
        private EaseStyle soaringMovementEaseStyle = EaseStyle.Linear;

        [Header("Hack")]
        [SerializeField]
        bool lockPlay;

        /// <summary>
        /// Index used by lockPlay in MainRoutine to hold the loop on one play, as traced there.
        /// </summary>
        [SerializeField]
        int lockPlayIndex = 2;
        #region Sfx

        [Header("SFX")]
        [SerializeField]
        private CustomAudioClip transitionIntroSfx;

        [SerializeField]
        private CustomAudioClip transitionOutroSfx;

        [SerializeField]
        private CustomAudioClip wildExtensionSfx;

        [SerializeField]
        private CustomAudioClip wildTransitionSfx;

        [SerializeField]
        private CustomAudioClip winCollectionSfx;

        [SerializeField]
        private CustomAudioClip spinCountIncrementSfx;

        [SerializeField]
        private CustomAudioClip totalSpinsCountIncrementSfx;

        #endregion

        DE_FreeplaysData freeplaysData;

        /// <summary>
        /// totalPlays takes a play's awards as soon as that play starts; updatedTotalPlays lags
        /// until the end of the pass, so the top text shows the previous total while the play runs.
        /// </summary>
        int totalWin;
        int totalPlays;
        int updatedTotalPlays;
        int currentPlayIndex;

        DE_WinlineControllerData winlineControllerData;

        /// <summary>
        /// Set only while MainRoutine waits on the awards popup and cleared after, so Skip can stop
        /// a popup that is still showing.
        /// </summary>
        RoutineCancelToken awardsPopupCancelToken;

        protected override void Start()
        {
            base.Start();

            // Bonus rendering is switched on and off through these handlers at fixed points inside
            // the transition routines, not when the routines start.
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;

            // The panel disables its own button on press before raising this event.
            infoPanel.OnSkipButtonPressed += Skip;

            // Trails start hidden; WildRoutine activates only the columns it animates.
            foreach (var wildTrail in soaringWildsVfxList)
                wildTrail.gameObject.SetActive(false);
        }

        public override void Setup()
        {
            base.Setup();

            updatedTotalPlays = totalPlays;
            currentPlayIndex = 0;

            // Expects DE_FreeplaysData; the as-cast gives null for any other type and the next use
            // throws.
            freeplaysData = gridData.freeplaysData as DE_FreeplaysData;

            totalWin = 0;
            // Starts from the initial plays only; awards are added play by play in MainRoutine.
            totalPlays = freeplaysData.initialPlays;

            (welcomePopup as DE_PopupIntroStandard).SetWelcomeText(totalPlays);
            (endPopup as DE_PopupValueBase).SetValue(prize);

            // Skip stays disabled until the transition-in video has finished.
            infoPanel.EnableSkip(false);

            // currentPlayIndex is reset inline to 0 and that value is passed as the current play.
            infoPanel.SetInitialState(totalPlays, gameController.CurrentWager, gameController.CashAmount, currentPlayIndex = 0);
            infoPanel.SetTotalWin(totalWin);

            grid.SetInitialState();
        }

        protected override IEnumerator MainRoutine()
        {
            updatedTotalPlays = totalPlays;

            // When skipped during the transition the play loop never runs, and the final state
            // comes from Skip.
            if (!isSkipped)
            {
                yield return WaitForSecondsCustom.Get(1f);

                currentPlayIndex = 0;

                while (currentPlayIndex < freeplaysData.PlaysCount)
                {
                    // Cleared on each play so that only RetriggerSymbolsRoutine shows winlines
                    // with the triggering flag set.
                    winlineControllerData.bonusTriggering = false;

                    // Trails left active by the previous play's WildRoutine are hidden before the
                    // next reveal.
                    foreach (var wildTrail in soaringWildsVfxList)
                        wildTrail.gameObject.SetActive(false);

                    Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Lumberjack_Idle");

                    // This play's awards go into totalPlays up front, but the panel receives them
                    // only after the retrigger popup.
                    var awards = freeplaysData.awards[currentPlayIndex];
                    totalPlays += awards;

                    infoPanel.SetPlay(currentPlayIndex + 1);
                    // The top counter still shows the total from before this play's awards.
                    playsOnTop.text = $"{currentPlayIndex + 1} DE {updatedTotalPlays}";
                    spinCountIncrementSfx.Play();

                    // From the last play on, the skip button stays disabled.
                    if (currentPlayIndex == freeplaysData.PlaysCount - 1)
                        infoPanel.EnableSkip(false);

                    var currentPlay = freeplaysData.plays[currentPlayIndex];
                    var playPrize = currentPlay.totalPrize;

                    grid.PlayWithData(currentPlay);
                    // Waits until the grid has finished revealing this play's symbols.
                    yield return grid.WaitWhileRevealing;

                    // Substitution plays run the wild trail animation, which turns the
                    // substitution cells wild on the grid.
                    if (currentPlay.hasSubstitution)
                        yield return WildRoutine();

                    if (playPrize > 0)
                    {
                        totalWin += playPrize;

                        // Scatter lines are left out and the rest are shown highest prize first;
                        // prizes 50, 200 and 10 are shown as 200, 50, 10.
                        var winlines = currentPlay.winlinesData.Where(wnl => !wnl.IsScatter).OrderByDescending(wnl => wnl.prize).ToArray();

                        // Match patterns come from the first local sample's first bonus logic in
                        // the server data.
                        winlineControllerData.lineMatchPattern = gameController.ServerData.LocalSampleRaw[0].BonusesLogic[0].lineMatchPatterns;

                        yield return winlineController.ShowWinlines(grid.slotsList, winlines, winlineControllerData);

                        winCollectionSfx.Play();
                        winlineController.EndWinlines(false);

                        // The total win is updated before the routine waits for the controller's
                        // single loop to finish.
                        infoPanel.SetTotalWin(totalWin);

                        yield return winlineController.WaitWhileLoopingIsRunning;
                    }

                    // A play with awards waits 0.1 s, highlights retrigger symbols, then shows the
                    // awards popup and waits on its routine.
                    if (awards > 0)
                    {
                        yield return WaitForSecondsCustom.Get(0.1f);
                        yield return RetriggerSymbolsRoutine();

                        awardsPopup.SetValue(awards);
                        awardsPopupCancelToken = awardsPopup.Show();
                        yield return awardsPopupCancelToken.routine;

                        awardsPopupCancelToken = null;

                        Singleton<AbstractGameController>.Instance.TakeGameRecall("Retrigger", 1f);
                        totalSpinsCountIncrementSfx.Play();
                    }

                    // Only now does the panel get the new total; SetTotalPlays plays a glow when
                    // it grows.
                    infoPanel.SetTotalPlays(totalPlays);
                    updatedTotalPlays = totalPlays;
                    playsOnTop.text = $"{currentPlayIndex + 1} DE {updatedTotalPlays}";

                    // A play without a prize that is not the last waits 1 s; every other play
                    // waits 0.5 s.
                    var waitTime = playPrize == 0 && currentPlayIndex < freeplaysData.PlaysCount - 1 ? 1f : 0.5f;
                    yield return WaitForSecondsCustom.Get(waitTime);

                    // With lockPlay on and lockPlayIndex 2, indexes run 0, 1, 2, 3. Each pass then
                    // resets the index to 2 before incrementing, so index 3 repeats for as long as
                    // 3 is below PlaysCount.
                    if (lockPlay && currentPlayIndex >= lockPlayIndex)
                        currentPlayIndex = lockPlayIndex;

                    currentPlayIndex++;
                }

                // Cleared only when the loop finishes without a skip.
                bonusMainCoroutine = null;
            }
        }

        /// <summary>
        /// Animates one trail for each column with at least two substitution cells. A water strip
        /// sized to the cell count fades in, then one second later a fish climbs a cell every 0.33
        /// s and sets each cell it reaches to wild. The routine waits 1 s plus 0.33 s per cell of
        /// the longest column, which covers its count − 1 leaps: 4 cells wait 2.32 s against 1.99 s
        /// of leaps.
        /// </summary>
        private IEnumerator WildRoutine()
        {
            columnWildsSteps.Clear();

            // Pass1: aggregating columnns substituting movements data
            for (int coordIndex = grid.currentData.substitutionData.substitutionCoord.Count - 1; coordIndex >= 0; coordIndex--)
            {
                // Walking backwards stores each column's cells in reverse list order; the fish
                // starts on entry 0, and only entries 1 and later are set to wild.
                var coord = grid.currentData.substitutionData.substitutionCoord[coordIndex];
                var col = coord.Item1;
                var row = coord.Item2;

                if (columnWildsSteps.ContainsKey(col))
                {
                    columnWildsSteps[col].Add(new Vector2Int(col, row));
                }
                else
                {
                    columnWildsSteps.Add(col, new List<Vector2Int>()
                    {
                        new Vector2Int(col, row)
                    });
                }
            }

            // Pass2: Conguring correct sprite renderer clamp, activating visual, setting up movements lists;
            var maxFishJumps = 0;

            foreach (var step in columnWildsSteps)
            {
                var jumpsCount = step.Value.Count;

                // Columns with a single cell get no trail.
                if (jumpsCount <= 1)
                    continue;

                if (jumpsCount > maxFishJumps)
                    maxFishJumps = jumpsCount;

                grid.GetGridSlot<DE_GridSlotBase>(step.Value[0]);
                grid.GetGridSlot<DE_GridSlotBase>(step.Value[step.Value.Count - 1]);

                // Trails are indexed by column number, so the list needs an entry for every column
                // that can hold two or more substitutions.
                var fx = soaringWildsVfxList[step.Key];

                // Alpha is zeroed first so the fade started below begins from transparent.
                var c = fx.WaterSpriteRenderer.color;
                c.a = 0f;
                fx.WaterSpriteRenderer.color = c;

                fx.gameObject.SetActive(true);

                // The returned handle is stopped by LeapsRoutine after its last leap.
                var extensionSfx = Singleton<SoundManager>.Instance.PlayTimeline(wildExtensionSfx);

                // Strip height scales with the cell count: 3 cells give 3 × 3.9625 = 11.8875.
                fx.WaterSpriteRenderer.size = new Vector2(4, jumpsCount * 3.9625f);

                var localPosition = fx.WaterSpriteRenderer.transform.localPosition;
                // Fewer cells place the strip higher: 3 cells give (8 − 3) × 3.9625 − 2.05 =
                // 17.7625. The fish reuses this y but keeps its own x.
                localPosition.y = (8 - jumpsCount) * 3.9625f - 2.05f;
                fx.WaterSpriteRenderer.transform.localPosition = localPosition;

                localPosition.x = fx.FishSpriteRenderer.transform.localPosition.x;
                fx.FishSpriteRenderer.transform.localPosition = localPosition;

                StartCoroutine(fx.WaterSpriteRenderer.DOFade(1f, 1f));

                // The fish starts one second after the fade begins; these coroutines are not
                // awaited, so all columns animate in parallel.
                StartCoroutine(WaitForTime(1f, () => StartCoroutine(LeapsRoutine())));

                IEnumerator LeapsRoutine()
                {
                    fx.FishSpriteRenderer.gameObject.SetActive(true);
                    fx.FishAnimator.Play("Fish Jump");

                    // count − 1 leaps, each a 0.33 s wait followed by a 4-unit step up onto the
                    // next cell in the list.
                    for (int jump = 0; jump < step.Value.Count - 1; jump++)
                    {
                        wildTransitionSfx.Play();

                        yield return new WaitForSeconds(0.33f);

                        // After a skip the fish is hidden and no further cells change, but the
                        // remaining waits still run.
                        if (isSkipped)
                        {
                            fx.FishSpriteRenderer.gameObject.SetActive(false);
                        }
                        else
                        {
                            var slotUnderFish = grid.GetGridSlot<DE_GridSlotBase>(step.Value[jump + 1]);

                            // Cells that are already wild are not set again.
                            if (slotUnderFish.Symbol != SymbolType.wild)
                                slotUnderFish.SetSymbol(SymbolType.wild);

                            var newFishPosition = fx.FishSpriteRenderer.transform.localPosition;

                            newFishPosition.y += 4f;

                            fx.FishSpriteRenderer.transform.localPosition = newFishPosition;
                        }
                    }

                    fx.FishSpriteRenderer.gameObject.SetActive(false);

                    Singleton<SoundManager>.Instance.StopSource(extensionSfx);
                }
            }

            // Pass3: Waiting for all the animations to end
            yield return WaitForSecondsCustom.Get(1f + (0.33f * maxFishJumps));

            // Every column in the map is reset, including single-cell ones that were never shown;
            // trail objects stay active until the next play hides them.
            foreach (var step in columnWildsSteps)
            {
                var fx = soaringWildsVfxList[step.Key];
                var c = fx.WaterSpriteRenderer.color;
                c.a = 0f;
                fx.WaterSpriteRenderer.color = c;
                soaringWildsVfxList[step.Key].FishSpriteRenderer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Runs the action after the given delay; used to defer the fish leaps.
        /// </summary>
        IEnumerator WaitForTime(float time, System.Action action)
        {
            yield return new WaitForSeconds(time);
            action();
        }

        /// <summary>
        /// The welcome popup, intro video and sound start together, and bonus rendering switches on
        /// after 1.5 s. The popup's close button and skip are enabled only after the video ends,
        /// and the routine returns when the popup closes.
        /// </summary>
        protected override IEnumerator TransitionInRoutineInternal()
        {
            welcomePopup.Show();
            transitionVideoPlayer.Play(transtionInClip);
            transitionIntroSfx.Play();

            yield return WaitForSecondsCustom.Get(1.5f);
            InvokeOnBonusTransitionInPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;
            (welcomePopup as DE_PopupIntroStandard).EnableCloseButton(true);

            infoPanel.EnableSkip(true);

            yield return welcomePopup.WaitWhileOpen;
        }

        /// <summary>
        /// Mirrors the intro with the end popup: bonus rendering switches off 2 s in, then the
        /// routine waits for the video and the popup.
        /// </summary>
        protected override IEnumerator TransitionOutRoutineInternal()
        {
            endPopup.Show();
            transitionVideoPlayer.Play(transtionOutClip);

            transitionOutroSfx.Play();

            yield return WaitForSecondsCustom.Get(2);
            InvokeOnBonusTransitionOutPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;
            yield return endPopup.WaitWhileOpen;
        }

        private void OnBonusTransitionInPointReach(DE_BonusBase bonus)
        {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(DE_BonusBase bonus)
        {
            SetBonusRendering(false);
        }

        /// <summary>
        /// With more than two retrigger symbols on the grid, such as 3, builds one zero-prize
        /// scatter winline over their slot indexes and shows it with the triggering flag set. With
        /// two or fewer it shows nothing.
        /// </summary>
        private IEnumerator RetriggerSymbolsRoutine()
        {
            var scatterSymbolSlots = grid.GetSlotsWithSymbol<DE_GridSlotBase>(SymbolType.ASCARUCHA);

            if (scatterSymbolSlots.Count <= 2)
                yield break;

            winlineControllerData.bonusTriggering = true;

            var scatterWinlineData = new WinlineData();

            scatterWinlineData.kind = "scatter";
            scatterWinlineData.prize = 0;
            scatterWinlineData.symbol = SymbolType.SCATTER1;
            scatterWinlineData.slotIndexes = new List<int>(scatterSymbolSlots.Count);

            for (var i = 0; i < scatterSymbolSlots.Count; i++)
            {
                scatterWinlineData.slotIndexes.Add(grid.GetIndex(scatterSymbolSlots[i].GetCoords()));
            }

            var scatterWinlineSet = new[] {scatterWinlineData};

            yield return winlineController.ShowWinlines(grid.slotsList, scatterWinlineSet, winlineControllerData);
            winlineController.EndWinlines(false);
        }

        /// <summary>
        /// Closes the welcome popup, ends any winlines, places the last play's symbols on the grid
        /// and stops a pending awards popup. The panels are set to their final values: total win
        /// from the grid data and both play counters to PlaysCount. Trails from the latest
        /// WildRoutine are then hidden.
        /// </summary>
        protected override void Skip()
        {
            base.Skip();

            welcomePopup.Close();
            winlineController.EndWinlines(false);

            grid.SetRevealToEndState(freeplaysData.plays[freeplaysData.PlaysCount - 1].symbols);

            if (awardsPopupCancelToken != null)
            {
                awardsPopupCancelToken?.Stop();
            }

            infoPanel.SetTotalWin(gridData.totalPrize);
            var skipTotalPlays = freeplaysData.PlaysCount;
            infoPanel.SetTotalPlays(skipTotalPlays);
            infoPanel.SetPlay(skipTotalPlays);
            playsOnTop.text = $"{skipTotalPlays} DE {skipTotalPlays}";

            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 0.5f);

            foreach (var step in columnWildsSteps)
            {
                var fx = soaringWildsVfxList[step.Key];
                var c = fx.WaterSpriteRenderer.color;
                c.a = 0f;
                fx.WaterSpriteRenderer.color = c;
                fx.FishSpriteRenderer.gameObject.SetActive(false);
            }
        }
    }
}
