/*
 * Runs a hold-and-respin bonus round. Setup resets counters and the info panel and rewrites the
 * server's free plays. TransitionInRoutineInternal saves the grid and swaps in starting symbols
 * behind a transition video. MainRoutine then replays each stored play through the grid, sticks
 * buffalo coins, collects locked coin prizes and may apply a multiplier before EndRoutine plays
 * the out transition. Skip jumps straight to the last play's symbols and total. The coroutine
 * handles spinRoutine, endRoutine and bonusMainCoroutine, and the isSkipped flag, are shared so a
 * skip can stop running work; Setup must run before MainRoutine, since m_FreeplaysData is only
 * assigned there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using DG.Tweening;
using Newtonsoft.Json;
using ScriptsSharedByGames.Utils;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Games.BF._Scripts
{
    /// <summary>
    /// Turns the server's precomputed free plays into an animated sequence; the outcome comes
    /// entirely from gridData, and the grid only replays it.
    /// </summary>
    public class BFMultiplierHnRPlaysBonus : BFBonusBase
    {
        #region Fields & Props

        /// <summary>
        /// Slots that have shown a buffalo symbol during the spins; CheckIfGridIsFull tests this
        /// list, and a slot is added at most once.
        /// </summary>
        private readonly List<BFGridSlotBase> m_StickyCoins = new List<BFGridSlotBase>();
        /// <summary>
        /// Denominator of the "X OF Y" play text sent through OnPlaysUpdated; Setup and Skip rely
        /// on it equalling c_TOTALPLAYSCOUNT.
        /// </summary>
        private int m_TotalPlays = 3;

        [SerializeField]
        private BFInfoPanel infoPanel;

        [SerializeField]
        private Transform totalPrizeTransform;

        [SerializeField]
        private TextMeshProUGUI bangUpText;

        [SerializeField]
        private GameObject[] baseGameObjs;

        /// <summary>
        /// Read-only view so callers cannot change the list that Setup pairs by index with
        /// jackpotTexts.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();
        [SerializeField]
        private List<SymbolType> jackpotSymbols;

        [SerializeField]
        private List<TextMeshPro> jackpotTexts;

        [SerializeField]
        private Transform WinTextAnchor;

        [SerializeField]
        private float moveTextDuration;

        [SerializeField]
        private Vector3 bangUpTextOffset;

        [SerializeField]
        private float punchValue;

        /// <summary>
        /// Symbol and prize of every slot as it was before TransitionInRoutineInternal replaced it
        /// with a starting symbol; Setup clears it.
        /// </summary>
        private readonly List<(SymbolType, int)> initialPlaySymbols = new List<(SymbolType, int)>();

        public List<BFGridSlotBase> StickyCoins => m_StickyCoins;

        [Header("Timing configuration")]
        [SerializeField]
        private float shrinkSpeed = 0.5f;

        [SerializeField]
        private float startPrizeStageInterval = 1f;

        [SerializeField]
        private float levelUpApplyEffectInterval = 1.5f;

        [Header("SFX")]
        [SerializeField]
        private CustomAudioClip coinToReelSfx;

        [SerializeField]
        private CustomAudioClip m_CoinLandSfx;

        [SerializeField]
        private CustomAudioClip m_WinCollectionSfx;

        [SerializeField]
        private CustomAudioClip m_CoinUpgradeSfx;

        [SerializeField]
        private CustomAudioClip m_MergedBuffaloWinSfx;

        [SerializeField]
        private CustomAudioClip m_MergedBuffaloSfx;

        [SerializeField]
        private CustomAudioClip m_MultiplierZapSfx;

        [SerializeField]
        private CustomAudioClip m_MultiplierNearMissSfx;

        /// <summary>
        /// Handle returned by the merged-buffalo win timeline; it is stopped on skip, at the end of
        /// the round and when the grid's reveal-out ends.
        /// </summary>
        private QuavoVia.Pool.AudioPoolObject m_AudioPool;

        [SerializeField]
        private BFMultiplierHnRGrid grid;

        [SerializeField]
        private BFDoubleEagleCollectorVideoDeckWindow videoDeckController;

        [SerializeField]
        private AnimationReferenceAsset m_MultiplierZap;

        [SerializeField]
        private SkeletonAnimation m_MultiplierZapsAnimationGameObject;

        [SerializeField]
        private SymbolType m_MaxJackpotSymbol;
        /// <summary>
        /// Set in Setup from gridData; the spin loop and the multiplier checks read plays from it.
        /// </summary>
        private BFFreeplaysData m_FreeplaysData;
        private int currentPlayCount;
        private int currentWinValue;
        private int rowUnlockIndex;

        /// <summary>
        /// Video frame the in transition must pass before the grid is rebuilt underneath it.
        /// </summary>
        private const int TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER = 15;
        /// <summary>
        /// Video frame the out transition must pass before bonus rendering is switched off.
        /// </summary>
        private const int TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER = 54;

        [Header("Transition")]
        [SerializeField]
        private UIRawImageVideoPlayer m_TransitionVideoPlayer;

        [SerializeField]
        private VideoClip m_TranstionInClip;

        [SerializeField]
        private VideoClip m_TranstionOutClip;

        [SerializeField]
        private Animator m_MultiplierMergeAnimator;
        /// <summary>
        /// Hashed once so MergeBuffalo does not hash the state name on every play.
        /// </summary>
        private readonly int m_MultiplierMergeHash = Animator.StringToHash("Tall Buffalo Merge");

        [SerializeField]
        private SpriteRenderer m_MultiplierValueSprite;

        [SerializeField]
        private Sprite[] m_MultiplierValueSprites;

        [SerializeField]
        private ImageButton m_VideoDeckSkipButton;

        [SerializeField]
        private List<GameObject> m_VideoDeckObjectsToDisable;

        [SerializeField]
        private ParticleSystem m_MultiplierValueSpritePFX;

        private Vector3 m_PunchScaleForCollectorTexts = new Vector3(1.1f, 1.1f, 1f);

        [SerializeField]
        private SymbolType grandSymbol;

        private readonly WaitForSeconds m_WaitAfterSpinForNextSpin = new WaitForSeconds(0.8f);
        /// <summary>
        /// Static and shared; MultiplySequence yields it twice, once before the zap and once before
        /// the final total is shown.
        /// </summary>
        private static readonly WaitForSeconds m_WaitForZapToUpgrade = new WaitForSeconds(0.615f);
        private readonly WaitForSeconds m_WaitForPopupToEnable = new WaitForSeconds(1.5f);

        [SerializeField]
        private GameObject fadeObject;
        [SerializeField]
        private GameObject welcomePopupRoot;

        /// <summary>
        /// Sorting order given to a slot when its buffalo coin sticks, so it draws above the other
        /// slots.
        /// </summary>
        private const int FRONT_LAYER_ORDER = 50;
        private const int c_TOTALPLAYSCOUNT = 3;

        /// <summary>
        /// Makes sure the buffalo merge plays at most once during the spins, even if later plays
        /// also show the multiplier column.
        /// </summary>
        private bool m_BuffaloMerged;

        /// <summary>
        /// Slot indices that must all hold sticky coins for the grid to count as full; out of 25
        /// slots, indices 0, 2, 4, 20 and 24 are left out.
        /// </summary>
        private readonly int[] visibleSlotIndex = new int[]
        {
            1, 3, 5, 6, 7, 8, 9, 10, 11, 12,
            13, 14, 15, 16, 17, 18, 19, 21, 22, 23,
        };

        #endregion
        #region Awake, Start

        /// <summary>
        /// Wires handlers that live for the object's lifetime; a handler is attached to every grid
        /// slot symbol, so slotsList must already be filled and hold BFGridSlot instances.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            if (m_RevealBtn != null) {
                m_RevealBtn.onClick.AddListener(() => BFFeederCollector.ResetRainBGVideoLevel());
            }
            bangUpText.gameObject.SetActive(false);
            // Stops the merged-buffalo timeline once the grid's reveal-out finishes, so its audio
            // does not run past the symbols.
            grid.OnRevealSymbolsOutEndedEvent += () => {
                Singleton<SoundManager>.Instance?.StopSource(m_AudioPool);
            };
            for (int i = 0; i < grid.slotsList.Count; i++) {
                var slotSymbol = (grid.slotsList[i] as BFGridSlot).GetSlotSymbol<BFGridSlotSymbol>();
                // When a slot's trigger animation ends, it drops back to its idle breaker.
                slotSymbol.OnTriggerEndEvent += () => {
                    slotSymbol.PlayIdleBreaker(-1);
                };
            }
        }

        /// <summary>
        /// The video-deck skip button follows the popup's tap-to-start button, and closing the
        /// popup hides the deck objects that TransitionInRoutineInternal turned on.
        /// </summary>
        protected override void Start() {
            base.Start();
            var popup = welcomePopup as BFPopupIntroStandard;
            m_VideoDeckSkipButton.SetSlaveMode(popup.TapToStartButton);
            popup.OnClose += () => {
                m_VideoDeckObjectsToDisable.ForEach(x => x.SetActive(false));
            };
        }

        #endregion
        #region Setup, etc

        /// <summary>
        /// Resets every per-round value before a bonus starts; it must run again before each round
        /// because counters, sticky coins and saved symbols carry over otherwise.
        /// </summary>
        public override void Setup() {
            base.Setup();
            m_MultiplierMergeAnimator.gameObject.SetActive(false);
            bangUpText.gameObject.SetActive(false);
            infoPanel.gameObject.SetActive(true);
            infoPanel.SetTotalWin(0);
            infoPanel.SetCash(0);
            SkipButton.Disabled = true;
            m_FreeplaysData = gridData.freeplaysData as BFFreeplaysData;
            currentWinValue = 0;
            currentPlayCount = 0;
            rowUnlockIndex = -1;
            // Called while m_TotalPlays still holds its earlier value; the next line resets it to
            // the constant.
            SetPlayCount();
            m_TotalPlays = c_TOTALPLAYSCOUNT;
            m_BuffaloMerged = false;
            m_MultiplierValueSprite.sprite = null;
            infoPanel.SetTotalPlays(m_TotalPlays);
            videoDeckController.SetFreePlays(0, c_TOTALPLAYSCOUNT);
            StickyCoins.Clear();
            initialPlaySymbols.Clear();

            // Runs after m_FreeplaysData is taken, but changes the same object in place, so both
            // references see the trimmed and cleaned plays.
            ManipulateFreeplays();

            // Pairs jackpotTexts[i] with jackpotSymbols[i], so jackpotSymbols needs at least as
            // many entries; a text keeps its old value when the paytable has no element.
            for (int i = 0; i < jackpotTexts.Count; i++) {
                var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(jackpotSymbols[i], true, 3);
                if (paytableElement != null) {
                    jackpotTexts[i].text = PulltabsUtility.FormatCash(paytableElement.prize, false);
                }
            }
        }

        /// <summary>
        /// Changes the server's plays before they are replayed: it trims plays when the round pays
        /// the grand prize and turns every SU_BLANK into BLANK.
        /// </summary>
        private void ManipulateFreeplays() {
            int maxWin = 0;
            // If the paytable has no grand element, maxWin stays 0 and plays are trimmed only for
            // a zero total prize.
            var maxWinElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(grandSymbol, true, 3);
            if (maxWinElement != null) {
                maxWin = maxWinElement.prize;
            }

            bool shouldTrimPlays = gridData.totalPrize == maxWin;
            var freeplaysData = gridData.freeplaysData as BFFreeplaysData;
            if (shouldTrimPlays) {
                var plays = freeplaysData.plays.ToList();
                // Removes c_TOTALPLAYSCOUNT plays that end just before the last one, which is
                // kept; with 8 plays (indices 0 to 7) it removes 4, 5 and 6 and keeps 0 to 3 and
                // 7. Fewer than four plays would make the start index negative and throw.
                plays.RemoveRange(plays.Count - c_TOTALPLAYSCOUNT - 1, c_TOTALPLAYSCOUNT);
                freeplaysData.plays = plays.ToArray();
            }

            for (int i = 0; i < freeplaysData.PlaysCount; i++) {
                var play = freeplaysData.plays[i];
                for (int j = 0; j < play.symbols.Length; j++) {
                    var symbol = play.symbols[j];
                    if (symbol == SymbolType.SU_BLANK) freeplaysData.plays[i].symbols[j] = SymbolType.BLANK;
                }
            }

            // Writes the changed data back onto gridData.
            gridData.freeplaysData = freeplaysData;
        }

        #endregion
        #region Bonus Routines

        /// <summary>
        /// Drives the round in order: leave the PLAYING hardware context, close the welcome popup,
        /// replay the spins, collect prizes and the multiplier, show the win, then start
        /// EndRoutine. It checks isSkipped between stages because Skip starts its own EndRoutine.
        /// </summary>
        protected override IEnumerator MainRoutine() {
            SkipButton.Disabled = false;
            SkipButton.Interactable = true;
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.PLAYING);

            yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f);
            welcomePopup.CloseImmediate();
            welcomePopupRoot.SetActive(false);
            fadeObject.SetActive(false);

            if (isSkipped) {
                yield break;
            }
            grid.gameObject.SetActive(true);
            BFFeederCollector.ResetRainBGVideoLevel();

            // Stops any earlier spin coroutine so two spin loops never drive the grid at once.
            if (spinRoutine != null) {
                StopCoroutine(spinRoutine);
            }
            yield return spinRoutine = StartCoroutine(StartSpins());

            if (isSkipped) {
                yield break;
            }
            yield return MultiplierRoutine();
            grid.ChangeRevealCurves(false);
            yield return WaitForSecondsCustom.Get(startPrizeStageInterval);
            UpdateWinFieldText();
            // Cleared before EndRoutine starts so a later Skip does not try to stop this finished
            // routine.
            bonusMainCoroutine = null;
            if (endRoutine != null) StopCoroutine(endRoutine);
            endRoutine = StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// Walks every slot in order and, for each locked coin symbol, flies its prize text to the
        /// win anchor and adds it to a running total shown on the info panel.
        /// </summary>
        private IEnumerator MultiplierRoutine()
        {
            SkipButton.Disabled = true;
            int winPrize = 0;
            bangUpText.gameObject.SetActive(true);
            for (int i = 0; i < grid.slotsList.Count; i++) {
                if (isSkipped) yield break;
                BFGridSlot slot = grid.slotsList[i] as BFGridSlot;
                int slotPrize = slot.SlotPrize;

                if (gameController.LockedCoinSymbols.Contains(slot.Symbol)) {
                    // Plain coins pay their own SlotPrize; jackpot coins pay the value stored at
                    // the same index in the last play's symbolValues, and the slot is then shown
                    // as a blank coin.
                    if (!gameController.JackpotSymbols.Contains(slot.Symbol)) {
                        bangUpText.text = PulltabsUtility.FormatCash(slotPrize, false);
                    }
                    else {
                        var plays = gridData.freeplaysData.plays;
                        bangUpText.text = PulltabsUtility.FormatCash(plays[plays.Length - 1].symbolValues[i], false);
                        slotPrize = plays[plays.Length - 1].symbolValues[i];
                        slot.SetSymbol(gameController.BlankCoinSymbol);
                    }

                    // The text starts at the slot's prize position plus the offset and tweens to
                    // WinTextAnchor; the loop waits for the tween to finish before the total
                    // changes.
                    Vector3 initialPos = slot.PrizeText.position + bangUpTextOffset;
                    bangUpText.transform.position = initialPos;

                    slot.ShowPrize(0);
                    m_WinCollectionSfx.Play();

                    yield return bangUpText.transform.DOMove(WinTextAnchor.position, moveTextDuration).WaitForCompletion();

                    bangUpText.text = string.Empty;
                    winPrize += slotPrize;
                    infoPanel.SetTotalWin(winPrize);

                    yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f);
                }
            }

            bangUpText.gameObject.SetActive(false);

            var lastPlays = m_FreeplaysData.plays;
            // The multiplier depends only on the last stored play; without it the near-miss sound
            // plays and the running slot total stays on the panel.
            if (CheckMultiplier(lastPlays[lastPlays.Length - 1]))
            {
                yield return StartCoroutine(MultiplySequence(gridData.FreeplayMultiplier));
            }
            else
            {
                m_MultiplierNearMissSfx.Play();
            }
        }

        /// <summary>
        /// Reads column 0 of a play and looks for horn, body and feet symbols in three consecutive
        /// rows, testing groups that start at rows 1, 5, 9 and so on.
        /// </summary>
        private bool CheckMultiplier(AbstractGridData play) {
            var column = play.symbols.GetColumnSymbols(0, grid.Bounds);
            bool stickyHornPresent = false, bodyPresent, feetPresent;

            feetPresent = bodyPresent = stickyHornPresent = false;
            // Each pass overwrites all three flags, so the result comes from the last group the
            // loop reaches, not from any group.
            for (int i = 1; i < column.Length; i+= 4) {

                stickyHornPresent = column[i] == gameController.BuffaloMultiplierHornSymbol;
                bodyPresent = column[i + 1] == gameController.BuffaloMultiplierBodySymbol;
                feetPresent = column[i + 2] == gameController.BuffaloMultiplierFeetSymbol;
            }

            return stickyHornPresent && bodyPresent && feetPresent;
        }

        /// <summary>
        /// Shows and plays the merge animation and starts the win timeline, keeping its handle in
        /// m_AudioPool so skip and end can stop it.
        /// </summary>
        void MergeBuffalo()
        {
            m_MultiplierMergeAnimator.gameObject.SetActive(true);
            m_MergedBuffaloSfx.Play();
            m_MultiplierMergeAnimator.Play(m_MultiplierMergeHash);
            m_AudioPool = Singleton<SoundManager>.Instance.PlayTimeline(m_MergedBuffaloWinSfx);
        }

        /// <summary>
        /// Shows the multiplier sprite and merge, waits, plays the zap, waits again, then replaces
        /// the running slot total with the server's totalPrize.
        /// </summary>
        private IEnumerator MultiplySequence(int multiplierValue)
        {
            if(isSkipped) yield break;
            m_MultiplierValueSpritePFX.Play();
            // The sprite index is the multiplier minus one, so a multiplier of 2 uses
            // m_MultiplierValueSprites[1]; values below 1 or above the array length throw.
            m_MultiplierValueSprite.sprite = m_MultiplierValueSprites[multiplierValue - 1];
            m_MultiplierValueSprite.transform.DOPunchScale(m_PunchScaleForCollectorTexts, 0.3f, 1, 0.1f);

            MergeBuffalo();

            yield return m_WaitForZapToUpgrade;

            m_MultiplierZapsAnimationGameObject.ClearState();

            m_MultiplierZapSfx.Play();
            m_MultiplierZapsAnimationGameObject.state.SetAnimation(0, m_MultiplierZap, false);
            yield return m_WaitForZapToUpgrade;
            infoPanel.SetTotalWin(gridData.totalPrize);
        }

        /// <summary>
        /// Pushes currentPlayCount to the info panel, the video deck and OnPlaysUpdated listeners.
        /// </summary>
        private void SetPlayCount() {
            infoPanel.SetPlay(currentPlayCount);
            // The free-plays display uses the fixed c_TOTALPLAYSCOUNT.
            videoDeckController.SetFreePlays(currentPlayCount, c_TOTALPLAYSCOUNT);
            // With currentPlayCount 2 and m_TotalPlays 3 this gives "2 OF 3".
            string playInfoText = string.Format("{0} OF {1}", currentPlayCount, m_TotalPlays);
            OnPlaysUpdated?.Invoke(playInfoText);
        }

        /// <summary>
        /// Jumps the bonus to its final state at once: stops the running coroutines, sets the grid
        /// to the last play, fills the play counter and total, records a recall, then runs
        /// EndRoutine.
        /// </summary>
        protected override void Skip() {
            Singleton<SoundManager>.Instance?.StopSource(m_AudioPool);
            SkipButton.Disabled = true;
            // Set before the coroutines are stopped so any routine still running exits at its next
            // isSkipped check.
            isSkipped = true;
            if (bonusMainCoroutine != null)
                StopCoroutine(bonusMainCoroutine);
            if (spinRoutine != null)
                StopCoroutine(spinRoutine);
            
            fadeObject.SetActive(false);
            welcomePopup?.CloseImmediate();

            SymbolType[] lastSymbols = gridData.freeplaysData.plays[gridData.freeplaysData.PlaysCount - 1].symbols;
            // Starts as 25 zeros and is replaced only if some play carries symbol values.
            int[] lastPlaySymbolValues = new int[25];

            var plays = m_FreeplaysData.plays;
            bool hasMultiplier = CheckMultiplier(plays[plays.Length - 1]);
            // The merge animator is left showing only when the last play holds the multiplier
            // column; the sprite is set either way, so FreeplayMultiplier must be a valid index
            // plus one even without a multiplier.
            m_MultiplierMergeAnimator.gameObject.SetActive(hasMultiplier);
            if(!hasMultiplier) Singleton<SoundManager>.Instance.StopSource(m_AudioPool);
            m_MultiplierValueSprite.sprite = m_MultiplierValueSprites[gridData.FreeplayMultiplier - 1];            

            // Here we're checking for non-null symbol values in all previous AbstractGridData
            foreach (AbstractGridData data in gridData.freeplaysData.plays)
            {
                if (data.hasSymbolValues)
                {
                    lastPlaySymbolValues = data.symbolValues;
                }
            }

            grid.SetHnRToLastPlay(lastSymbols, lastPlaySymbolValues, null);
            currentPlayCount = m_TotalPlays;
            SetPlayCount();
            infoPanel.SetTotalWin(gridData.totalPrize);

            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 0.5f);
            if (endRoutine != null)
                StopCoroutine(endRoutine);
            endRoutine = StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// Shared end for normal play and skip: stops audio, waits, plays the out transition,
        /// brings back the base game objects, raises the end events and finally hides the bonus
        /// scene.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            Singleton<SoundManager>.Instance?.StopSource(m_AudioPool);
            SkipButton.Disabled = true;
            yield return WaitForSecondsCustom.Get(0.5f, true, false);
            BonusBase.logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            bangUpText.gameObject.SetActive(false);
            grid.PlayIdleBreakerForAll();
            foreach (var baseGameObj in baseGameObjs)
                baseGameObj.SetActive(true);
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            base.Skip();
            bonusParentScene.SetActive(false);
        }

        /// <summary>
        /// Shows the base class's prize value as the total win.
        /// </summary>
        private void UpdateWinFieldText()
        {
            infoPanel.SetTotalWin(prize);
        }

        #endregion
        #region Spins

        /// <summary>
        /// Replays stored plays from index 1 onward, one per reveal, sticking new buffalo coins
        /// after each. It stops early on skip or when every visible slot holds a sticky coin.
        /// </summary>
        private IEnumerator StartSpins() {
            bool spinning = false;
            // Local handler that clears the flag the loop waits on, so each play waits for the
            // grid's reveal to finish.
            void OnRevealFinished() => spinning = false;

            grid.OnRevealFinishedEvent -= OnRevealFinished; // Redundent checking
            grid.OnRevealFinishedEvent += OnRevealFinished; // Redundent checking
            spinning = true;

            if (isSkipped) {
                yield break;
            }

            for (int i = 1; i < m_FreeplaysData.PlaysCount; i++) {

                if (isSkipped) {
                    yield break;
                }

                if (CheckIfGridIsFull()) {
                    yield break;
                }

                var play = m_FreeplaysData.plays[i] as BFGridData;
                grid.PlayWithData(play);
                spinning = true;

                if (i != 0) {
                    // The counter goes up per spin; it is reset to 0 below whenever a new coin
                    // sticks, so "X OF 3" counts spins since the last new coin.
                    currentPlayCount++;
                    SetPlayCount();
                }

                // Waits until the grid raises OnRevealFinishedEvent for this play.
                yield return new WaitUntil(() => !spinning);

                Singleton<AbstractGameController>.Instance.TakeGameRecall($"Reveal Ended{currentPlayCount}");

                yield return YieldInstructionUtility.RequestWaitForSeconds(0.15f);

                //Currently no orientation support for BFx
                for (int j = 0; j < grid.slotsList.Count; j++) {
                    BFGridSlot slot = grid.slotsList[j] as BFGridSlot;
                    // Only slots not already sticky are handled, so each coin triggers its sound,
                    // animation, recall and counter reset once.
                    if ((gameController.BuffaloSymbols.Contains(slot.Symbol) && !StickyCoins.Contains(slot))) {
                        StickyCoins.Add(slot);
                        m_CoinLandSfx.Play();
                        slot.GetSlotSymbol<BFGridSlotSymbol>().TriggerAnimation(0);
                        Singleton<AbstractGameController>.Instance.TakeGameRecall($"Coin Collected {StickyCoins.Count}");
                        slot.SetSortingOrder(FRONT_LAYER_ORDER);
                        slot.SetSlotColor(Color.white);
                        currentPlayCount = 0;
                        SetPlayCount();
                    }
                }

                // The merge plays during the spins only the first time a play shows the multiplier
                // column.
                if (CheckMultiplier(play) && !m_BuffaloMerged) {
                    m_BuffaloMerged = true;
                    MergeBuffalo();
                    yield return m_WaitForPopupToEnable;
                }

                yield return m_WaitAfterSpinForNextSpin;
            }
        }

        #endregion
        #region Transition

        /// <summary>
        /// Starts the in transition and, once the video passes the set frame, saves each slot's
        /// symbol and prize, swaps in startingSymbols darkened with hidden prizes, then enters the
        /// PLAYING context and waits for the welcome popup to close.
        /// </summary>
        protected override IEnumerator TransitionInRoutineInternal()
        {
            m_VideoDeckObjectsToDisable.ForEach(x => x.SetActive(true));
            welcomePopup.Show();

            m_TransitionInSfx.Play();
            m_TransitionVideoPlayer.Play(m_TranstionInClip);

            // Waits until the video is past frame TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER (15)
            // before rebuilding the grid.
            while (m_TransitionVideoPlayer.VideoPlayer.frame <= TRANSITION_IN_FEATURE_SCREEN_FRAME_NUMBER)
            {
                yield return null;
            }
            grid.ChangeRevealCurves(true);
            grid.gameObject.SetActive(false);

            for (int i = 0; i < grid.slotsList.Count; i++)
            {
                BFGridSlotBase slotBase = grid.slotsList[i];
                BFGridSlot slot = slotBase as BFGridSlot;
                // Saved before SetSymbol overwrites the slot, so each entry keeps the slot's
                // earlier symbol and prize.
                initialPlaySymbols.Add((slotBase.Symbol, slot.SlotPrize));

                slotBase.SetSymbol(grid.startingSymbols[i]);

                slot.ShowPrize(0);
                slot.Darken(true);
            }

            grid.ResetSortingOrder();

            SetBonusRendering(true);

            InvokeOnBonusTransitionInPointReach();
            yield return m_WaitForPopupToEnable;

            // Hardware events are routed to OnHardwareControlEvent only from here on, after the
            // grid is rebuilt.
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.PLAYING, OnHardwareControlEvent);
            yield return welcomePopup.WaitWhileOpen;
        }

        /// <summary>
        /// Switches bonus rendering off once the out video passes its frame, then waits for the
        /// rest of the video to finish playing.
        /// </summary>
        protected override IEnumerator TransitionOutRoutineInternal() {
            m_TransitionOutSfx.Play();
            m_TransitionVideoPlayer.Play(m_TranstionOutClip);
            while (m_TransitionVideoPlayer.VideoPlayer.frame <= TRANSITION_OUT_FEATURE_SCREEN_FRAME_NUMBER) {
                yield return null;
            }
            SetBonusRendering(false);
            InvokeOnBonusTransitionOutPointReach();
            yield return m_TransitionVideoPlayer.waitWhilePlaying;
        }

        #endregion
        #region Misc

        /// <summary>
        /// Lets the player or autoplay close the welcome popup: COLLECT closes it, and an autoplay
        /// state update also starts the main routine.
        /// </summary>
        protected override void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            base.OnHardwareControlEvent(controlEvent);

            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    // The isClosing check keeps a popup that is already closing from being closed
                    // twice.
                    if (controlEvent.action != null && controlEvent.action == ButtonAction.COLLECT && !welcomePopup.isClosing)
                    {
                        welcomePopup.CloseImmediate();
                    }
                    break;
                case ControlEventType.STATE_UPDATE:
                    if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active && welcomePopup.isClosing == false)
                    {
                        welcomePopup.CloseImmediate();
                        StartMainRoutine();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true only when every index in visibleSlotIndex points to a slot in StickyCoins;
        /// the first slot that is not sticky ends the check.
        /// </summary>
        private bool CheckIfGridIsFull() {
            bool full = true;
            for (int i = 0; i < visibleSlotIndex.Length; i++) {
                if (!StickyCoins.Contains(grid.slotsList[visibleSlotIndex[i]])) {
                    full = false;
                    break;
                }
            }

            return full;
        }

        #endregion
    }

    /// <summary>
    /// Adds nothing to BFPopupValueBase and uses its behaviour as it stands.
    /// </summary>
    public class BFEndPopupEagleFishing : BFPopupValueBase
    {
    }
}
