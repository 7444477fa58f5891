/*
 * Runs a hold-and-respin bonus round on a second grid. Setup snapshots the base grid's symbols and
 * prizes, darkens symbols that cannot stick and fills the jackpot labels from the paytable.
 * MainRoutine then shows the bonus grid, clears the area above it, expands the reels and runs
 * StartSpins, which replays each server play, makes newly landed sticking symbols sticky and
 * unlocks an extra row for every five new coins. After the spins, each sticky slot's value flies
 * to a collection point and is added to the total win, and EndRoutine restores the base grid and
 * plays the exit animation for the reached row level. Skip stops the running coroutines and jumps
 * to the final play's state before calling EndRoutine, so the unlock fields shared by spins, skip
 * and end must stay consistent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using _Core._Scripts.Utility;
using DG.Tweening;
using ELNEVIA;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = System.Object;

namespace ELNEVIA
{
    public class ELNEVIA_HnRBonus : ELNEVIA_BonusBase
    {
        [Header("Timing configuration")]
        [SerializeField] private float shrinkSpeed = 0.5f;
        [SerializeField] private float startPrizeStageInterval = 1f;
        [SerializeField] private float levelUpApplyEffectInterval = 1.5f;
        /// <summary>
        /// Delay before MainRoutine starts, and the pause after a spin in which at least one new
        /// coin stuck.
        /// </summary>
        [SerializeField] private float TriggerAnimationWait = 1.25f;

        /// <summary>
        /// Awake stores each meter's starting local position as OnScreenPos, and EmptyAreaAboveGrid
        /// moves meters along x between that position and OffScreenPos.
        /// </summary>
        [SerializeField] private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
        [SerializeField] private List<Transform> persistencePots = new List<Transform>();
        /// <summary>
        /// The first ten entries are the extra-row slots, five per unlockable row. The whole list
        /// is scanned after every spin and again during collection.
        /// </summary>
        [SerializeField] private List<ELNEVIA_GridSlot> allHnRSlots;
        [SerializeField] private ELNEVIA_InfoPanel infoPanel;
        [SerializeField]private TextMeshProUGUI bangUpText;
        [SerializeField] private GameObject[] baseGameObjs;
        [SerializeField] private SymbolType[] symbolsToStick;
        [SerializeField] private List<SymbolType> jackpotSymbols;
        /// <summary>
        /// Entries 0 and 1 show the remaining coin count for the first and second locked rows. The
        /// array length also caps how many rows StartSpins can unlock.
        /// </summary>
        [SerializeField] private TextMeshPro[] requiredCoinsTexts;
        /// <summary>
        /// Matched to jackpotSymbols by index; Setup writes each jackpot's paytable prize into the
        /// entry at the same index.
        /// </summary>
        [SerializeField] private List<TextMeshPro> jackpotTexts;
        
        [Header("Reel Spine Animations")]
        [SerializeField] private AnimationReferenceAsset m_ReelsExpandAnimation;
        [SerializeField] private AnimationReferenceAsset m_ReelsExtendedIdle;
        /// <summary>
        /// Indexed by the new rowUnlockIndex, so entry 0 is the first row's unlock animation.
        /// </summary>
        [SerializeField] private List<AnimationReferenceAsset> rowUnlockAnims;
        /// <summary>
        /// Indexed by the number of unlocked rows, so entry 0 is the loop with no extra rows open.
        /// UnlockRow reads index rowUnlockIndex+1 and Skip reads the computed row count.
        /// </summary>
        [SerializeField] private List<AnimationReferenceAsset> rowUnlockedStaticAnims;
        /// <summary>
        /// The three exit animations back to the base reels, chosen in EndRoutine by
        /// m_currentTransitionState.
        /// </summary>
        [SerializeField] private AnimationReferenceAsset lvl0UnlockedToBaseAnim;
        [SerializeField] private AnimationReferenceAsset lvl1UnlockedToBaseAnim;
        [SerializeField] private AnimationReferenceAsset lvl2UnlockedToBaseAnim;
        [SerializeField] private AnimationReferenceAsset baseIdleAnim;

        /// <summary>
        /// Added once per unlocked row to maskResetScale, so the mask grows in step with the rows
        /// that are opened.
        /// </summary>
        [SerializeField] private Vector3 maskSizesOffset;
        [SerializeField] private Transform maskParent;
        
        [SerializeField] private Transform WinTextAnchor;
        [SerializeField] private float moveTextDuration;
        
        [SerializeField] private Vector3 bangUpTextOffset;
        [SerializeField] private Vector3 maskResetScale;

        [SerializeField] private AnimationCurve bangUpMoveCurve;
        
        [Header("SFX")]
        [SerializeField] private CustomAudioClip coinToReelSfx;
        [SerializeField] private CustomAudioClip coinLandSfx;
        [SerializeField] private CustomAudioClip winCollectionSfx;
        [SerializeField] private CustomAudioClip rowUnlockCustomAudioClip;
        [SerializeField] private List<CustomAudioClip> reelsExtendCustomAudioClip;
        
        /// <summary>
        /// World position that the bang-up text tweens to when a slot's value is collected.
        /// </summary>
        [SerializeField] private UnityEngine.Transform coinValueFlyEndPos;

        public ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();

        /// <summary>
        /// Slots already counted as sticky coins. Checking against this list stops a coin that
        /// stays on the grid from being counted again on later spins.
        /// </summary>
        private List<ELNEVIA_GridSlotBase> m_stickyCoin = new List<ELNEVIA_GridSlotBase>();

        /// <summary>
        /// Only used for the "n OF total" text; Setup sets it to 3.
        /// </summary>
        private int CurrentTotalPlays=3;
        private int totalPrizeValue = 0;
        private bool isSkipping = false;
        private AbstractGridData m_CurrentPlay = null;
        private ELNEVIA_FreeplaysData m_FreeplaysData;
        private int currentPlayCount = 0;
        private int currentWinValue = 0;
        /// <summary>
        /// Base-grid symbol and prize pairs in slot order. SetMainGrid restores them by index when
        /// the bonus ends.
        /// </summary>
        private List<(SymbolType, int)> initialPlaySymbols = new List<(SymbolType, int)>();
        private List<ELNEVIA_GridSlot> extraRowSlots = new List<ELNEVIA_GridSlot>();

        /// <summary>
        /// Decremented once per new coin. When it reaches zero or below, a row unlocks and five is
        /// added back, so any surplus carries over. Example: from 5, seven coins in one spin give
        /// -2; after the unlock it becomes 3.
        /// </summary>
        private int m_currentRequiredCoinsToUnlock = 5;
        /// <summary>
        /// Set to -1 in Setup to mean no row is unlocked yet. UnlockRow increments it before use,
        /// so the first unlock uses index 0.
        /// </summary>
        private int rowUnlockIndex = 0;
        
        

        private const int REQUIRED_COINS_TO_UNLOCK = 5;
        private const string DEFAULT_LAYER_NAME = "Default";
        private const int FRONT_LAYER_ORDER = 50;
        private const int DEFAULT_LAYER_ORDER = 5;
        /// <summary>
        /// Keeps extra-row slots behind the reel art until their row is unlocked.
        /// </summary>
        private const int BACK_LAYER_ORDER = -100;
        private const float BANG_UP_SCALE = 2;
        
        [SerializeField]private ELNEVIA_HnRGrid grid;
        [SerializeField]private ELNEVIA_Grid baseGrid;
        private int baseCoinsLanded = 0;

        [Header("FG Specific")] [SerializeField]
        private ELNEVIA_LeprechaunCharacterBehaviour m_Character;

        private WaitUntil m_WaitUntilLogoVideoPlayFinishes;

        private Coroutine spinsCoroutine;
        private Coroutine unlockRowCoroutine;

        /// <summary>
        /// Raised by one on each unlock and, being equal to the unlocked row count, selects the
        /// exit animation in EndRoutine.
        /// </summary>
        private TransitionStates m_currentTransitionState;

        private SkeletonAnimation GridSkeleton => gameController.ReelsBG;

        private Dictionary<TransitionStates, AnimationReferenceAsset> transistionAnimPair = new Dictionary<TransitionStates, AnimationReferenceAsset>();


        #region HnR additions

        
        public SymbolType[] SymbolsToStick => symbolsToStick;
        public GenericButton SkipButton => m_SkipButton;
        
        public List<ELNEVIA_GridSlotBase> StickyCoin => m_stickyCoin;
        
        #endregion HnR additions
        
        
        /// <summary>
        /// Builds the exit animation map, records the meters' on-screen positions and takes the
        /// first ten HnR slots as extra rows, sending them to the back. GetRange throws if
        /// allHnRSlots holds fewer than ten slots.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            bangUpText.gameObject.SetActive(false);
            transistionAnimPair = new Dictionary<TransitionStates, AnimationReferenceAsset>()
            {
                {TransitionStates.LVL_0_UNLOCKED, lvl0UnlockedToBaseAnim},
                {TransitionStates.LVL_1_UNLOCKED, lvl1UnlockedToBaseAnim},
                {TransitionStates.LVL_2_UNLOCKED, lvl2UnlockedToBaseAnim}
            };
            m_WinMeters.ForEach(x=> x.OnScreenPos = x.Obj.localPosition);
            extraRowSlots.AddRange(allHnRSlots.GetRange(0,10));
            foreach (var gridSlot in extraRowSlots)
            {
                gridSlot.SetSortingOrder(BACK_LAYER_ORDER);
            }
        }

        protected override void Start()
        {
            base.Start();
            // Moves the meters to their off-screen positions and restores the pots to full scale
            // for the base game layout.
            StartCoroutine( EmptyAreaAboveGrid(false));
        }

        public override void Setup()
        {
            base.Setup();
            totalPrizeValue = 0;
            isSkipping = false;
            foreach (var allHnRSlot in allHnRSlots)
            {
                allHnRSlot.SetJackpot(SymbolType.NONE);
            }
            bangUpText.gameObject.SetActive(false);
            infoPanel.gameObject.SetActive(true);
            infoPanel.SetTotalWin(0);
            infoPanel.SetCash(totalPrizeValue); 
            m_currentTransitionState = TransitionStates.LVL_0_UNLOCKED;
            SkipButton.Disabled = true;
            m_FreeplaysData = m_GridData.freeplaysData as ELNEVIA_FreeplaysData;
            currentWinValue = 0;
            currentPlayCount = 0;
            // Setting -1 makes the first unlock target row 0 and lets StartSpins compute
            // currentRow as 0.
            rowUnlockIndex = -1;
            m_currentRequiredCoinsToUnlock = REQUIRED_COINS_TO_UNLOCK;

            SetPlayCount();
            CurrentTotalPlays = 3;
            infoPanel.SetTotalPlays(CurrentTotalPlays);
            m_stickyCoin.Clear();
            initialPlaySymbols.Clear();
            baseCoinsLanded = 0;
            requiredCoinsTexts[0].text = string.Empty;
            requiredCoinsTexts[1].text = string.Empty;
            //fill initial play symbols with symbols from main grid
            foreach (ELNEVIA_GridSlot gridSlot in baseGrid.slotsList)
            {
                initialPlaySymbols.Add((gridSlot.Symbol, gridSlot.SlotPrize));
                if (gridSlot.SlotPrize > 0)
                {
                    baseCoinsLanded++;
                    gridSlot.SetSortingOrder(FRONT_LAYER_ORDER);
                    gridSlot.SetLayer(DEFAULT_LAYER_NAME);
                    gridSlot.Trigger();
                }
                
                    // Any symbol outside symbolsToStick is darkened, whether or not it carries a
                    // prize.
                    if (!symbolsToStick.Contains(gridSlot.Symbol))
                    {
                        gridSlot.Darken(true, false);
                    }
                    
                
            }
            
            // Looks up each jackpot symbol's paytable entry with the arguments true and 3. A label
            // is left unchanged when no entry is found, and jackpotTexts must be at least as long
            // as jackpotSymbols.
            for (var index = 0; index < jackpotSymbols.Count; index++)
            {
                var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable()
                    .GetPaytableElement(jackpotSymbols[index], true, 3);
                if(paytableElement!=null)
                {
                    jackpotTexts[index].text= paytableElement.prize.FormatCash();
                }
            }
        }

        protected override IEnumerator MainRoutine()
        {
            yield return WaitForSecondsCustom.Get(TriggerAnimationWait, true, false);
            
            grid.gameObject.SetActive(true);
            // The bonus grid starts from the first play's layout, so StartSpins begins at play
            // index 1.
            grid.SetGridEqualToFirstSpin(m_FreeplaysData);
            
            // Extra-row slots are focused but kept at the back order until their row unlocks.
            foreach (var extraRowSlot in extraRowSlots)
            {
                extraRowSlot.SetFocused(true);
                extraRowSlot.SetSortingOrder(BACK_LAYER_ORDER);
            }
            yield return StartCoroutine(EmptyAreaAboveGrid(true));
            
            yield return StartCoroutine(ExpandReelsAnimation());
            
           
            // The skip button is enabled only while the spins coroutine runs.
            SkipButton.Disabled = false;
            spinsCoroutine = StartCoroutine(StartSpins());
            yield return spinsCoroutine;
            SkipButton.Disabled = true;
            
            int winPrize = 0;

            bangUpText.gameObject.SetActive(true);
            // Collects each sticky slot in list order. A slot whose jackpot type is a sticking
            // symbol pays that symbol's paytable prize instead of its own SlotPrize. Each value is
            // shown, flown to the collection point and added to the total before the next slot
            // starts.
            for (var index = 0; index < allHnRSlots.Count; index++)
            {
                var extraSlot = allHnRSlots[index];
                int slotPrize = extraSlot.SlotPrize;
                if (symbolsToStick.Contains(extraSlot.Symbol))
                {
                    
                    if (!symbolsToStick.Contains(extraSlot.JackpotType))
                    {
                        bangUpText.text = slotPrize.FormatCash();
                    }
                    else
                    {
                        var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(extraSlot.JackpotType, true, 3);
                        if(paytableElement!=null)
                        {
                            bangUpText.text=paytableElement.prize.FormatCash();
                            slotPrize = paytableElement.prize;
                        } 
                    }
                    
                    bangUpText.transform.localScale = Vector3.one;
                    // Clears the slot's prize display while its value flies off as the bang-up
                    // text.
                    extraSlot.ShowPrize(0);
                    extraSlot.SetFocused(false);
                    winCollectionSfx.Play();
                    // The scale tween grows the text to double size over half the move time and
                    // shrinks it back over the other half. Only the move tween is awaited.
                    bangUpText.transform.DOScale(BANG_UP_SCALE, moveTextDuration*0.5f)
                        .OnComplete(() => bangUpText.transform.DOScale(1f, moveTextDuration*0.5f));
                    var textMove = bangUpText.transform.DOMove(coinValueFlyEndPos.position, moveTextDuration);
                    textMove.SetEase(bangUpMoveCurve);
                   yield return textMove.WaitForCompletion();

                    bangUpText.text = string.Empty;
                    winPrize += slotPrize;
                    infoPanel.SetTotalWin(winPrize);
                    yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true, false);
                }
            }

            bangUpText.gameObject.SetActive(false);
            
            grid.ChangeRevealCurves(false);
            
            yield return WaitForSecondsCustom.Get(startPrizeStageInterval, true, false);

            UpdateWinFieldText();

            // Cleared before EndRoutine starts, since this routine is finishing by itself.
            bonusMainCoroutine = null;
            StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// With true, moves the meters to their recorded positions, shrinks the pots to zero and
        /// hides the base objects. With false, moves the meters off-screen and regrows the pots,
        /// while EndRoutine reactivates the base objects. The tweens are not awaited; the routine
        /// yields a single frame.
        /// </summary>
        IEnumerator EmptyAreaAboveGrid(bool empty)
        {
            if (empty)
            {
                m_WinMeters.ForEach(x=> x.Obj.DOLocalMoveX(x.OnScreenPos.x, 1));
                persistencePots.ForEach(x=> x.DOScale(Vector3.zero, shrinkSpeed));
                foreach (var obj in baseGameObjs)
                {
                    obj.SetActive(false);
                }
            }
            else
            {
                m_WinMeters.ForEach(x=> x.Obj.DOLocalMoveX(x.OffScreenPos.x, 1));
                persistencePots.ForEach(x=> x.DOScale(Vector3.one, shrinkSpeed));
               
            }

            yield return null;
        }

        /// <summary>
        /// Plays the expand animation once from a cleared state, resets the mask scale and starts
        /// the first extend sound. The second sound is scheduled to follow after the first clip's
        /// length. Once the animation completes, it shows the coins needed for each row (5, then 10
        /// in total) and loops the extended idle animation.
        /// </summary>
        IEnumerator ExpandReelsAnimation()
        {
            GridSkeleton.ClearState();
            GridSkeleton.state.SetEmptyAnimation(0, 0);
            GridSkeleton.state.SetAnimation(0,m_ReelsExpandAnimation, false);
            maskParent.transform.localScale = maskResetScale;
            
            reelsExtendCustomAudioClip[0].Play();
            Invoke("PlayExtendedReelAudio",reelsExtendCustomAudioClip[0].audioClip.length);
            yield return new WaitForSpineAnimationComplete(GridSkeleton.state.GetCurrent(0));
            requiredCoinsTexts[0].text = "5";
            requiredCoinsTexts[1].text = "10";
            
            GridSkeleton.ClearState();
            GridSkeleton.state.SetAnimation(0, m_ReelsExtendedIdle, true);
        }


        /// <summary>
        /// Replays every server play after the first and waits for the grid's reveal-ended event,
        /// which clears the local spinning flag, before examining the result.
        /// </summary>
        IEnumerator StartSpins()
        {
            bool spinning = false;

            grid.OnRevealSymbolsInEndedEvent -= () => spinning = false;
            grid.OnRevealSymbolsInEndedEvent += () => spinning = false;
            
            spinning = true;
            for (int i = 1; i < m_GridData.freeplaysData.PlaysCount; i++)
            {
               
                m_CurrentPlay = m_GridData.freeplaysData.plays[i];
                var prize = m_FreeplaysData.prizes[i];
                grid.PlayWithData(m_CurrentPlay);

                spinning = true;
                if (i != 0)
                {
                    currentPlayCount++;
                    SetPlayCount();
                }

                yield return new WaitUntil(() =>!spinning);

                Singleton<AbstractGameController>.Instance.TakeGameRecall($"Reveal Ended{currentPlayCount}");
                bool symbolsToStickMatched = false;
                // A slot counts as a new coin when it shows a sticking symbol and is not yet in
                // m_stickyCoin.
                for (int index = 0; index < allHnRSlots.Count; index++)
                {
                    var extraSlot = allHnRSlots[index];
                    if (symbolsToStick.Contains(extraSlot.Symbol) && !m_stickyCoin.Contains(extraSlot))
                    {
                        coinLandSfx.Play();
                        m_currentRequiredCoinsToUnlock--;

                        // Example: with no rows unlocked, currentRow is 0. After two coins the
                        // remaining count is 3, so the labels read 3 and 8, the second label
                        // adding the next row's five.
                        int currentRow = rowUnlockIndex + 1;
                        if (currentRow == 0)
                        {
                            requiredCoinsTexts[0].text = m_currentRequiredCoinsToUnlock.ToString();
                            requiredCoinsTexts[1].text = (m_currentRequiredCoinsToUnlock+REQUIRED_COINS_TO_UNLOCK).ToString();
                        }else if (currentRow == 1)
                        {
                            requiredCoinsTexts[0].text = string.Empty;
                            requiredCoinsTexts[1].text =  m_currentRequiredCoinsToUnlock.ToString();
                        }
                        m_stickyCoin.Add(extraSlot);
                        extraSlot.Trigger();
                        // Jackpot symbols record their type on the slot, and the collection loop
                        // later uses it to pay the paytable prize.
                        if (jackpotSymbols.Contains(extraSlot.Symbol))
                        {
                            extraSlot.SetJackpot(extraSlot.Symbol);
                        }
                 
                        Singleton<AbstractGameController>.Instance.TakeGameRecall($"Coin Collected {m_stickyCoin.Count}");
                    
                        
                        extraSlot.SetSortingOrder(FRONT_LAYER_ORDER);
                        extraSlot.SetSlotColor(Color.white);
                        // Each new coin resets the play counter to zero.
                        currentPlayCount = 0;
                        SetPlayCount();
                        symbolsToStickMatched = true;
                    }
                }

                // At most one row unlocks per spin, and only while a label exists for the next
                // row. With two labels, this path can unlock two rows.
                if ((m_currentRequiredCoinsToUnlock <= 0)&&requiredCoinsTexts.Length>rowUnlockIndex+1)
                {
                    unlockRowCoroutine = StartCoroutine(UnlockRow(requiredCoinsTexts[rowUnlockIndex+1]));
                    yield return unlockRowCoroutine;
                    m_currentRequiredCoinsToUnlock += REQUIRED_COINS_TO_UNLOCK;
                }

                if (symbolsToStickMatched)
                {
                    yield return YieldInstructionUtility.RequestWaitForSeconds(TriggerAnimationWait, true, false);
                }
                else
                {
                    yield return YieldInstructionUtility.RequestWaitForSeconds(shrinkSpeed, true, false);
                }
               
            }
        }

        /// <summary>
        /// Updates the panel's play number and raises OnPlaysUpdated with text such as "1 OF 3".
        /// </summary>
        void SetPlayCount()
        {
            infoPanel.SetPlay(currentPlayCount);
             string playsText = currentPlayCount.ToString() + " OF " + CurrentTotalPlays.ToString();
            
            OnPlaysUpdated?.Invoke(playsText);
        }

        /// <summary>
        /// Does nothing once every unlock animation has played. Otherwise it advances the row and
        /// transition state, plays the unlock animation and sound, clears the row's label and waits
        /// for the animation to finish. It then brings the row's five slots to the front (row 0
        /// uses slots 0 to 4, row 1 uses slots 5 to 9), grows the mask and loops the matching
        /// static animation.
        /// </summary>
        IEnumerator UnlockRow(TextMeshPro currentRowRequiredCoinsText)
        {
            if (rowUnlockIndex >= rowUnlockAnims.Count)
            {
                yield break;
            }
            rowUnlockIndex++;
            m_currentTransitionState += 1; //setting current transition state 
            GridSkeleton.ClearState();
            GridSkeleton.state.SetAnimation(0,rowUnlockAnims[rowUnlockIndex],false);
            rowUnlockCustomAudioClip.Play();
            currentRowRequiredCoinsText.SetText(string.Empty);
            yield return new WaitForSpineAnimationComplete(GridSkeleton.state.GetCurrent(0));
            Singleton<AbstractGameController>.Instance.TakeGameRecall($"Row Unlocked {rowUnlockIndex}",0.5f);
           
            for (var index = 0; index < 5; index++)
            {
                var slot = 5 * rowUnlockIndex + index;
                extraRowSlots[slot].SetSortingOrder(FRONT_LAYER_ORDER);
            }

            maskParent.DOScale(maskResetScale + maskSizesOffset * (rowUnlockIndex+1), 0.15f);
            GridSkeleton.ClearState();
            GridSkeleton.state.SetAnimation(0,rowUnlockedStaticAnims[rowUnlockIndex+1],true);
        }

        void PlayExtendedReelAudio()
        {
            reelsExtendCustomAudioClip[1].Play();
        }
        
       

        #region HnR_Additions

        /// <summary>
        /// Stops the main, spins and unlock coroutines, then rebuilds the final state directly. The
        /// symbols come from the last play, and the prizes from the last play that carries symbol
        /// values; if no play carries them, the prizes stay 25 zeros.
        /// </summary>
        protected override void Skip()
        {
            
            SkipButton.Disabled = true;
            isSkipping = true;
            StopCoroutine(bonusMainCoroutine);
            if (spinsCoroutine != null)
            {
                StopCoroutine(spinsCoroutine);
            }
            if (unlockRowCoroutine != null)
            {
                StopCoroutine(unlockRowCoroutine);
            }
            SymbolType[] symbols = m_GridData.freeplaysData.plays[m_GridData.freeplaysData.PlaysCount-1].symbols;
            int[] prizes = new int[25];
            foreach (var play in m_GridData.freeplaysData.plays)
            {
                if (play.hasSymbolValues)
                {
                    prizes = play.symbolValues;
                }
            }
           
            int count = 0;
            foreach (var prize in prizes)
            {
                if (prize > 0)
                {
                    count++;
                }
            }

            // Example: 18 positive prizes with 6 landed in the base game leave 12 new coins, and
            // 12 / 5 gives 2 unlocked rows.
            count = count - baseCoinsLanded;
            int unlockedRows = count / REQUIRED_COINS_TO_UNLOCK;
            
            // Capped at the last static animation, so unlockedRows also indexes
            // rowUnlockedStaticAnims, the mask offset and the transition state safely.
            if (unlockedRows >= rowUnlockedStaticAnims.Count)
            {
                unlockedRows = rowUnlockedStaticAnims.Count - 1;
            }
            GridSkeleton.state.SetAnimation(0,rowUnlockedStaticAnims[unlockedRows],false);
            
            // Opens the first five slots per unlocked row, matching the slot ranges used by
            // UnlockRow.
            for (int i = 0; i < 5*unlockedRows; i++)
            {
                extraRowSlots[i].SetSortingOrder(DEFAULT_LAYER_ORDER);
                extraRowSlots[i].SetLayer(DEFAULT_LAYER_NAME);
            }
            
            // The cast works because the enum values equal the number of unlocked rows.
            m_currentTransitionState = (TransitionStates)unlockedRows;
            maskParent.DOScale(maskResetScale + maskSizesOffset * unlockedRows, 0.15f);
            grid.SetHnRToLastPlay(symbols,prizes, null);
            
            gameController.ChangeWager(0);
            currentPlayCount = CurrentTotalPlays;
            SetPlayCount();
            infoPanel.SetTotalWin(m_GridData.totalPrize);
            requiredCoinsTexts[0].text = string.Empty;
            requiredCoinsTexts[1].text = string.Empty;
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 0.5f);
            StartCoroutine(EndRoutine());
            
            
        }

        /// <summary>
        /// Restores the reel curves, waits, hides the bonus grid and restores the base symbols. It
        /// plays the exit animation for the reached level and, while it runs, sends the extra rows
        /// to the back, clears their prizes and resets the mask. After that it loops the base idle
        /// animation, runs the transition-out and raises the end events.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            grid.ChangeRevealCurves(true);
            
            SkipButton.Disabled = true;
           
            yield return WaitForSecondsCustom.Get(2f, true, false);
            grid.gameObject.SetActive(false);
            
            //reseting main reels to start
            SetMainGrid();
            requiredCoinsTexts[0].text = string.Empty;
            requiredCoinsTexts[1].text = string.Empty;
           
            
            // m_currentTransitionState must be one of the map's three keys, or the lookup throws.
            GridSkeleton.state.SetAnimation(0,transistionAnimPair[m_currentTransitionState],false);
            yield return WaitForSecondsCustom.Get(0.5f, true, false);
            foreach (var slot in extraRowSlots)
            {
                slot.SetSortingOrder( BACK_LAYER_ORDER);
                slot.ShowPrize(0);
            }
            maskParent.transform.localScale = Vector3.one;
            
            yield return new WaitForSpineAnimationComplete(GridSkeleton.state.GetCurrent(0));
            GridSkeleton.ClearState();
            GridSkeleton.state.SetEmptyAnimation(0,0);
            StartCoroutine(EmptyAreaAboveGrid(false));
            GridSkeleton.state.SetAnimation(0,baseIdleAnim, true);
            BonusBase.logger.PLAYER_DEBUG(GameLogCategory.BONUS, "Start OUT Transition");

            //rendering related stuff
            InvokeOnTransitionOutStartEvent();
            infoPanel.gameObject.SetActive(false);
            yield return TransitionOutRoutineInternal();
            bangUpText.gameObject.SetActive(false);
            baseGrid.PlayIdleBreakerForAll();
            foreach (var obj in baseGameObjs)
            {
                obj.SetActive(true);
            }
            InvokeOnTransitionOutEndEvent();

            //fresh notification as default for when the bonus ends after scatter
            InvokeOnBonusEndedEvent(true);
            base.Skip();
            gameController.ChangeWager(0);
            bonusParentScene.gameObject.SetActive(false);

        }

        /// <summary>
        /// Restores each base slot's symbol and prize highlight by index. This relies on
        /// baseGrid.slotsList keeping the order and count it had in Setup.
        /// </summary>
        private void SetMainGrid()
        {
            for (int i = 0; i < initialPlaySymbols.Count; i++)
            {
                var slot = baseGrid.slotsList[i] as ELNEVIA_GridSlot;
               slot.SetSymbol(initialPlaySymbols[i].Item1);
               slot.HighlightSlot(initialPlaySymbols[i].Item2);
                
                slot.SetFocused(false, false);
                
                
            }
            baseGrid.ResetSortingOrder();
        }

        private void UpdateWinFieldText()
        {
            infoPanel.SetTotalWin(prize);
        }

        protected override IEnumerator TransitionInRoutineInternal()
        {
            yield return null;
            SetBonusRendering(true);
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            SetBonusRendering(false);
            yield return null;
        }

        /// <summary>
        /// A value of zero or less doubles the running cash, and a positive value is added.
        /// Example: with 100 in total, 0 gives 200 and 30 gives 130.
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
            
            infoPanel.SetCash(totalPrizeValue);
        }
        
        void OnHardwareControlEvent(com.telbeno.cabinet.context.ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case com.telbeno.cabinet.context.ControlEventType.COIN_OUT_COMPLETE:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Each value equals the number of unlocked rows, so Skip casts the row count directly and
        /// UnlockRow adds one per unlock.
        /// </summary>
        private enum TransitionStates
        {
            LVL_0_UNLOCKED = 0,
            LVL_1_UNLOCKED = 1,
            LVL_2_UNLOCKED = 2,
        }
    }
}
