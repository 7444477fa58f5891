/*
 * Runs an extended-plays bonus round: a video transition swaps the main grid for a bonus grid, a
 * sequence of server-supplied plays is revealed in turn, and the collected coin prizes are counted
 * into a total win before transitioning back. Setup resets counters and the info panel and edits
 * the freeplays data in place, and MainRoutine then drives StartSpins and the prize count-up
 * before handing over to EndRoutine. Skip is the other path: it stops the running coroutines,
 * jumps the grid and counters straight to the final play and also ends in EndRoutine. The
 * sticky-coin list and the play counter are shared by the spin loop, the grid-full check and the
 * on-screen play counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Games.BF._Scripts
{
    public class BFExtendedPlaysBonus : BFBonusBase
    {
        /// <summary>
        /// Slots scanned after every reveal and again during the prize count-up; the count-up uses
        /// each slot's position in this list as the index into the last play's symbolValues.
        /// </summary>
        [SerializeField] private List<BFGridSlot> allHnRSlots;
        [SerializeField] private BFInfoPanel infoPanel;
        [SerializeField] private TextMeshProUGUI bangUpText;
        [SerializeField] private List<BFExtendingColumn> extendingColumns;
        [SerializeField] private GameObject[] baseGameObjs;
        [SerializeField] private List<SpriteRenderer> slotsToEnable;
        /// <summary>
        /// Symbols that stay on the grid once landed; a slot showing one of these joins the
        /// sticky-coin list and its prize is counted at the end.
        /// </summary>
        [SerializeField] private SymbolType[] symbolsToStick;
        [SerializeField] public SymbolType wildSymbol;
        [SerializeField] private SymbolType unrevealedSlot;
        /// <summary>
        /// Paired by index with jackpotTexts in Setup, so it needs at least as many entries as
        /// jackpotTexts.
        /// </summary>
        [SerializeField] private List<SymbolType> jackpotSymbols;
        [SerializeField] private List<TextMeshPro> jackpotTexts;
        [SerializeField] private Transform WinTextAnchor;
        [SerializeField] private float moveTextDuration;
        [SerializeField] private Vector3 bangUpTextOffset;


        [Header("SFX")]
        [SerializeField] private CustomAudioClip coinToReelSfx;
        [SerializeField] private CustomAudioClip coinLandSfx;
        [SerializeField] private CustomAudioClip winCollectionSfx;
        [SerializeField] private CustomAudioClip wildWinSfx;
        [SerializeField] private SpriteMask baseGridMask;

        const string DEFAULT_LAYER_NAME = "Default";
        private const string GRAND = "Grand";
        const int FRONT_LAYER_ORDER = 50;
        const int DEFAULT_LAYER_ORDER = 5;
        const int BACK_LAYER_ORDER = -100;
        const int SLOTS_IN_ROW = 5;
        private const int TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER = 46;
        private const int TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER = 66;

        [SerializeField] private BFExtendingHnRGrid grid;
        
        [Header("Timing configuration")]
        [SerializeField] private float shrinkSpeed = 0.5f;
        [SerializeField] private float startPrizeStageInterval = 1f;
        [SerializeField] private float levelUpApplyEffectInterval = 1.5f;
        [SerializeField] private float TriggerAnimationWait = 1.25f;
        
        private static readonly WaitForSeconds m_WaitForUserRegisterSkip = new WaitForSeconds(2.0f);
        private static readonly WaitForSeconds m_WaitForShrinkReels = new WaitForSeconds(0.5f);

        BFFreeplaysData m_FreeplaysData;
        /// <summary>
        /// Slots collected as sticky coins across all plays of one bonus; cleared in Setup, added
        /// to at most once per slot, and read by the grid-full check.
        /// </summary>
        private readonly List<BFGridSlotBase> m_StickyCoins = new List<BFGridSlotBase>();

        public System.Collections.ObjectModel.ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();

        public SymbolType[] SymbolsToStick => symbolsToStick;

        public List<BFGridSlotBase> StickyCoins => m_StickyCoins;

        /// <summary>
        /// Plays since the last new coin landed: the first play doesn't advance it, each later play
        /// adds one, and any newly stuck coin resets it to 0.
        /// </summary>
        private int currentPlayCount;
        /// <summary>
        /// Shown as the denominator of the play counter text; reset to c_TOTALPLAYSCOUNT in Setup.
        /// </summary>
        private int CurrentTotalPlays = 3;
        private const int c_TOTALPLAYSCOUNT = 3;
        
        [Header("Transition")]
        [SerializeField] private UIRawImageVideoPlayer m_TransitionVideoPlayer;
        [SerializeField] private UnityEngine.Video.VideoClip m_TranstionInClip;
        [SerializeField] private UnityEngine.Video.VideoClip m_TranstionOutClip;

        [SerializeField] private BFExtendedPlaysVideoDeckWindow videoDeckController;
        [SerializeField] private List<GameObject> m_VideoDeckObjectsToDisable;
        [SerializeField] private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
        
        [SerializeField] private ImageButton m_VideoDeckSkipButton;

        [SerializeField] private SymbolType grandSymbol;

        /// <summary>
        /// Indexes into grid.slotsList that CheckIfGridIsFull requires to all be sticky coins.
        /// </summary>
        private int[] visibleSlotIndex = new int[]
        {
            26, 32, 34, 37, 29, 27, 21, 25, 36, 20,
            28, 30, 38, 22, 11, 24, 31, 1, 23, 6,
            16, 17, 7, 33, 3, 13, 18, 8, 12
        };
        [SerializeField] private GameObject fadeObject;
        [SerializeField] private GameObject welcomePopupRoot;

        /// <summary>
        /// Records each win meter's local position as its on-screen position, makes the reveal
        /// button reset the feeder's background video level, and makes every bonus-grid slot symbol
        /// play its idle breaker whenever its trigger animation ends.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            bangUpText.gameObject.SetActive(false);
            m_WinMeters.ForEach(x => x.OnScreenPos = x.Obj.localPosition);   
            if (m_RevealBtn != null)
            {
                m_RevealBtn.onClick.AddListener(() => BFFeederCollector.ResetSnowBGVideoLevel());
            }
            
            for (int i = 0; i < grid.slotsList.Count; i++)
            {
                var slotSymbol = (grid.slotsList[i] as BFGridSlot).GetSlotSymbol<BFGridSlotSymbol>();
                slotSymbol.OnTriggerEndEvent += () => slotSymbol.PlayIdleBreaker();
            }
        }
        
        /// <summary>
        /// Ties the video deck's skip button to the intro popup's tap-to-start button, and hides
        /// the video deck objects whenever that popup closes; the cast assumes the popup is a
        /// BFPopupIntroStandard.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            var popup = welcomePopup as BFPopupIntroStandard;
            m_VideoDeckSkipButton.SetSlaveMode(popup.TapToStartButton);

            popup.OnClose += () =>
            {
                m_VideoDeckObjectsToDisable.ForEach(x => x.SetActive(false));
            };
        }

        /// <summary>
        /// Resets the bonus to a clean start: the columns, the info panel at zero, a disabled skip
        /// button, a zero play count against three plays, and an empty sticky-coin list. It then
        /// edits the freeplays data and writes each jackpot prize from the current paytable into
        /// its text, leaving a text unchanged when the paytable has no element for that symbol.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            extendingColumns.ForEach((x) => x.Setup());
            bangUpText.gameObject.SetActive(false);
            infoPanel.gameObject.SetActive(true);
            infoPanel.SetTotalWin(0);
            infoPanel.SetCash(0);
            SkipButton.Disabled = true;

            m_FreeplaysData = gridData.freeplaysData as BFFreeplaysData;
            currentPlayCount = 0;
            SetPlayCount();
            CurrentTotalPlays = c_TOTALPLAYSCOUNT;
            infoPanel.SetTotalPlays(CurrentTotalPlays);
            videoDeckController.SetFreePlays(0, c_TOTALPLAYSCOUNT);
            m_StickyCoins.Clear();
            // Must run before any play is revealed, because it rewrites the shared freeplays data
            // that StartSpins and Skip read.
            ManipulateFreeplays();
            
            for (var i = 0; i < jackpotTexts.Count; i++)
            {
                var paytable = AbstractGameController.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(jackpotSymbols[i], true);
                
                if (paytable != null)
                {
                    jackpotTexts[i].text = PulltabsUtility.FormatCash(paytable.prize);
                }
            }
        }

        /// <summary>
        /// Changes the server's freeplays data in place. When the total prize equals the paytable's
        /// grand prize, three plays are dropped, and a symbol value is then rewritten in every
        /// play.
        /// </summary>
        private void ManipulateFreeplays()
        {
            var grandAmount = 0;

            var grandPaytable = AbstractGameController.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(grandSymbol, true);

            // Without a grand element grandAmount stays 0, so a total prize of 0 also counts as a
            // grand win.
            if (grandPaytable != null)
            {
                grandAmount = grandPaytable.prize;
            }
                
            var hasGrand = gridData.totalPrize == grandAmount;

            var freeplaysData = gridData.freeplaysData as BFFreeplaysData;
            if (hasGrand)
            {
                var tempPlays = freeplaysData.plays.ToList();
                // The range ends just before the last play, so the final play survives; for
                // example, 10 plays remove indices 6, 7 and 8 and keep index 9.
                tempPlays.RemoveRange(tempPlays.Count - c_TOTALPLAYSCOUNT - 1, c_TOTALPLAYSCOUNT);
                freeplaysData.plays = tempPlays.ToArray();
            }

            for (int i = 0; i < freeplaysData.PlaysCount; i++)
            {
                for (int symbolIndex = 0; symbolIndex < freeplaysData.plays[i].symbols.Length; symbolIndex++)
                {
                    if (freeplaysData.plays[i].symbols[symbolIndex] == (SymbolType)6)
                    {
                        freeplaysData.plays[i].symbols[symbolIndex] = 0;
                    }
                }
            }

            gridData.freeplaysData = freeplaysData;
        }
        
        /// <summary>
        /// Closes the intro, runs every play through StartSpins, then moves the bang-up text from
        /// each sticky slot to the win anchor and adds that slot's prize to the running total. When
        /// it finishes it clears bonusMainCoroutine and starts EndRoutine.
        /// </summary>
        protected override IEnumerator MainRoutine()
        {
            grid.gameObject.SetActive(true);
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_PLAY_BUTTON);

            yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true);

            BFFeederCollector.ResetSnowBGVideoLevel();
            welcomePopup.CloseImmediate();
            welcomePopupRoot.SetActive(false);
            fadeObject.SetActive(false);
            SkipButton.Disabled = false;

            // Stops any earlier spin coroutine so only one spin loop ever drives the grid.
            if (spinRoutine != null)
            {
                StopCoroutine(spinRoutine);
            }
            spinRoutine = StartCoroutine(StartSpins());
            yield return spinRoutine;

            var winPrize = 0;
            SkipButton.Disabled = true;
            
            bangUpText.gameObject.SetActive(true);
            for (int i = 0; i < allHnRSlots.Count; i++)
            {
                BFGridSlot bfGridSlot = allHnRSlots[i];
                int slotPrize = bfGridSlot.SlotPrize;
                // Only slots showing a sticky symbol add to the win, and they are added in
                // allHnRSlots order, one after another.
                if (SymbolsToStick.Contains(bfGridSlot.Symbol))
                {
                    if (!jackpotSymbols.Contains(bfGridSlot.Symbol))
                    {
                        bangUpText.text = PulltabsUtility.FormatCash(slotPrize);
                    }
                    else
                    {
                        bangUpText.text = PulltabsUtility.FormatCash(
                            gridData.freeplaysData.plays[gridData.freeplaysData.plays.Length - 1].symbolValues[i]);
                        slotPrize = gridData.freeplaysData.plays[gridData.freeplaysData.plays.Length - 1].symbolValues[i];
                        bfGridSlot.SetSymbol(gameController.BlankCoinSymbol);
                    }

                    bangUpText.transform.position = bfGridSlot.PrizeText.position + bangUpTextOffset;
                    // The slot's own prize display drops to 0 as its value flies to the total.
                    bfGridSlot.ShowPrize(0);
                    winCollectionSfx.Play();
                    
                    yield return bangUpText.transform.DOMove(WinTextAnchor.position, moveTextDuration).WaitForCompletion();
                    
                    bangUpText.text = string.Empty;
                    winPrize += slotPrize;
                    infoPanel.SetTotalWin(winPrize);
                    yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true);
                }
            }
            
            bangUpText.gameObject.SetActive(false);
            yield return WaitForSecondsCustom.Get(startPrizeStageInterval);

            // Sets the final total again after the wait, so the panel shows the full win even if
            // an update was missed.
            infoPanel.SetTotalWin(winPrize);
            bonusMainCoroutine = null;
            if (endRoutine != null)
            {
                StopCoroutine(endRoutine);
            }
            endRoutine = StartCoroutine(EndRoutine());
        }
        
        /// <summary>
        /// Reveals each play in order and waits for the grid's reveal-finished event before looking
        /// at the result. After each reveal it extends a column for each wild and collects each
        /// newly landed sticky symbol. It stops early once every slot listed in visibleSlotIndex
        /// holds a sticky coin.
        /// </summary>
        private IEnumerator StartSpins()
        {
            var spinning = true;
            grid.OnRevealFinishedEvent -= () => spinning = false;
            grid.OnRevealFinishedEvent += () => spinning = false;

            // The base grid mask stays off for the whole bonus; EndRoutine turns it back on.
            baseGridMask.gameObject.SetActive(false);

            for (int playIndex = 0; playIndex < gridData.freeplaysData.PlaysCount; playIndex++)
            {
                if (CheckIfGridIsFull()) yield break;
                grid.PlayWithData(gridData.freeplaysData.plays[playIndex]);
                spinning = true;

                // The first play doesn't advance the counter, so the count starts at 0 for the
                // opening reveal.
                if (playIndex != 0)
                {
                    currentPlayCount++;
                    SetPlayCount();
                }
                
                yield return new WaitUntil(() => !spinning);
                AbstractGameController.Instance.TakeGameRecall(string.Format("Reveal Ended{0}", currentPlayCount), 0f);

                var triggered = false;
                for (int i = 0; i < allHnRSlots.Count; i++)
                {
                    var slot = allHnRSlots[i];

                    if (slot.Symbol == wildSymbol)
                    {
                        wildWinSfx.Play();
                        slot.Trigger();
                        slot.SetSortingOrder(FRONT_LAYER_ORDER);
                        slot.SetSlotColor(Color.white);

                        // The column index comes from the slot's column in the grid, minus one;
                        // with Bounds.x of 5, slot 7 gives 7 % 5 = 2, then 1, so
                        // extendingColumns[1] is used.
                        var extendingColIndex = i % grid.Bounds.x - 1;
                        // Waits for the column's extend animation, so several wilds in one play
                        // extend one at a time.
                        yield return extendingColumns[extendingColIndex].Extend();
                        AbstractGameController.Instance.TakeGameRecall("Wild Landed", 0f);
                        triggered = true;
                    }
                    
                    // The Contains check on the list keeps a coin from being collected twice when
                    // it is still on the grid in later plays.
                    if (symbolsToStick.Contains(slot.Symbol) && !m_StickyCoins.Contains(slot))
                    {
                        coinLandSfx.Play();
                        m_StickyCoins.Add(slot);
                        slot.Trigger();
                        AbstractGameController.Instance.TakeGameRecall(string.Format("Coin Collected {0}", m_StickyCoins.Count), 0f);
                        slot.SetSortingOrder(FRONT_LAYER_ORDER);
                        slot.SetSlotColor(Color.white);
                        // A newly stuck coin resets the play counter to 0.
                        currentPlayCount = 0;
                        SetPlayCount();
                        triggered = true;
                    }
                }

                // Gives the trigger animations time to play before the next play is revealed, and
                // only when something triggered in this play.
                if (triggered)
                {
                    yield return YieldInstructionUtility.RequestWaitForSeconds(TriggerAnimationWait, true);
                }
            }
        }

        /// <summary>
        /// Pushes the current play count to the info panel and the video deck, and raises
        /// OnPlaysUpdated with text such as "1 OF 3" built from the counter and CurrentTotalPlays.
        /// </summary>
        private void SetPlayCount()
        {
            infoPanel.SetPlay(currentPlayCount);
            videoDeckController.SetFreePlays(currentPlayCount, c_TOTALPLAYSCOUNT);
            var playsText = currentPlayCount + " OF " + CurrentTotalPlays;
            OnPlaysUpdated?.Invoke(playsText);
        }

        /// <summary>
        /// Jumps straight to the end state: it stops the main and spin coroutines, closes the
        /// intro, and rebuilds the grid, columns, counter and total win from the freeplays data
        /// without any animation. It then starts EndRoutine in the same way MainRoutine does.
        /// </summary>
        protected override void Skip()
        {
            SkipButton.Disabled = true;
            isSkipped = true;
            baseGridMask.gameObject.SetActive(false);
            
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }

            if (spinRoutine != null)
            {
                StopCoroutine(spinRoutine);
            }
            
            fadeObject.SetActive(false);

            welcomePopup?.CloseImmediate();

            var lastPlaySymbols = gridData.freeplaysData.plays[gridData.freeplaysData.PlaysCount - 1].symbols;
            // Stays all zeros unless a play has symbol values; otherwise it holds the values of
            // the last play that has them.
            var lastPlaySymbolValues = new int[25];
            // Each wild found in any play adds one to its column's counter, which starts at -1;
            // for example, wilds in column 2 on two plays give extendSteps[2] = 1.
            var extendSteps = new int[5] { -1, -1, -1, -1, -1 };

            foreach (var play in gridData.freeplaysData.plays)
            {
                if(play.hasSymbolValues)
                    lastPlaySymbolValues = play.symbolValues;

                for (int i = 0; i < play.symbols.Length; i++)
                {
                    if (play.symbols[i] == wildSymbol)
                    {
                        extendSteps[i % SLOTS_IN_ROW]++;
                    }
                }
            }
            // Only grid columns 1 to 3 extend, mapped to extendingColumns 0 to 2.
            extendingColumns[0].ExtendStatic(extendSteps[1]);
            extendingColumns[1].ExtendStatic(extendSteps[2]);
            extendingColumns[2].ExtendStatic(extendSteps[3]);

            grid.SetHnRToLastPlay(lastPlaySymbols, lastPlaySymbolValues, null);
            // The counter shows the full count, such as "3 OF 3", after a skip.
            currentPlayCount = CurrentTotalPlays;
            SetPlayCount();
            
            infoPanel.SetTotalWin(gridData.totalPrize);

            AbstractGameController.Instance.TakeGameRecall("Skip", 0.5f);

            if (endRoutine != null)
            {
                StopCoroutine(endRoutine);
            }
            endRoutine = StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// After the wait it plays the out transition and restores the base grid mask. It then
        /// starts idle breakers on the main grid, raises the transition-out and bonus-ended events
        /// (passing true), and hides the bonus scene.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            SkipButton.Disabled = true;
            // On outro, we apply the stuff to main grid and transition out
            yield return m_WaitForUserRegisterSkip;
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            baseGridMask.gameObject.SetActive(true);
            bangUpText.gameObject.SetActive(false);
            (gameController.Grid as BFGrid)!.PlayIdleBreakerForAll();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            bonusParentScene.SetActive(false);
        }

        /// <summary>
        /// Rewrites every main-grid slot from the main grid's current data, with a white colour and
        /// a zero prize, and then resets its sorting order; it is called during the out transition
        /// while the video covers the screen.
        /// </summary>
        private void SetMainGrid()
        {
            var mainGridSlotList = (gameController.Grid as BFGrid)!.slotsList;
            for (int i = 0; i < gameController.Grid.currentData.symbols.Length; i++)
            {
                var slot = mainGridSlotList[i] as BFGridSlot;
                slot.SetSymbol(gameController.Grid.currentData.symbols[i]);
                slot.SetColor(Color.white);
                slot.ShowPrize(0);
            }
            (gameController.Grid as BFGrid)!.ResetSortingOrder();
        }
        
        /// <summary>
        /// Shows the intro popup and plays the in clip, then waits until the video passes its
        /// feature-screen frame before swapping the base view for the bonus grid. Every bonus slot
        /// is darkened and given its starting symbol with no prize. After the clip ends it enters
        /// the bonus play-button hardware context and waits until the popup is closed.
        /// </summary>
        protected override IEnumerator TransitionInRoutineInternal()
        {
            m_VideoDeckObjectsToDisable.ForEach(x => x.SetActive(true));
            welcomePopup.Show();
            m_TransitionInSfx.Play();
            m_TransitionVideoPlayer.Play(m_TranstionInClip, false);
            
            // Polls once per frame, so the swap happens on the first frame after the threshold,
            // hidden behind the video.
            while (m_TransitionVideoPlayer.VideoPlayer.frame <= TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER) 
            { 
                yield return null; 
            }

            slotsToEnable.ForEach(x => x.enabled = true);
            gameController.SetGridSlotBgEnabled(false);
            grid.gameObject.SetActive(true);
            extendingColumns.ForEach(x => x.SetStatic());
            foreach (var baseGameObj in baseGameObjs)
            {
                baseGameObj.SetActive(false);
            }

            for (int i = 0; i < grid.slotsList.Count; i++)
            {
                var slot = grid.slotsList[i] as BFGridSlot;
                slot.Darken(true);
                slot.SetSymbol(grid.startingSymbols[i]);
                slot.ShowPrize(0);
            }
            
            SetBonusRendering(true);
            InvokeOnBonusTransitionInPointReach();
            yield return m_TransitionVideoPlayer.waitWhilePlaying;
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_PLAY_BUTTON,
                OnHardwareControlEvent);
            
            yield return welcomePopup.WaitWhileOpen;
        }

        /// <summary>
        /// Plays the out clip and undoes the bonus view in two steps keyed to video frames: first
        /// the columns reset and the extra slot renderers are turned off, then the grid heights are
        /// reset, the bonus grid is hidden, the base objects come back and the main grid is
        /// rewritten.
        /// </summary>
        protected override IEnumerator TransitionOutRoutineInternal()
        {
            m_TransitionVideoPlayer.Play(m_TranstionOutClip, false);
            m_TransitionOutSfx.Play();
            gameController.SetGridSlotBgEnabled(true);
            while (m_TransitionVideoPlayer.VideoPlayer.frame <= TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER) 
            { 
                yield return null; 
            }
            // Each column reset runs as its own coroutine and isn't waited on, so the resets
            // overlap with the rest of the transition.
            extendingColumns.ForEach(x => StartCoroutine(x.ResetColumn()));
            slotsToEnable.ForEach(x => x.enabled = false);
            while (m_TransitionVideoPlayer.VideoPlayer.frame <= TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER) 
            { 
                yield return null; 
            }
            grid.ResetColumnHeights();
            grid.gameObject.SetActive(false);
            foreach (var baseGameObj in baseGameObjs)
            {
                baseGameObj.SetActive(true);
            }
            SetBonusRendering(false);
            SetMainGrid();

            InvokeOnBonusTransitionOutPointReach();
            yield return m_TransitionVideoPlayer.waitWhilePlaying;
            // Waits one more frame after the clip ends before EndRoutine continues.
            yield return null;
        }

        /// <summary>
        /// Lets the physical PLAY button close the intro popup on release, unless the popup is
        /// already closing.
        /// </summary>
        protected override void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            base.OnHardwareControlEvent(controlEvent);
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    if (controlEvent.action == com.telbeno.common.model.ButtonAction.PLAY && !welcomePopup.isClosing)
                    {
                        welcomePopup.CloseImmediate();
                    }
                    break;
                case ControlEventType.STATE_UPDATE:
                    // Under autoplay, a state update closes the popup and starts the main
                    // routine directly.
                    if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active && !welcomePopup.isClosing)
                    {
                        welcomePopup.CloseImmediate();
                        StartMainRoutine();
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns true only when every slot listed in visibleSlotIndex is in the sticky-coin list,
        /// and stops at the first listed slot that isn't.
        /// </summary>
        private bool CheckIfGridIsFull()
        {
            bool full = true;
            for (int i = 0; i < visibleSlotIndex.Length; i++)
            {
                if (!StickyCoins.Contains(grid.slotsList[visibleSlotIndex[i]]))
                {
                    full = false;
                    break;
                }
            }
            return full;
        }
    }
}
