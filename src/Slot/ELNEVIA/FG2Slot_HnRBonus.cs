/*
 * Runs a coin-collecting bonus on the slot grid. After an intro video that waits for a click, the
 * area above the reels is cleared, the reels expand and the server-supplied plays are revealed one
 * after another. Coins that land are held by rewriting their cells in later plays. Each landed
 * coin's prize is shown on a matching overlay item and queued in collectedCoinsPrizePair, and a
 * play counter resets whenever a coin lands. A collector pick stage then reveals values on the
 * last landed coin, and the queued prizes fly to a target point and add up into the cash readout.
 * Setup must run before MainRoutine, because it snapshots the grid's symbols, generates the picks
 * and clears the shared lists; EndRoutine restores that snapshot, and Skip jumps to the final
 * state and goes straight to EndRoutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.telbeno.cabinet.context;
using DG.Tweening;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using SlotsGame.SharedResources;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Video;
using _Core._Scripts.Utility;

namespace Slot.ELNEVIA
{
    /// <summary>
    /// Grid cells are addressed by a flat index into grid.Slots with five columns per row, while
    /// prize tables are indexed [column][row]; index 7 is row 1, column 2, read as prizes[2][1].
    /// </summary>
    public class FG2Slot_HnRBonus : FG2Slot_BonusBase
    {
        [Header("Timing configuration")] [SerializeField]
        private float singleCollectInterval = 0.7f;

        [SerializeField] private float startPrizeStageInterval = 1f;
        [SerializeField] private float levelUpApplyEffectInterval = 1.5f;

        /// <summary>
        /// Holds one overlay coin per grid slot, in the same order as grid.Slots, so a flat slot
        /// index selects both; EndRoutine fades them by slot index, so the list needs at least as
        /// many entries as there are slots.
        /// </summary>
        [SerializeField] private List<FG2Slot_CollectorCoinItem> allGridCoinsList;

        [SerializeField] private FG2Slot_ExtendedPlaysInfoPanel infoPanel;

        [SerializeField] private Transform totalPrizeTransform;
        [SerializeField] private TMP_Text totalPrizeValueText;
        /// <summary>
        /// Tint that DarkenSlots applies to every slot not holding the coin symbol.
        /// </summary>
        [SerializeField] private Color darkenedColorInCollector;

        [Header("Info bar")]
        [SerializeField] private TMP_Text winFieldText;
        [SerializeField] private TMP_Text cashText;

        [Header("Buttom configuration")]
        [SerializeField] private GenericButton m_SkipButton;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip coinToReelSfx;
        [SerializeField] private CustomAudioClip coinLandSfx;
        [SerializeField] private CustomAudioClip winCollectionSfx;

        [Header("VFX Configuration")]
        [SerializeField] private ParticleSystem endFireworksVFX;

        /// <summary>
        /// Point that MainRoutine flies each collected prize text to before adding that prize to
        /// the cash readout.
        /// </summary>
        [SerializeField] private Transform coinValueFlyEndPos;

        /// <summary>
        /// Changed only by OnCoinTextMovementEnd: a positive coin value is added, and zero or less
        /// doubles it.
        /// </summary>
        private int totalPrizeValue = 0;
        /// <summary>
        /// Overlay coin of the most recent coin to land in StartSpins; the collector pick stage
        /// reveals on it, so a coin must have landed before CollectorPickRoutine runs.
        /// </summary>
        private FG2Slot_CollectorCoinItem currentCoinItem;
        /// <summary>
        /// Coin overlay and prize in the order they were collected; MainRoutine pays them out in
        /// this order after the pick stage.
        /// </summary>
        private readonly List<(FG2Slot_CollectorCoinItem, int)> collectedCoinsPrizePair =
            new List<(FG2Slot_CollectorCoinItem, int)>();

        /// <summary>
        /// Filled by GeneratePicks and consumed from the front by CollectorPickRoutine.
        /// </summary>
        private List<FG2Slot_CollectorPickData> picks = new List<FG2Slot_CollectorPickData>();
        private bool isSkipping;
        /// <summary>
        /// Resolved from the controller on each access; the as cast yields null if the controller's
        /// grid is another type.
        /// </summary>
        private FG2Slot_Grid grid => gameController.Grid as FG2Slot_Grid;
        public GenericButton SkipButton => m_SkipButton;
        private FG2Slot_GridData m_GridData;
        private AbstractGridData m_CurrentPlay;
        private FG2Slot_FreeplaysData m_FreeplaysData;
        /// <summary>
        /// Counts plays since the last coin landed, shown against CurrentTotalPlays; StartSpins
        /// raises it after every play but the first and sets it back to zero when a coin lands.
        /// </summary>
        private int currentPlayCount;
        private int currentWinValue;
        /// <summary>
        /// Flat indices of cells holding a coin; once it covers every slot, the spin loop stops
        /// early.
        /// </summary>
        private List<int> m_CoinPositions = new List<int>();
        private int CurrentTotalPlays = 3;
        /// <summary>
        /// Grid symbols captured in Setup before any play; EndRoutine restores them so the base
        /// game reappears as it was.
        /// </summary>
        private readonly List<SymbolType> InitialPlaySymbols = new List<SymbolType>();

        [Header("FG Specific")]
        [SerializeField] private ImageButton m_TransitionInButtonBlocker;
        [SerializeField] private VideoPlayer m_TransitionInLogoVideo;
        [SerializeField] private VideoClip m_TransitionInIntroLogoVideo;
        [SerializeField] private VideoClip m_TransitionInLoopLogoVideo;
        [SerializeField] private VideoClip m_TransitionInOutLogoVideo;
        [SerializeField] private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
        [SerializeField] private FG2Slot_LeprechaunCharacterBehaviour m_Character;
        [SerializeField] private List<TextMeshProUGUI> m_CoinTexts = new List<TextMeshProUGUI>();

        [SerializeField] private SkeletonAnimation m_ReelsDividers;
        [SerializeField] private AnimationReferenceAsset m_ReelsExpandAnimation;
        [SerializeField] private AnimationReferenceAsset m_DividersIntroAnimation;
        [SerializeField] private AnimationReferenceAsset m_DividersStaticAnimation;
        [SerializeField] private AnimationReferenceAsset m_DividersOutroAnimation;
        /// <summary>
        /// Built once in Awake and reused for every clip: the condition is checked against whatever
        /// clip is loaded and holds once the current frame is the clip's last.
        /// </summary>
        private WaitUntil m_WaitUntilLogoVideoPlayFinishes;
        private int m_AlreadyColletedCoins;
        /// <summary>
        /// Written into held coin cells for later plays so they are not collected again, while the
        /// K symbol below marks a newly landed coin.
        /// </summary>
        private const SymbolType m_CoinReplacementSymbol = SymbolType.S;
        private const SymbolType m_CoinSymbol = SymbolType.K;

        /// <summary>
        /// Puts the click blocker and intro video in their idle state and records each win meter's
        /// layout position as its on-screen target, which EmptyAreaAboveGrid(false) moves it back
        /// to.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            picks = new List<FG2Slot_CollectorPickData>();
            m_TransitionInButtonBlocker.Interactable = false;
            m_TransitionInLogoVideo.clip = m_TransitionInIntroLogoVideo;
            m_TransitionInLogoVideo.gameObject.SetActive(false);
            m_WaitUntilLogoVideoPlayFinishes = new WaitUntil(
                () => m_TransitionInLogoVideo.frame + 1 >= (long)m_TransitionInLogoVideo.frameCount);
            m_WinMeters.ForEach(x => x.OnScreenPos = x.Obj.localPosition);
        }

        /// <summary>
        /// Clears what a previous run left behind: picks are rebuilt from the current prize and
        /// wager, the grid and freeplays data are cached, counters return to zero with three total
        /// plays, and the grid's current symbols are snapshotted.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            // Cleared first because SplitCoinValues only appends to picks.
            picks.Clear();
            GeneratePicks();
            totalPrizeValue = 0;
            totalPrizeValueText.text = string.Empty;
            totalPrizeValueText.gameObject.SetActive(false);
            isSkipping = false;
            InitializeButtonBar();
            allGridCoinsList.ForEach(x => x.ResetState(true, true, true));
            m_GridData = gridData;
            ResetState();
            skipButton.Disabled = true;
            // The rest of the class reads prizes through this reference, so the freeplays data
            // must be the FG2Slot type for those reads to work.
            m_FreeplaysData = m_GridData.freeplaysData as FG2Slot_FreeplaysData;
            currentWinValue = 0;
            currentPlayCount = 0;
            infoPanel.SetPlay(currentPlayCount);
            CurrentTotalPlays = 3;
            infoPanel.SetTotalPlays(CurrentTotalPlays);
            m_CoinPositions.Clear();
            InitialPlaySymbols.Clear();
            foreach (AbstractGridSlot slot in grid.Slots)
            {
                InitialPlaySymbols.Add(slot.Symbol);
            }
            collectedCoinsPrizePair.Clear();
            m_AlreadyColletedCoins = 0;
        }

        private void InitializeButtonBar()
        {
            cashText.text = PulltabsUtility.FormatCash(PulltabsPlayer.Instance.CashAmount);
            winFieldText.text = string.Empty;
        }

        /// <summary>
        /// Waits the given seconds, then runs the action, which must not be null.
        /// </summary>
        private IEnumerator WaitForTime(float time, System.Action action)
        {
            yield return new WaitForSeconds(time);
            action.Invoke();
        }

        /// <summary>
        /// Each step is awaited before the next, so the reels only start once the intro, the
        /// clearing of the area and the reel expansion have finished.
        /// </summary>
        protected override IEnumerator MainRoutine()
        {
            yield return StartCoroutine(LogoSequence());
            yield return StartCoroutine(EmptyAreaAboveGrid(true));
            yield return StartCoroutine(ExpandReelsAnimation());

            PlayDividersAnimation(TransitionStates.INTRO);
            // Waits on the intro track entry so the looping static dividers take over only after
            // it completes.
            yield return new WaitForSpineAnimationComplete(m_ReelsDividers.state.GetCurrent(0));
            PlayDividersAnimation(TransitionStates.LOOP);
            yield return StartCoroutine(StartSpins());

            // Switched here for the collection stage and switched back at the start of EndRoutine.
            grid.ChangeRevealCurves(false);
            skipButton.Disabled = false;

            var highestPrize =
                Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetHighestPrizeForBonus(
                    SymbolType.K);
            yield return CollectorPickRoutine();

            // Each prize is added only after its text flight finishes, so the cash readout climbs
            // one coin at a time; a skip ends the payout loop.
            foreach ((FG2Slot_CollectorCoinItem, int) coinItem in collectedCoinsPrizePair)
            {
                if (isSkipped)
                {
                    break;
                }

                winCollectionSfx.Play();
                yield return StartCoroutine(coinItem.Item1.MoveCoinTextTo(coinValueFlyEndPos.position));
                currentWinValue += coinItem.Item2;
                infoPanel.SetCash(currentWinValue);
            }

            yield return WaitForSecondsCustom.Get(startPrizeStageInterval, realTime: true);

            UpdateWinFieldText();
            (endPopup as FG2Slot_EndPopupEagleFishing).SetValue(prize);
            // Cleared before EndRoutine starts, so Skip's null check no longer tries to stop this
            // finished coroutine.
            bonusMainCoroutine = null;
            StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// Plays the intro clip once, loops the idle clip until the blocker is clicked, then runs
        /// the loop to its last frame at double speed before the outro clip, so the logo never cuts
        /// mid-loop.
        /// </summary>
        private IEnumerator LogoSequence()
        {
            bool clicked = false;

            m_TransitionInButtonBlocker.gameObject.SetActive(true);
            m_TransitionInLogoVideo.gameObject.SetActive(true);
            m_TransitionInLogoVideo.isLooping = false;
            m_TransitionInLogoVideo.clip = m_TransitionInIntroLogoVideo;
            m_TransitionInLogoVideo.Play();
            yield return m_WaitUntilLogoVideoPlayFinishes;

            m_TransitionInLogoVideo.clip = m_TransitionInLoopLogoVideo;
            m_TransitionInLogoVideo.isLooping = true;
            m_TransitionInLogoVideo.Play();
            clicked = false;
            // The click handler disables the blocker again, so only the first click counts.
            m_TransitionInButtonBlocker.Interactable = true;
            UnityAction onBlockerClicked = () =>
            {
                clicked = true;
                m_TransitionInButtonBlocker.Interactable = false;
            };
            m_TransitionInButtonBlocker.onClick.RemoveListener(onBlockerClicked);
            m_TransitionInButtonBlocker.onClick.AddListener(onBlockerClicked);
            yield return new WaitUntil(() => clicked);

            m_TransitionInLogoVideo.playbackSpeed = 2;
            yield return m_WaitUntilLogoVideoPlayFinishes;
            m_TransitionInLogoVideo.playbackSpeed = 1;
            m_TransitionInLogoVideo.clip = m_TransitionInOutLogoVideo;
            m_TransitionInLogoVideo.isLooping = false;
            m_TransitionInLogoVideo.Play();
            yield return m_WaitUntilLogoVideoPlayFinishes;
            m_TransitionInLogoVideo.gameObject.SetActive(false);

            // clicked is already true by now, so this wait passes at once and only the blocker is
            // hidden.
            yield return new WaitUntil(() => clicked);
            m_TransitionInButtonBlocker.gameObject.SetActive(false);
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f, true);
        }

        /// <summary>
        /// With true, the win meters slide to their off-screen x over one second, every slot in
        /// slotsList is darkened, clicks on the character are blocked, and the routine waits for
        /// the character's exit. With false, the meters and character return but the darkening is
        /// not undone. The meter tweens are not awaited.
        /// </summary>
        private IEnumerator EmptyAreaAboveGrid(bool empty)
        {
            if (empty)
            {
                m_Character.Button.targetGraphic.raycastTarget = false;
                m_WinMeters.ForEach(x =>
                    x.Obj.DOLocalMoveX(x.OffScreenPos.x, 1)
                );
                grid.slotsList.ForEach(slot => { slot.Darken(true, true); });

                yield return StartCoroutine(m_Character.PlayEnterOrExit(FG2Slot_LeprechaunCharacterBehaviour
                    .CharacterEnterState.EXIT));
            }
            else
            {
                m_Character.Button.targetGraphic.raycastTarget = true;

                m_WinMeters.ForEach(x =>
                    x.Obj.DOLocalMoveX(x.OnScreenPos.x, 1)
                );
                yield return StartCoroutine(m_Character.PlayEnterOrExit(FG2Slot_LeprechaunCharacterBehaviour
                    .CharacterEnterState.ENTER));
            }
        }

        /// <summary>
        /// Plays the reel background expansion once on track 0 and waits for that entry to
        /// complete.
        /// </summary>
        private IEnumerator ExpandReelsAnimation()
        {
            gameController.ReelsBG.state.SetAnimation(0, m_ReelsExpandAnimation, false);
            yield return new WaitForSpineAnimationComplete(gameController.ReelsBG.state.GetCurrent(0));
        }

        /// <summary>
        /// Reveals each server play in turn. Before a play is shown, held coin cells are rewritten
        /// and newly landed coins with a nonzero prize are recorded. After the reveal, every slot
        /// still showing the coin symbol is collected. The loop ends after the last play, on skip,
        /// or once coins cover every slot.
        /// </summary>
        private IEnumerator StartSpins()
        {
            List<List<int>> prizes;

            var spinning = true;
            // spinning is cleared by the grid's reveal-finished event and set again after each
            // PlayWithData, and the wait below polls it.
            grid.OnRevealFinishedEvent -= () => spinning = false;
            grid.OnRevealFinishedEvent += () => spinning = false;

            for (int i = 0; i < m_GridData.freeplaysData.PlaysCount; i++)
            {
                m_CurrentPlay = m_GridData.freeplaysData.plays[i];
                prizes = m_FreeplaysData.prizes[i];
                DarkenSlots();
                for (int symbolPos = 0; symbolPos < m_CurrentPlay.symbols.Length; symbolPos++)
                {
                    if (isSkipped)
                    {
                        break;
                    }

                    // Index 13 gives row 2, column 3 and reads prizes[3][2].
                    int y = Mathf.FloorToInt(symbolPos / 5.0f);
                    int x = symbolPos % 5;
                    int value = prizes[x][y];

                    //  MAGIC: The server does not assign reveal points at the positions where the coins lands
                    //  Hence, we do it here
                    if (m_CoinPositions.Contains(symbolPos) && i != 0)
                    {
                        //  Here we have a coin that is currently displayed and we assign the symbol
                        //  as the one we have in the grid
                        m_CurrentPlay.symbols[symbolPos] = m_CoinReplacementSymbol;
                    }

                    // A cell counts as a coin only when this play gives it the coin symbol and a
                    // nonzero prize; held cells were rewritten just above, so no position is added
                    // twice.
                    if (m_CurrentPlay.symbols[symbolPos] == m_CoinSymbol && value != 0)
                    {
                        m_CoinPositions.Add(symbolPos);
                    }
                }

                if (!isSkipped)
                {
                    grid.PlayWithData(m_CurrentPlay);
                    spinning = true;
                }

                // The first play does not advance the counter, so the readout starts at zero.
                if (i != 0)
                {
                    currentPlayCount++;
                    infoPanel.SetPlay(currentPlayCount);
                }

                // Waits for the grid's reveal-finished event, then pauses 0.15 s before scanning
                // the slots.
                yield return new WaitUntil(() => !spinning);

                yield return YieldInstructionUtility.RequestWaitForSeconds(0.15f, true);
                bool anyCoinReveal = false;
                for (int slotIndex = 0; slotIndex < grid.Slots.Count; slotIndex++)
                {
                    if (isSkipped)
                    {
                        break;
                    }

                    FG2Slot_GridSlot slot = grid.Slots[slotIndex] as FG2Slot_GridSlot;
                    int y = Mathf.FloorToInt(slotIndex / 5.0f);
                    int x = slotIndex % 5;
                    int value = prizes[x][y];
                    if (slot.Symbol == m_CoinSymbol)
                    {
                        coinLandSfx.Play();
                        // Only newly landed coins still carry the coin symbol, because held ones
                        // were replaced before the play, so each coin enters the collection once.
                        // The overlay coin at the same index shows the prize, and the grid slot's
                        // own prize label is cleared. The last coin to land is the one the
                        // collector pick stage reveals.
                        currentCoinItem = allGridCoinsList[slotIndex];
                        collectedCoinsPrizePair.Add((allGridCoinsList[slotIndex], value));
                        allGridCoinsList[slotIndex].SetAlpha(1f);
                        allGridCoinsList[slotIndex].ShowPrize(value);
                        // A landing coin restarts the play counter from zero.
                        currentPlayCount = 0;
                        infoPanel.SetPlay(currentPlayCount);
                        slot.ShowPrize(0);
                        anyCoinReveal = true;
                    }
                }

                // The extra 0.75 s pause happens only when this play landed a coin.
                if (anyCoinReveal)
                {
                    yield return YieldInstructionUtility.RequestWaitForSeconds(0.75f, true);
                }

                // Stops early once coin positions cover every slot, even if plays remain.
                if (m_CoinPositions.Count >= grid.Slots.Count)
                {
                    break;
                }
            }
        }

        private void PlayButtonClicked()
        {
        }

        /// <summary>
        /// Shows how many coins remain out of 15 on every counter text, blank once none remain;
        /// with 4 collected each shows 11.
        /// </summary>
        private void SetCoinCounter()
        {
            for (int i = 0; i < m_CoinTexts.Count; i++)
            {
                int value = 15 - m_AlreadyColletedCoins;
                m_CoinTexts[i].text = value > 0 ? value.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Maps a transition state to a divider animation on track 0; only LOOP repeats, and a
        /// state not listed falls back to the intro animation.
        /// </summary>
        private void PlayDividersAnimation(TransitionStates state)
        {
            AnimationReferenceAsset anim = m_DividersIntroAnimation;
            bool isLooping = false;
            switch (state)
            {
                case TransitionStates.INTRO:
                    anim = m_DividersIntroAnimation;
                    break;
                case TransitionStates.OUTRO:
                    anim = m_DividersOutroAnimation;
                    break;
                case TransitionStates.LOOP:
                    anim = m_DividersStaticAnimation;
                    isLooping = true;
                    break;
            }

            m_ReelsDividers.state.SetAnimation(0, anim, isLooping);
        }

        /// <summary>
        /// Finds the current play's position in the plays array to choose its prize table, then
        /// shows each nonzero prize on slots holding Z and clears the rest; m_CurrentPlay must be
        /// one of the plays for the lookup to work.
        /// </summary>
        private void ShowPrizes()
        {
            if (isSkipped)
            {
                return;
            }

            var index = m_GridData.freeplaysData.plays.ToList().IndexOf(m_CurrentPlay);
            for (var i = 0; i < grid.Slots.Count; i++)
            {
                var y = Mathf.FloorToInt(i / 5.0f);
                var x = i % 5;
                var value = m_FreeplaysData.prizes[index][x][y];
                var currentSlot = grid.Slots[i] as FG2Slot_GridSlot;
                if (currentSlot.Symbol == SymbolType.Z && value != 0)
                {
                    currentSlot.ShowPrize(value);
                }
                else
                {
                    currentSlot.ShowPrize(0);
                }
            }
        }

        /// <summary>
        /// Leaves K symbols at full colour and tints every other slot, so coins stand out during
        /// the spins.
        /// </summary>
        private void DarkenSlots()
        {
            if (isSkipped)
            {
                return;
            }

            foreach (AbstractGridSlot slot in grid.Slots)
            {
                FG2Slot_GridSlot currentSlot = slot as FG2Slot_GridSlot;
                currentSlot.SetDarkColor(currentSlot.Symbol == SymbolType.K ? Color.white : darkenedColorInCollector);
            }
        }

        /// <summary>
        /// Jumps straight to the final result. It stops the main routine, turns every T in the last
        /// play into Z and shows each Z cell's prize as grey text on its overlay coin. It then sets
        /// the grid and info panel to their final values and starts EndRoutine.
        /// </summary>
        protected override void Skip()
        {
            skipButton.Disabled = true;
            isSkipped = true;
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }
            StopCoroutine(CollectorPickRoutine());

            // lastSymbols refers to the last play's own array, so the T to Z rewrite below also
            // changes the stored play data.
            var lastSymbols = m_GridData.freeplaysData.plays[m_GridData.freeplaysData.PlaysCount - 1].symbols;
            for (var i = 0; i < lastSymbols.Length; i++)
            {
                if (lastSymbols[i] == SymbolType.T)
                {
                    lastSymbols[i] = SymbolType.Z;
                }
            }

            foreach (FG2Slot_CollectorCoinItem coin in allGridCoinsList)
            {
                coin.SetAlpha(0);
            }

            for (var i = 0; i < lastSymbols.Length; i++)
            {
                if (lastSymbols[i] == SymbolType.Z)
                {
                    var x = i % 5;
                    var y = Mathf.FloorToInt(i / 5.0f);
                    var coinGeneratedValue = 0;
                    // Keeps the prize from the latest play that gave this cell a nonzero value;
                    // with prizes 0, 20, 0 across three plays, the coin shows 20.
                    for (int j = 0; j < m_GridData.freeplaysData.PlaysCount; j++)
                    {
                        if (m_FreeplaysData.prizes[j][x][y] != 0)
                        {
                            coinGeneratedValue = m_FreeplaysData.prizes[j][x][y];
                        }
                    }

                    // Cells with no prize in any play keep their overlay hidden.
                    if (coinGeneratedValue > 0)
                    {
                        allGridCoinsList[i].SetAlpha(1f);
                        allGridCoinsList[i].ShowGreyTextOnly(coinGeneratedValue);
                    }
                }
            }

            grid.SetRevealToEndState(lastSymbols, null);
            gameController.ChangeWager(0);
            infoPanel.SetPlay(CurrentTotalPlays);
            infoPanel.SetTotalWin(m_GridData.totalPrize);
            (endPopup as FG2Slot_EndPopupEagleFishing).SetValue(prize);
            StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// Restores the base game. After the end popup finishes, slots and overlay coins fade out
        /// together. The grid goes back to the symbols snapshotted in Setup and the cached grid
        /// data, slot tint and prize labels are cleared, and the bonus end events fire.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            grid.ChangeRevealCurves(true);
            yield return WaitForSecondsCustom.Get(0.5f, true);

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();

            var fadeTime = 0.5f;
            // The slot index also selects the overlay coin, so both lists must line up.
            for (var i = 0; i < grid.Slots.Count; i++)
            {
                (grid.Slots[i] as FG2Slot_GridSlot).FadeOut(fadeTime);
                allGridCoinsList[i].FadeOut(fadeTime);
            }

            // Waits slightly longer than the fade, so symbols are swapped only after it completes.
            yield return WaitForSecondsCustom.Get(fadeTime + 0.05f, true);
            grid.SetRevealToEndState(InitialPlaySymbols.ToArray(), null);
            grid.SetCurrentData(m_GridData);
            grid.PlayIdleBreakerForAll();

            foreach (AbstractGridSlot slot in grid.Slots)
            {
                (slot as FG2Slot_GridSlot).SetDarkColor(Color.white);
                (slot as FG2Slot_GridSlot).ShowPrize(0);
            }

            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent();

            // base.Skip calls the base class method rather than the override above, so this
            // class's skip logic is not run again.
            base.Skip();
            gameController.ChangeWager(0);
        }

        /// <summary>
        /// Hides the running prize text and writes the final prize into the win field.
        /// </summary>
        private void UpdateWinFieldText()
        {
            totalPrizeValueText.text = string.Empty;
            totalPrizeValueText.gameObject.SetActive(false);
            winFieldText.text = PulltabsUtility.FormatCash(prize);
        }

        /// <summary>
        /// Waits one frame before turning on bonus rendering.
        /// </summary>
        protected override IEnumerator TransitionInRoutineInternal()
        {
            yield return null;
            SetBonusRendering(true);
        }

        /// <summary>
        /// Unsubscribes itself so it handles one stop per subscription, then turns bonus rendering
        /// off.
        /// </summary>
        private void OnDirectorStopped(PlayableDirector director)
        {
            director.stopped -= OnDirectorStopped;
            SetBonusRendering(false);
        }

        /// <summary>
        /// Shows the end popup with fireworks and waits for the popup's routine, which EndRoutine
        /// awaits before fading.
        /// </summary>
        protected override IEnumerator TransitionOutRoutineInternal()
        {
            RoutineCancelToken endPopupHandle = endPopup.Show();
            endFireworksVFX.Play();
            yield return endPopupHandle.routine;
        }

        /// <summary>
        /// Builds a random order of PRIZE and LEVELUP entries over five rounds. Round 0 adds a
        /// prize, each later round adds up to two entries in a coin-flip order, and each add is
        /// skipped once its count runs out, so at most nine entries come out. With 5 prizes and 0
        /// level-ups, as GeneratePicks calls it, the result is always five PRIZE entries.
        /// </summary>
        private List<COIN_TYPE> GenerateCoinTypeSequence(int prizeCount, int levelUpCount)
        {
            var prizeCountValue = prizeCount;
            var levelUpCountValue = levelUpCount;

            var coinTypeSequence = new List<COIN_TYPE>();
            void AddLevelUp()
            {
                if (levelUpCountValue <= 0)
                {
                    return;
                }

                coinTypeSequence.Add(COIN_TYPE.LEVELUP);
                levelUpCountValue--;
            }

            void AddPrize()
            {
                if (prizeCountValue <= 0)
                {
                    return;
                }

                coinTypeSequence.Add(COIN_TYPE.PRIZE);
                prizeCountValue--;
            }

            for (var orderIndex = 0; orderIndex < 5; orderIndex++)
            {
                if (orderIndex == 0)
                {
                    AddPrize();
                }
                else if (Random.Range(0, 2) == 0)
                {
                    if (levelUpCountValue > 0)
                    {
                        AddLevelUp();
                    }
                    AddPrize();
                }
                else
                {
                    if (prizeCountValue > 0)
                    {
                        AddPrize();
                    }
                    AddLevelUp();
                }
            }

            return coinTypeSequence;
        }

        /// <summary>
        /// Turns the sequence into picks: a LEVELUP becomes a zero pick, and each PRIZE takes the
        /// next value from the front of splitValueList together with the number of LEVELUP entries
        /// after it. For PRIZE, LEVELUP, PRIZE and values 10, 20, it appends (10, 1), (0, 0), (20,
        /// 0). The list needs a value for every PRIZE entry, and values are removed as they are
        /// used.
        /// </summary>
        private void SplitCoinValues(List<COIN_TYPE> coinTypeSequence, List<int> splitValueList)
        {
            for (var index = 0; index < coinTypeSequence.Count; index++)
            {
                if (coinTypeSequence[index] == COIN_TYPE.LEVELUP)
                {
                    picks.Add(new FG2Slot_CollectorPickData(0, 0));
                    continue;
                }

                var levelUpsAhead = 0;
                for (var levelUpCheckIndex = index + 1; levelUpCheckIndex < coinTypeSequence.Count; levelUpCheckIndex++)
                {
                    if (coinTypeSequence[levelUpCheckIndex] == COIN_TYPE.LEVELUP)
                    {
                        levelUpsAhead++;
                    }
                }

                picks.Add(new FG2Slot_CollectorPickData(splitValueList[0], levelUpsAhead));
                splitValueList.RemoveAt(0);
            }
        }

        private readonly List<int> splitedValueList = new List<int>();

        /// <summary>
        /// Builds a 35-entry table of display values from the wager, has SplitByWeight split the
        /// prize into five parts, and turns those parts into picks.
        /// </summary>
        protected void GeneratePicks()
        {
            var prizeCount = 5;
            var currentWager = Singleton<AbstractGameController>.Instance.CurrentWager;
            var displayCount = 35;
            var generatedPrizeUpperBoundTable = new int[displayCount];
            var generatedPrizeDrawRatioTable = new int[displayCount];
            var pointer = 3;
            // Walks wager multiples from 3 times the wager upward and keeps only those divisible
            // by 8, which already implies the 2 and 4 checks. The table fills from its last slot
            // back, so larger values land at lower indices. With a wager of 8 every multiple
            // qualifies: 24 goes to index 34, 32 to index 33, and 296 ends at index 0.
            while (displayCount > 0)
            {
                var currentDisplayValue = currentWager * pointer;
                if (currentDisplayValue % 2 == 0 && currentDisplayValue % 4 == 0 && currentDisplayValue % 8 == 0)
                {
                    generatedPrizeUpperBoundTable[displayCount - 1] = currentDisplayValue;
                    // Each kept value gets the same draw ratio of 1.
                    generatedPrizeDrawRatioTable[displayCount - 1] = 1;
                    displayCount--;
                }

                pointer++;
            }

            splitedValueList.Clear();
            splitedValueList.AddRange(PulltabsUtility.SplitByWeight(prize, prizeCount, currentWager,
                generatedPrizeUpperBoundTable, generatedPrizeDrawRatioTable,
                PulltabsUtility.StandardWeightTable5));

            var coinTypeSequence = GenerateCoinTypeSequence(prizeCount, 0);

            SplitCoinValues(coinTypeSequence, splitedValueList);
        }

        /// <summary>
        /// Hides every overlay coin; Setup calls it before the spins start.
        /// </summary>
        private void ResetState()
        {
            foreach (FG2Slot_CollectorCoinItem item in allGridCoinsList)
            {
                item.SetAlpha(0);
            }
        }

        /// <summary>
        /// Reveals the first pick on the last landed coin. It then walks play 0's symbols, and for
        /// each Z cell it shows that cell's first-play prize on the same coin and queues it for
        /// payout, with a one-second pause. Each handled Z is overwritten with E in play 0's data,
        /// so a second pass finds nothing.
        /// </summary>
        private IEnumerator CollectorPickRoutine()
        {
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS, OnHardwareControlEvent);
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS);

            if (isSkipping)
            {
                yield break;
            }

            // Needs at least one pick, which GeneratePicks provides in Setup, and a
            // currentCoinItem set by StartSpins.
            FG2Slot_CollectorPickData currentPick = picks[0];
            picks.RemoveAt(0);
            yield return currentCoinItem.RevealCoin(currentPick);

            for (var idx = 0; idx < m_GridData.freeplaysData.plays[0].symbols.Length; idx++)
            {
                if (isSkipped)
                {
                    break;
                }

                SymbolType symbol = m_GridData.freeplaysData.plays[0].symbols[idx];
                var y = Mathf.FloorToInt(idx / 5.0f);
                var x = idx % 5;
                var value = m_FreeplaysData.prizes[0][x][y];
                if (symbol == SymbolType.Z)
                {
                    coinLandSfx.Play();
                    m_GridData.freeplaysData.plays[0].symbols[idx] = SymbolType.E;
                    currentCoinItem.ShowPrize(value);
                    collectedCoinsPrizePair.Add((currentCoinItem, value));
                    yield return YieldInstructionUtility.RequestWaitForSeconds(1f, true);
                }
            }
        }

        /// <summary>
        /// A value of zero or less doubles the running total and a positive one adds to it: from
        /// 30, a 0 gives 60 and a 15 gives 45. The text is reformatted either way.
        /// </summary>
        private void OnCoinTextMovementEnd(int coinPrizeValue)
        {
            if (coinPrizeValue <= 0)
            {
                totalPrizeValue *= 2;
            }
            else
            {
                totalPrizeValue += coinPrizeValue;
            }

            totalPrizeValueText.text = PulltabsUtility.FormatCash(totalPrizeValue);
        }

        /// <summary>
        /// No event type changes any state here.
        /// </summary>
        private void OnHardwareControlEvent(com.telbeno.cabinet.context.ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_DOWN:
                    break;
            }
        }

        /// <summary>
        /// Selects which divider animation PlayDividersAnimation plays and whether it loops.
        /// </summary>
        private enum TransitionStates
        {
            INTRO,
            OUTRO,
            LOOP
        }
    }
}
