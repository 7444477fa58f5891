/*
 * Runs a hold-and-respin bonus in which coins lock onto a grid, and a spun bottom row unlocks
 * columns whose collectors bank the prizes of coins in that column. Setup resets the per-bonus
 * state and calls ManipulateFreeplays, which rewrites the server's plays. The rewrite folds each
 * slot's later coin values into the play where a coin first lands, drops plays that add nothing,
 * and builds skippedPlay as the final board. TransitionInRoutineInternal shows the welcome popup
 * and waits for it to close. MainRoutine then replays the plays from index 1: it spins the bottom
 * row, zaps each new coin's prize into its column collector, and resets the play counter on any
 * new coin or unlock. A full board or the last play leads to BangUpRoutine and EndRoutine, while
 * Skip paints the skippedPlay board directly and then runs EndRoutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using DG.Tweening;
using ScriptsSharedByGames.Utils;
using Sirenix.OdinInspector;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using _Core._Scripts.Utility;
using Random = UnityEngine.Random;


namespace Games.BF._Scripts
{
    /// <summary>
    /// Per-bonus state is shared across the coroutines. Setup clears m_UnlockedCols,
    /// collectionTillNow, StickiedSymbols and UnlockedColumns, MainRoutine fills them as it
    /// advances, and BangUpRoutine, CheckGrand and IsColumnUnlocked read them.
    /// </summary>
    public class BFLockedRowHnRBonus : BFBonusBase
    {
        #region Serialized Fields

        [HeaderAttribute("UI")]
        [SerializeField] BFInfoPanel infoPanel;
        [SerializeField] BFPopupValueEagleFishing valuePopup;
        /// <summary>
        /// Paired by index with jackpotTexts in Setup, which writes the paytable prize of
        /// jackpotSymbols[i] into jackpotTexts[i], so this list needs at least as many entries as
        /// jackpotTexts.
        /// </summary>
        [SerializeField] List<SymbolType> jackpotSymbols;
        [SerializeField] List<TextMeshPro> jackpotTexts;

        [HeaderAttribute("Transition")]
        [SerializeField] UIRawImageVideoPlayer transitionVideoPlayer;
        [SerializeField] VideoClip transtionInClip;
        [SerializeField] VideoClip transtionOutClip;
        [HeaderAttribute("Video Deck Controller")]
        [SerializeField] BFEagleFishingVideoDeckWindow videoDeckController;
        [SerializeField] CustomAudioClip popupIntroSfx;
        [SerializeField] CustomAudioClip popupOutroSfx;
        [SerializeField] BFLockedHnRGrid m_Grid;
        /// <summary>
        /// Indexed first by a slot's column (coords.x) and then by its row (coords.y); MainRoutine
        /// takes the zap animation for a new coin from here, and unlocks a column through the slots
        /// of that column's entry.
        /// </summary>
        [SerializeField] List<GridSlotWithZapCol> m_GridSlotsByCols;
        [SerializeField] SkeletonAnimation m_ZapSkeletonAnimation;
        /// <summary>
        /// Its paytable prize at c_TOTALPLAYSCOUNT is compared with gridData.totalPrize in
        /// ManipulateFreeplays to decide whether the result is an instant grand.
        /// </summary>
        [SerializeField] SymbolType grandSymbol;
        [SerializeField] GameObject welcomePopupRoot;
        #endregion

        public ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();
        public List<BFGridSlot> StickiedSymbols => m_StickiedSymbols;
        public event Action OnSkipEvent;

        #region Monobehavior Methods

        /// <summary>
        /// Called on awake to setup anything.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_BangUpText.gameObject.SetActive(false);

            // When assigned, the reveal button also resets the shared sun background video level
            // on each click.
            if (m_RevealBtn != null)
            {
                m_RevealBtn.onClick.AddListener(() =>
                {
                    BFFeederCollector.ResetSunBGVideoLevel();
                });
            }
        }

        protected override void Start()
        {
            base.Start();
            var welcomePopupStanard = (welcomePopup as BFPopupIntroStandard);
            // Slaves the video deck skip button to the popup's tap-to-start button; when the popup
            // closes, the deck objects that TransitionInRoutineInternal turned on are hidden
            // again.
            m_VideoDeckSkipButton.SetSlaveMode(welcomePopupStanard.TapToStartButton);
            welcomePopupStanard.OnClose += () =>
            {
                m_VideoDeckObjectsToDisable.ForEach(x => x.SetActive(false));
            };
        }

        private void OnEnable()
        {
            // The transition routines only raise these events, and these handlers are what switch
            // bonus rendering on at the in point and off at the out point, so the switch happens
            // only while the component is enabled.
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;
        }

        private void OnDisable()
        {
            OnBonusTransitionInPointReachEvent -= OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent -= OnBonusTransitionOutPointReach;
        }

        /// <summary>
        /// Rewrites gridData.freeplaysData in place and fills skippedPlay. It runs from Setup after
        /// wild symbols are cleared, and must finish before MainRoutine or Skip read the plays.
        /// </summary>
        private void ManipulateFreeplays()
        {
            int maxPaytableValue = 0;
            // The bonus is an instant grand when the server's total prize equals the grand
            // symbol's prize; with no paytable entry the target stays 0, so a total of 0 would
            // also count.
            var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(grandSymbol, true, c_TOTALPLAYSCOUNT);
            if (paytableElement != null) maxPaytableValue = paytableElement.prize;
            bool instantGrand = gridData.totalPrize == maxPaytableValue;

            var freeplaysData = gridData.freeplaysData as BFFreeplaysData;
            // Candidate slots for relocated coins in the instant grand case. There, every index
            // that holds a locked coin in any play is removed, so only slots never covered by a
            // coin remain.
            var unlockCoinIndices = new List<int> {0,1,2,3,4,5,6,7,8,9,10,11,12,13,14};

            if (instantGrand)
            { 
                //can we force grand?? sure!
                for (int i = 0; i < freeplaysData.PlaysCount; i++)
                {
                    var play = freeplaysData.plays[i];
                    for (int j = 0; j < play.symbols.Length; j++)
                    {
                        if (j.In(unlockCoinIndices) && play.symbols[j].In(gameController.LockedCoinSymbols)) 
                            unlockCoinIndices.Remove(j);
                    }
                }
            }

            // skippedPlay starts from copies of the last play's symbols and values, and the merge
            // below adds every moved later value on top, giving the board that Skip shows.
            skippedPlay = new AbstractGridData();
            int skippedPlayIdx = freeplaysData.plays.Length - 1;
            var symbols = freeplaysData.plays[skippedPlayIdx].symbols.ToList();
            var symbolValues = freeplaysData.plays[skippedPlayIdx].symbolValues.ToList();

            var emptyPlayIndices = new List<int>();
            // For every locked coin, each later play with a positive value in the same slot is
            // folded into the play where that coin sits. The later slot is blanked, and its value
            // moves either onto the coin's slot as a running total or, for an instant grand, into
            // a free slot of the earlier play as LockedWildNineHots. Blanking keeps the outer loop
            // from treating the later slot as a coin again.
            for (int playIndex = 0; playIndex < freeplaysData.PlaysCount; playIndex++)
            {
                for (int symbolIndex = 0; symbolIndex < freeplaysData.plays[playIndex].symbols.Length; symbolIndex++)
                {
                    int symbolValue = freeplaysData.plays[playIndex].symbolValues[symbolIndex];
                    if (freeplaysData.plays[playIndex].symbols[symbolIndex].In(gameController.LockedCoinSymbols))
                    {
                        for (int j = playIndex + 1; j < freeplaysData.PlaysCount; j++)
                        {
                            if (freeplaysData.plays[j].symbolValues[symbolIndex] > 0)
                            {
                                symbols[symbolIndex] = freeplaysData.plays[j].symbols[symbolIndex];
                                symbolValues[symbolIndex] += freeplaysData.plays[j].symbolValues[symbolIndex];
                                // Each relocation consumes the first free index, so no more coins
                                // move than there are free slots; once the list is empty,
                                // remaining values merge in place through the else branch.
                                if(instantGrand && unlockCoinIndices.Count > 0)
                                {
                                    freeplaysData.plays[playIndex].symbols[unlockCoinIndices[0]] = SymbolType.LockedWildNineHots;
                                    freeplaysData.plays[playIndex].symbolValues[unlockCoinIndices[0]] = freeplaysData.plays[j].symbolValues[symbolIndex];

                                    freeplaysData.plays[j].symbolValues[symbolIndex] = 0;
                                    freeplaysData.plays[j].symbols[symbolIndex] = SymbolType.BLANK;
                                    unlockCoinIndices.RemoveAt(0);
                                }
                                else
                                {
                                    // symbolValue carries the running total for this slot. For example, with
                                    // values 50 and 20 in two later plays, the earlier play ends
                                    // with its own value plus 70.
                                    symbolValue += freeplaysData.plays[j].symbolValues[symbolIndex];
                                    freeplaysData.plays[j].symbolValues[symbolIndex] = 0;
                                    freeplaysData.plays[j].symbols[symbolIndex] = SymbolType.BLANK;
                                    freeplaysData.plays[playIndex].symbolValues[symbolIndex] = symbolValue;
                                }
                            }
                        }
                    }
                }
            }
            

            // Marks plays for removal from play 1 up to, but not including, the last three plays,
            // so play 0 and the final three plays are always kept. For example, with 10 plays,
            // indices 1 to 6 are checked.
            for (int playIndex = 1; playIndex < freeplaysData.PlaysCount - 3; playIndex++)
            {
                bool alreadyContainedCoins = false;
                for (int i = 0; i < freeplaysData.plays[playIndex].symbols.Length; i++)
                {
                    if (freeplaysData.plays[playIndex].symbols[i].In(gameController.LockedCoinSymbols))
                    {
                        alreadyContainedCoins = true;
                        break;
                    }
                }

                // A play that holds any locked coin is kept.
                if (alreadyContainedCoins) continue;

                int prevPlayIndex = playIndex - 1;
                if (prevPlayIndex > 0) //if i place it in the very first play, it will be revealed down below outside loop. hence no check.
                {
                    bool nextSunAdded = false;
                    for (int i = 0; i < m_Grid.Bounds.x; i++)
                    {
                        // Index of column i in the bottom row; for example, with Bounds of 5 by 4
                        // the bottom row spans indices 15 to 19.
                        int bottomRowIndex = i + m_Grid.Bounds.x * (m_Grid.Bounds.y - 1);
                        bool hadSun = freeplaysData.plays[prevPlayIndex].symbols[bottomRowIndex] == gameController.BuffaloUnlockColumnSymbol;
                        bool hasSun = freeplaysData.plays[playIndex].symbols[bottomRowIndex] == gameController.BuffaloUnlockColumnSymbol;
                        // A play is kept when a bottom-row column newly shows the unlock symbol
                        // compared with the previous play, since that brings a new column unlock.
                        if (!hadSun && hasSun)
                        {
                            nextSunAdded = true;
                            break;
                        }
                    }
                    if(nextSunAdded) continue;
                }

                // Reached only by plays without coins that are either play 1 or bring no new
                // unlock symbol.
                emptyPlayIndices.Add(playIndex);
            }
            
            
            // Filtering by original index keeps the remaining plays in order, and MainRoutine
            // walks this shortened array.
            gridData.freeplaysData.plays = freeplaysData.plays.Where((value, index) => !emptyPlayIndices.Contains(index)).ToArray();
            skippedPlay.symbolValues = symbolValues.ToArray();
            skippedPlay.symbols = symbols.ToArray();
        }

        /// <summary>
        /// Resets all per-bonus state before the transition in. ManipulateFreeplays runs here, so
        /// the plays are rewritten once per Setup call.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            m_BangUpText.gameObject.SetActive(false);
            m_UnlockedCols.Clear();
            StickiedSymbols.Clear();
            playIdx = 0;
            // Per-column collected prizes, fixed at five columns here and in GetFinalValues.
            collectionTillNow = new int[5];
            foreach (var animator in m_ColumnCollectorAnimators)
            {
                m_CollectorIdleSfx.Play();
                animator.SetTrigger(m_CollectorIdleAnimHash);
            }


            // UnlockedColumns gets one false entry per collector text, which bounds the indices
            // IsColumnUnlocked accepts.
            UnlockedColumns.Clear();
            foreach (var item in m_ColumnCollectorTexts)
            {
                UnlockedColumns.Add(false);
                item.text = PulltabsUtility.FormatCash(0);
                item.transform.localScale = Vector3.one;
            }

            // Wild symbols in every play are replaced with the zero value of SymbolType before
            // ManipulateFreeplays reads the plays.
            for (int index = 0; index < gridData.freeplaysData.PlaysCount; index++)
            {
                for (int i = 0; i < gridData.freeplaysData.plays[index].symbols.Length; i++)
                {
                    if (gridData.freeplaysData.plays[index].symbols[i] == SymbolType.wild)
                        gridData.freeplaysData.plays[index].symbols[i] = 0;
                }
            }

            SkipButton.Disabled = true;

            m_CurrentWinCash = 0;
            m_CurrentPlayCount = 0;

            infoPanel.SkipButton.Disabled = true;
            
            infoPanel.SetTotalPlays(c_TOTALPLAYSCOUNT);
            SetPlays(m_CurrentPlayCount);
            infoPanel.SetTotalWin(0);


            ManipulateFreeplays();
            (welcomePopup as BFPopupIntroStandard).SetWelcomeText(0);
            
            // Starting symbols for the horizontal spinner come from gridData.symbols at i *
            // Bounds.x + Bounds.x - 1 for each column i; with Bounds.x of 5 the first two are
            // indices 4 and 9.
            var slotsFromServers = new SymbolType[m_Grid.Bounds.x];

            for (int i = 0; i < m_Grid.Bounds.x; i++)
            {
                slotsFromServers[i] = gridData.symbols[i * m_Grid.Bounds.x + m_Grid.Bounds.x - 1];
            }

            m_BFSlotsHorizontalSpin.Setup(slotsFromServers);
            m_Grid.Setup(m_Grid.startingSymbols);

            // Jackpot labels show each jackpot symbol's paytable prize at c_TOTALPLAYSCOUNT; a
            // missing entry leaves that label unchanged.
            for (int i = 0; i < jackpotTexts.Count; i++)
            {
                var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(jackpotSymbols[i], true, c_TOTALPLAYSCOUNT);

                if (paytableElement != null)
                {
                    jackpotTexts[i].text = PulltabsUtility.FormatCash(paytableElement.prize);
                }
            }
        }

        protected override IEnumerator TransitionInRoutineInternal()
        {
            foreach (var deckObject in m_VideoDeckObjectsToDisable)
            {
                deckObject.SetActive(true);
            }
            welcomePopup.Show();
            m_TransitionInSfx.Play();
            transitionVideoPlayer.Play(transtionInClip);

            // Waits one frame at a time until the transition video passes the feature-screen
            // frame, then raises the in point so rendering switches while the video covers the
            // screen.
            while (transitionVideoPlayer.VideoPlayer.frame <= TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER)
            {
                yield return null;
            }

            InvokeOnBonusTransitionInPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;

            // The bonus play button context is entered only after the video ends, so presses
            // before then don't reach OnHardwareControlEvent; MainRoutine exits the context again.
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_PLAY_BUTTON,
                                                               OnHardwareControlEvent);
            yield return welcomePopup.WaitWhileOpen;
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            m_TransitionOutSfx.Play();
            transitionVideoPlayer.Play(transtionOutClip);

            // Same frame wait as the transition in, ending in the out point that turns bonus
            // rendering off.
            while (transitionVideoPlayer.VideoPlayer.frame <= TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER)
            {
                yield return null;
            }

            InvokeOnBonusTransitionOutPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;
        }

        private void OnBonusTransitionInPointReach(BFBonusBase bonus)
        {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(BFBonusBase bonus)
        {
            SetBonusRendering(false);
        }

        /// <summary>
        /// Mirrors the play counter to both the info panel and the video deck, always against
        /// c_TOTALPLAYSCOUNT.
        /// </summary>
        private void SetPlays(int currentPlays)
        {
            infoPanel.SetPlay(currentPlays);
            videoDeckController.SetFreePlays(currentPlays, c_TOTALPLAYSCOUNT);
        }

        protected override IEnumerator MainRoutine()
        {
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_PLAY_BUTTON);
            
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f);
            welcomePopup.CloseImmediate();
            welcomePopupRoot.SetActive(false);
            m_ZapSkeletonAnimation.ClearState();
            BFFeederCollector.ResetSunBGVideoLevel();
            // A skip during the short delay ends the routine here and leaves Skip to produce the
            // end state.
            if (isSkipped) yield break;

            SkipButton.Disabled = false;
            
            var freeplaysData = gridData.freeplaysData as BFFreeplaysData;
            var plays = freeplaysData.plays;
            var currentPlayCount = 0;
            SetPlays(0);

            int len = m_Grid.Bounds.x * m_Grid.Bounds.y;
            playIdx = 1; //skipping the first play. first play is always fake!
            while (playIdx < freeplaysData.PlaysCount)
            {
                var currentPlay = plays[playIdx];
                var prevPlay = plays[playIdx - 1];

                SetPlays(++currentPlayCount);

                var symbols = currentPlay.symbols;
                // Snapshot of unlocks before this play. The grid is given this earlier set, and
                // the difference after scanning the bottom row gives the columns this play newly
                // unlocks. For example, with columns 1 and 3 unlocked before and unlock symbols in
                // 1, 3 and 4 now, newUnlocks holds only 4.
                var previousUnlocks = m_UnlockedCols.ToList();
                m_Grid.SetUnlockedRows(m_UnlockedCols);
                var lastRow = new SymbolType[m_Grid.Bounds.x];
                int lastRowIndex = 0;

                // Scans the last Bounds.x symbols of the play, the bottom row, which feeds both
                // the horizontal spinner and the unlock check.
                for (int i = len - m_Grid.Bounds.x; i < len; i++)
                {
                    lastRow[lastRowIndex] = currentPlay.symbols[i];
                    if (lastRow[lastRowIndex] == gameController.BuffaloUnlockColumnSymbol)
                        m_UnlockedCols.AddOrUpdate(lastRowIndex);
                    lastRowIndex++;
                }

                var newUnlocks = m_UnlockedCols.ToList();
                newUnlocks.RemoveAll(x => previousUnlocks.Contains(x));

                m_Grid.PlayWithData(currentPlay);
                yield return StartCoroutine(m_BFSlotsHorizontalSpin.StartSpin(lastRow));

                m_CurrentPlayCount++;
                yield return m_WaitLongEnoughToRegisterCoinLand;

                // CheckGrand reads StickiedSymbols as of earlier iterations, because this play's
                // coins are added further down. On a full board every slot unlocks, the
                // collections bang up, and the bonus ends without playing the remaining plays.
                if (CheckGrand())
                {
                    foreach (var spriteRenderer in m_StreakSpriteRenderers)
                    {
                        spriteRenderer.enabled = true;
                    }

                    foreach (var item in m_Grid.slotsList)
                    {
                        item.GetSlotSymbol<BFLockedHnRGridSlotSymbol>().TriggerUnlock();
                    }

                    yield return BangUpRoutine();
                    yield return m_WatiForEnoughTimeAfterBangup;
                    if (endRoutine != null) StopCoroutine(endRoutine);
                    endRoutine = StartCoroutine(EndRoutine());
                    yield break;
                }

                if (newUnlocks.Count > 0) //if there is a new unlock taking place next, reset count to 0
                {
                    currentPlayCount = 0;
                    SetPlays(currentPlayCount);
                }

                //When coin lands on a gridslot
                for (int i = 0; i < symbols.Length; i++)
                {
                    if (symbols[i].In(gameController.LockedCoinSymbols))
                    {
                        m_LockedCoinLandSfx.Play();
                        StickiedSymbols.AddOrUpdate(m_Grid.slotsList[i] as BFGridSlot);
                    }
                }

                // A coin is new when its slot held no locked coin in the previous play. Each new
                // coin resets the counter, plays the zap for its column and row, and adds the
                // slot's prize to that column's collector, so coins that stay in place are not
                // counted again.
                for (int i = 0; i < prevPlay.symbols.Length; i++)
                {
                    if (!prevPlay.symbols[i].In(gameController.LockedCoinSymbols) &&
                        symbols[i].In(gameController.LockedCoinSymbols))
                    {
                        currentPlayCount = 0;
                        SetPlays(currentPlayCount);
                        var gridSlot = m_Grid.slotsList[i] as BFGridSlot;
                        var coords = gridSlot.GetCoords();
                        var prize = gridSlot.SlotPrize;
                        m_CoinToCollectorZapSfx.Play();                        
                        m_ZapSkeletonAnimation.state.SetAnimation(0, m_GridSlotsByCols[coords.x].Items[coords.y].ZapAnimation, false);
                        m_ZapSkeletonAnimation.state.AddEmptyAnimation(0, 0f, 0f);
                        yield return m_WaitForOneCoinUnlock;

                        // collectionTillNow is indexed by column, so every coin in a column adds
                        // to the same collector regardless of row or unlock state.
                        collectionTillNow[coords.x] += prize;
                        m_ColumnCollectorTexts[coords.x].text = PulltabsUtility.FormatCash(collectionTillNow[coords.x]);
                        m_ColumnCollectorTexts[coords.x].transform.DOPunchScale(m_PunchScaleForCollectorTexts, 0.3f);
                        m_ZapSkeletonAnimation.ClearState();
                    }
                }


                // Each newly unlocked column lights its streak, is marked in UnlockedColumns, and
                // unlocks every slot listed for it; a skip stops the routine here.
                foreach (int col in newUnlocks)
                {
                    if (isSkipped) yield break;

                    m_BuffaloSymbolWinSfx.Play();
                    m_BFSlotsHorizontalSpin.HorizontalGridSlots[col].TriggerAnimation();
                    m_StreakSpriteRenderers[col].enabled = true;
                    UnlockedColumns[col] = true;
                    m_ReelUnlockSfx.Play();
                    foreach (var item in m_GridSlotsByCols[col].Items.Select(x => x.Slot))
                    {
                        item.GetSlotSymbol<BFLockedHnRGridSlotSymbol>().TriggerUnlock();
                    }
                    
                }


                if (newUnlocks.Count > 0)
                {
                    yield return m_WaitLongEnoughToPlayStreak;
                }

                
                
                newUnlocks.ForEach(x =>
                {
                    m_ColumnCollectorAnimators[x].SetTrigger(m_CollectorUnlockAnimHash);

                });

                if (newUnlocks.Count > 0)
                {
                    m_CollectorUnlockSfx.Play();
                    yield return m_WaitLongEnoughToPlayUnlockCollector;
                    m_CurrentPlayCount = 0;
                }

                foreach (var spriteRenderer in m_StreakSpriteRenderers)
                {
                    spriteRenderer.enabled = false;
                }

                yield return m_WaitLongEnoughToRespin;
                yield return YieldInstructionUtility.RequestWaitForSeconds(0.15f);


                // m_CurrentWinCash only adds positive play prizes for inspection; EndRoutine shows
                // gridData.totalPrize instead.
                if (currentPlay.totalPrize > 0)
                {
                    m_CurrentWinCash += currentPlay.totalPrize;
                }

                playIdx++;
            }

            // Reached after the last play; the skip button is disabled before the bang-up and end
            // sequence start.
            SkipButton.Disabled = true;
            yield return BangUpRoutine();
            // Any earlier EndRoutine is stopped first so only one end sequence runs.
            if (endRoutine != null) StopCoroutine(endRoutine);
            endRoutine = StartCoroutine(EndRoutine());
        }


        /// <summary>
        /// Routine to play the bangup animations.
        /// </summary>
        protected IEnumerator BangUpRoutine()
        {

            // Walks columns in the order they were unlocked. It moves each column's collection
            // from its collector to the win anchor and shows a running total on the info panel;
            // for example, collections of 100 and 250 show 100 and then 350. Columns that never
            // unlocked are not banked here.
            m_BangUpText.gameObject.SetActive(true);
            int collection = 0;
            foreach (var index in m_UnlockedCols)
            {
                if (isSkipped) yield break;

                m_BangUpText.text = PulltabsUtility.FormatCash(collectionTillNow[index]);
                collection += collectionTillNow[index];
                m_BangUpText.transform.position = m_ColumnCollectorBangupStartPos[index].transform.position;
                // The collector label is cleared as its amount flies off.
                m_ColumnCollectorTexts[index].text = string.Empty;
                yield return m_BangUpText.transform.DOMove(m_WinTextAnchor.position, m_MoveTextDuration)
                                         .WaitForCompletion();
                m_WinCollection.Play();

                infoPanel.SetTotalWin(collection);
            }

            m_BangUpText.gameObject.SetActive(false);
            yield return m_WatiForEnoughTimeAfterBangup;
        }

        #endregion

        /// <summary>
        /// Returns true only when every slot in the grid's slot list is in StickiedSymbols; an
        /// empty slot list also returns true.
        /// </summary>
        bool CheckGrand()
        {
            foreach (var item in m_Grid.slotsList)
            {
                if (!(item as BFGridSlot).In(StickiedSymbols)) return false;
            }

            return true;
        }

        public bool IsColumnUnlocked(int columnIdx)
        {
            // Before any bonus data exists, every column reads as locked; otherwise the index must
            // be within the entries Setup added.
            if (gridData == null) return false;
            return UnlockedColumns[columnIdx];
        }

        /// <summary>
        /// Totals symbol values per column across all plays that carry values, assigning slot i to
        /// column i % 5; for example, slots 2, 7 and 12 all add to column 2. Since
        /// ManipulateFreeplays zeroed the later slots it moved, each moved value is counted once.
        /// </summary>
        int[] GetFinalValues()
        {
            int[] result = new int[5];
            for (int index = 0; index < gridData.freeplaysData.plays.Length; index++)
            {
                if (gridData.freeplaysData.plays[index].hasSymbolValues)
                {
                    var data = gridData.freeplaysData.plays[index];
                    for (int i = 0; i < data.symbolValues.Length; i++)
                    {
                        result[i % 5] += data.symbolValues[i];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shows the server's total prize rather than the amounts banked in BangUpRoutine. It
        /// raises the transition-out events around the out transition, clears grid prizes only
        /// after that transition, and deactivates the bonus scene last.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            SkipButton.Disabled = true;
            infoPanel.SetTotalWin(gridData.totalPrize);
            foreach (var item in m_StreakSpriteRenderers)
            {
                item.enabled = false;
            }
            
            yield return WaitForSecondsCustom.Get(0.5f);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();

            //transition out 
            yield return TransitionOutRoutineInternal();
            for (int i = 0; i < m_Grid.slotsList.Count; i++)
            {
                (m_Grid.slotsList[i] as BFGridSlot).ShowPrize(0);
            }
          
            InvokeOnTransitionOutEndEvent();

            InvokeOnBonusEndedEvent(true);

            bonusParentScene.SetActive(false);
        }

        /// <summary>
        /// Stops the main coroutine before base.Skip and then paints the skippedPlay board
        /// directly. The bottom row goes to the spinner, every slot above it gets its merged value,
        /// and each collector shows as unlocked when its bottom-row symbol is the unlock symbol.
        /// </summary>
        protected override void Skip()
        {
            m_ZapSkeletonAnimation.ClearState();

            SkipButton.Disabled = true;
            if (bonusMainCoroutine != null) StopCoroutine(bonusMainCoroutine);
            base.Skip();
            OnSkipEvent?.Invoke();
            valuePopupDisplayRoutine?.Stop();
            valuePopupDisplayRoutine = null;
            welcomePopup.CloseImmediate();
            valuePopup.CloseImmediate();
            SetPlays(c_TOTALPLAYSCOUNT);

            var data = skippedPlay;
            var lastRow = new SymbolType[m_Grid.Bounds.x];
            var lastRowIndex = 0;
            // The last Bounds.x entries of skippedPlay form its bottom row.
            for (int i = data.symbols.Length - m_Grid.Bounds.x; i < data.symbols.Length; i++)
            {
                lastRow[lastRowIndex] = data.symbols[i];
                lastRowIndex++;
            }

            m_BFSlotsHorizontalSpin.SkipSpin(lastRow);

            // lastRow is reused to hold every slot above the bottom row, Bounds.x * (Bounds.y - 1)
            // entries; with Bounds of 5 by 4 that is 15.
            lastRow = new SymbolType[m_Grid.Bounds.x * (m_Grid.Bounds.y - 1)];
            for (int index = 0; index < lastRow.Length; index++)
            {
                (m_Grid.slotsList[index] as BFGridSlot).ShowPrize(data.symbolValues[index]);
                lastRow[index] = data.symbols[index];
            }
            
            
            
            var finalValues = GetFinalValues();
            int rowSum = 0;
            // An unlocked collector shows an empty label as if already banked; a locked one shows
            // its column total from GetFinalValues.
            for (int index = 0; index < m_ColumnCollectorAnimators.Length; index++)
            {
                bool isUnlocked = data.symbols[index + m_Grid.Bounds.x * (m_Grid.Bounds.y - 1)] == gameController.BuffaloUnlockColumnSymbol;
                m_ColumnCollectorAnimators[index].SetTrigger(isUnlocked
                                                                 ? m_CollectorUnlockedAnimHash
                                                                 : m_CollectorIdleAnimHash);
                rowSum += (isUnlocked ? finalValues[index] : 0);
                m_ColumnCollectorTexts[index].text = isUnlocked ? string.Empty : PulltabsUtility.FormatCash(finalValues[index]);
            }

            m_Grid.SetRevealToEndState(lastRow, null);

            if (endRoutine != null) StopCoroutine(endRoutine);
            endRoutine = StartCoroutine(EndRoutine());
        }


        /// <summary>
        /// Animator trigger hashes are computed once. Unlock plays during MainRoutine, Unlocked
        /// sets the end state in Skip, and Idle is set in Setup and for locked columns in Skip.
        /// </summary>
        private readonly int m_CollectorUnlockAnimHash = Animator.StringToHash("Unlock");
        private readonly int m_CollectorUnlockedAnimHash = Animator.StringToHash("Unlocked");
        private readonly int m_CollectorIdleAnimHash = Animator.StringToHash("Idle");

        /// <summary>
        /// Collected prize per column; Setup replaces it with a fresh array, and MainRoutine and
        /// BangUpRoutine index it by column.
        /// </summary>
        int[] collectionTillNow = new int[5];

        /// <summary>
        /// Cached waits reused by the coroutines, so no new wait object is allocated per yield.
        /// </summary>
        private readonly WaitForSeconds m_WatiForEnoughTimeAfterBangup = new WaitForSeconds(1f);
        private readonly WaitForSeconds m_WaitLongEnoughToRespin = new WaitForSeconds(0.25f);
        private readonly WaitForSeconds m_WaitLongEnoughToRegisterCoinLand = new WaitForSeconds(0.25f);
        private readonly WaitForSeconds m_WaitLongEnoughToPlayStreak = new WaitForSeconds(0.25f);
        private readonly WaitForSeconds m_WaitLongEnoughToPlayUnlockCollector = new WaitForSeconds(0.5f);
        private readonly WaitForSeconds m_WaitForOneCoinUnlock = new WaitForSeconds(0.25f);


        /// <summary>
        /// Columns unlocked so far, in the order they were first seen; BangUpRoutine banks them in
        /// this order.
        /// </summary>
        private readonly List<int> m_UnlockedCols = new List<int>(5);
        Vector3 m_PunchScaleForCollectorTexts = new Vector3(1.1f, 1.1f, 1f);

        /// <summary>
        /// Grid slots that have held a locked coin; CheckGrand compares this list with the grid's
        /// slot list.
        /// </summary>
        readonly List<BFGridSlot> m_StickiedSymbols = new List<BFGridSlot>(15);
        List<bool> UnlockedColumns = new List<bool>();
        /// <summary>
        /// Handles events only while the bonus play button context is active, from the end of the
        /// transition-in video until MainRoutine exits it. A PLAY button release closes the welcome
        /// popup, and a state update while autoplay is active also starts the main routine
        /// directly.
        /// </summary>
        protected override void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            base.OnHardwareControlEvent(controlEvent);

            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    if (controlEvent.action == ButtonAction.PLAY && !welcomePopup.isClosing)
                    {
                        welcomePopup.CloseImmediate();
                    }

                    break;
                case ControlEventType.STATE_UPDATE:
                    if (Singleton<AutoplayTerminal>.Instance != null &&
                        Singleton<AutoplayTerminal>.Instance.Active &&
                        !welcomePopup.isClosing)
                    {
                        welcomePopup.CloseImmediate();
                        StartMainRoutine();
                    }

                    break;
            }
        }

        #region Serialized Fields

        [HeaderAttribute("Others")]
        [SerializeField] BFSlotsHorizontalSpin m_BFSlotsHorizontalSpin;
        [SerializeField] SpriteRenderer[] m_StreakSpriteRenderers;
        [SerializeField] Animator[] m_ColumnCollectorAnimators;
        [SerializeField] Transform[] m_ColumnCollectorBangupStartPos;
        [SerializeField] TextMeshPro[] m_ColumnCollectorTexts;
        [SerializeField] CustomAudioClip m_BuffaloSymbolWinSfx;
        [SerializeField] CustomAudioClip m_CollectorIdleSfx;
        [SerializeField] CustomAudioClip m_CollectorUnlockSfx;
        [SerializeField] CustomAudioClip m_ReelUnlockSfx;
        [SerializeField] CustomAudioClip m_CoinToCollectorZapSfx;
        [SerializeField] CustomAudioClip m_WinCollection;
        [SerializeField] CustomAudioClip m_LockedCoinLandSfx;
        [SerializeField] TextMeshProUGUI m_BangUpText;
        [SerializeField] Transform m_WinTextAnchor;

        [SerializeField] float m_MoveTextDuration;

        [ShowInInspector] int m_CurrentWinCash;


        private RoutineCancelToken valuePopupDisplayRoutine;

        #endregion

        #region VCR Screen

        /// <summary>
        /// Number of plays allowed without a new coin or unlock, and also the play count used to
        /// look up jackpot and grand prizes.
        /// </summary>
        private const int c_TOTALPLAYSCOUNT = 3;

        [SerializeField] ImageButton m_VideoDeckSkipButton;
        [SerializeField] List<GameObject> m_VideoDeckObjectsToDisable;
        int m_CurrentPlayCount;
        /// <summary>
        /// Final board built by ManipulateFreeplays and read only by Skip.
        /// </summary>
        AbstractGridData skippedPlay;

        #endregion
        
        /// <summary>
        /// Video frame numbers after which the in and out transitions raise their point events.
        /// </summary>
        private const int TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER = 46;
        private const int TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER = 66;


        /// <summary>
        /// Index into the rewritten plays, set to 0 in Setup and to 1 when MainRoutine starts.
        /// </summary>
        int playIdx;

        /// <summary>
        /// Starts the main routine and ends at once.
        /// </summary>
        protected IEnumerator AutoplayCoroutine()
        {
            StartMainRoutine();
            yield break;
        }

        [Serializable]
        protected internal struct GridSlotWithZap
        {
            public BFGridSlot Slot;
            public AnimationReferenceAsset ZapAnimation;
        }

        [Serializable]
        protected internal struct GridSlotWithZapCol
        {
            public GridSlotWithZap[] Items;
        }
    }
}
