/*
 * Runs a coin-collector bonus round: the player picks one collector coin, then a prepared series
 * of free plays is spun on the grid, and each coin that lands is recorded with its prize and flown
 * into the win total. Setup must run first, because it builds the pick data, rebuilds the list of
 * pickable coins, hides the grid coins and snapshots the grid's symbols. MainRoutine then sends
 * the coins out and waits in CollectorPickRoutine until OnCoinSelected clears waitingPick; the
 * pick can come from a click, from autoplay or from the hardware PLAY button. After the pick,
 * MainRoutine steps through the plays. Prizes come from deFreeplaysData.prizes, indexed by play,
 * then column (index % 5), then row (index / 5). Skip jumps to the final play's end state, and
 * both paths finish in EndRoutine, which restores the snapshot and fires the end events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using DG.Tweening;
using Games.DE._Scripts;
using NaughtyAttributes;
using ScriptsSharedByGames.Utils;
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace DoubleEagle
{
   public class DE_CollectorBonus : DE_BonusBase
   {
      [Header("Timing configuration")]
      [SerializeField]
      private float singleCollectInterval = 0.7f;
      [SerializeField]
      private float flipCoinWaitTime = 1f;
      [SerializeField]
      private float tossAllSingleCoinInterval = 1.5f;
      [SerializeField]
      private float startPrizeStageInterval = 1f;
      [SerializeField]
      private float levelUpApplyEffectInterval = 1.5f;
      [SerializeField]
      private float levelUpSingleCoinInterval = 1f;

      /// <summary>
      /// Coins that hardware cycling and the random pick choose from; Setup refills it from
      /// coinItemList and OnCoinSelected clears it once a coin is chosen.
      /// </summary>
      [SerializeField]
      private List<DE_CollectorCoinItem> availableCoinItemList;
      /// <summary>
      /// The collector coins; OnCoinSelected uses a coin's index field as the grid slot index it
      /// maps to, and Awake and OnDestroy subscribe and unsubscribe OnCoinSelected on each one.
      /// </summary>
      [SerializeField]
      private List<DE_CollectorCoinItem> coinItemList;
      /// <summary>
      /// One coin per grid slot, read with the same index as grid.Slots, so it needs at least as
      /// many entries as the grid has slots.
      /// </summary>
      [SerializeField]
      private List<DE_CollectorCoinItem> allGridCoinsList;
      [SerializeField]
      private DE_ExtendedPlaysInfoPanel infoPanel;
      [SerializeField]
      private Transform totalPrizeTransform;
      [SerializeField]
      private TMP_Text totalPrizeValueText;

      [SerializeField]
      private TMP_Text prompterMessage;
      [SerializeField]
      private Sprite coinDefaultSprite;
      [SerializeField]
      private Color darkenedColorInCollector;
      /// <summary>
      /// Teleprompter text saved in Setup and put back by TransitionOutRoutineInternal.
      /// </summary>
      private string oldMessage;

      [Header("Info bar")]
      [SerializeField]
      private TMP_Text winFieldText;
      [SerializeField]
      private TMP_Text cashText;

      [Header("Buttom configuration")]
      [SerializeField]
      private GenericButton tossAllButton;

      [Header("Transition Configuration")]
      [SerializeField]
      private PlayableDirector gridInDirector;
      [SerializeField]
      private PlayableDirector gridOutDirector;

      [Header("LevelUP Configuration")]
      [SerializeField]
      private List<LevelUpData> levelUpDataList;

      [Header("SFX")]
      [SerializeField]
      private CustomAudioClip coinToReelSfx;
      [SerializeField]
      private CustomAudioClip coinSelectionSfx;
      [SerializeField]
      private CustomAudioClip coinLandSfx;
      [SerializeField]
      private CustomAudioClip winCollectionSfx;

      [Header("VFX Configuration")]
      [SerializeField]
      private ParticleSystem endFireworksVFX;
      [SerializeField]
      private Transform coinValueFlyEndPos;

      /// <summary>
      /// Running total shown in totalPrizeValueText by OnCoinTextMovementEnd; Setup sets it to
      /// zero.
      /// </summary>
      private int totalPrizeValue;

      private DE_CollectorCoinItem currentCoinItem;
      /// <summary>
      /// Pick results built by GeneratePicks; CollectorPickRoutine takes the first entry.
      /// </summary>
      private List<DE_CollectorPickData> picks;

      public event Action OnCollectorPickStartEvent;
      public event Action<bool> OnWaitingForPickEvent;
      public event Action OnCollectorPickEndEvent;
      public event Action OnTossAllCoinsEvent;
      /// <summary>
      /// Raised with the coin's position in coinItemList as each coin is sent back to its start
      /// position.
      /// </summary>
      public event Action<int> OnSingleCoinLeavesCollectorEvent;

      public List<DE_CollectorCoinItem> AvailableCoinPicks => availableCoinItemList;
      public GenericButton TossAllButton => tossAllButton;

      /// <summary>
      /// Uses an as-cast, so it is null when the controller's grid is not a DE_Grid.
      /// </summary>
      private DE_Grid grid => gameController.Grid as DE_Grid;

      /// <summary>
      /// Landed coins with their prizes in landing order: the picked coin first, then the coins
      /// found after each play; MainRoutine pays them out in this order.
      /// </summary>
      private List<(DE_CollectorCoinItem, int)> collectedCoinsPrizePair = new List<(DE_CollectorCoinItem, int)>();
      /// <summary>
      /// Gate that CollectorPickRoutine polls every frame; ResetState sets it, and OnCoinSelected
      /// and Skip clear it.
      /// </summary>
      private bool waitingPick = true;
      private bool waitingPrizeStage = true;
      /// <summary>
      /// Set by Skip and reset by Setup; it makes CollectorPickRoutine stop right after its wait
      /// instead of revealing the pick.
      /// </summary>
      private bool isSkipping;

      private List<DE_CollectorCoinItem> selectedCoinItemList;

      [Header("Hardware Deck Interact")]
      private DE_CollectorCoinItem selectedCoin;
      private int currentCoinIndex = -1;

      /// <summary>
      /// Grid data captured in Setup and handed back to the grid in EndRoutine.
      /// </summary>
      private DE_GridData _gridData;

      private AbstractGridData currentPlay;
      private DE_FreeplaysData deFreeplaysData;

      /// <summary>
      /// Slot indexes that already hold a coin; MainRoutine blanks them in later plays and stops
      /// once the list has as many entries as the grid has slots.
      /// </summary>
      private List<int> coinPositions = new List<int>();
      /// <summary>
      /// Plays since the last coin landed: raised for each play after the first and set back to 0
      /// whenever a coin lands.
      /// </summary>
      private int currentPlayCount;
      private int currentWinValue;
      private int CurrentTotalPlays = 3;
      /// <summary>
      /// Grid symbols from before the bonus, restored by EndRoutine.
      /// </summary>
      private List<SymbolType> InitialPlaySymbols = new List<SymbolType>();

      /// <summary>
      /// Cleared before each play's spin and set again by OnSpinRevealed or Skip;
      /// WaitForSpinToFinish polls it.
      /// </summary>
      private bool spinFinished = true;
      /// <summary>
      /// Prize values from the weighted split in GeneratePicks; SplitCoinValues removes them from
      /// the front as it builds picks.
      /// </summary>
      private List<int> splitedValueList = new List<int>();

      /// <summary>
      /// Prepares a fresh round and must run before MainRoutine: it generates picks from the
      /// current prize and wager, hides the grid coins, rebuilds the pickable list from every
      /// collector coin, and snapshots the grid's symbols for EndRoutine. The play display restarts
      /// at 0 of 3.
      /// </summary>
      public override void Setup()
      {
         base.Setup();

         // Reads this.prize and the current wager at this point and refills picks.
         GeneratePicks();
         totalPrizeValue = 0;
         totalPrizeValueText.text = string.Empty;
         totalPrizeValueText.gameObject.SetActive(false);

         foreach (DE_CollectorCoinItem item in coinItemList)
         {
            item.Enable = true;
         }

         isSkipping = false;

         // Saved before clearing so that the transition out can restore the teleprompter.
         oldMessage = prompterMessage.text;
         prompterMessage.text = string.Empty;

         InitializeButtonBar();

         for (int i = 0; i < coinItemList.Count; i++)
         {
            coinItemList[i].GetComponent<SpriteRenderer>().sprite = coinDefaultSprite;
         }

         allGridCoinsList.ForEach(x => { x.ResetState(); });

         // A new list, so clearing it on a pick leaves coinItemList intact.
         availableCoinItemList = new List<DE_CollectorCoinItem>(coinItemList);
         _gridData = this.gridData;

         // Sets waitingPick, so CollectorPickRoutine blocks until a coin is chosen.
         ResetState();

         skipButton.Disabled = true;
         deFreeplaysData = gridData.freeplaysData as DE_FreeplaysData;

         currentWinValue = 0;
         currentPlayCount = 0;
         infoPanel.SetPlay(currentPlayCount);
         CurrentTotalPlays = 3;
         infoPanel.SetTotalPlays(CurrentTotalPlays);

         coinPositions.Clear();
         InitialPlaySymbols.Clear();
         // Snapshot taken slot by slot before any bonus play is shown.
         foreach (AbstractGridSlot slot in grid.Slots)
            InitialPlaySymbols.Add(slot.Symbol);

         collectedCoinsPrizePair.Clear();
      }

      private void InitializeButtonBar()
      {
         cashText.text = PulltabsUtility.FormatCash(PulltabsPlayer.Instance.CashAmount, false);
         winFieldText.text = string.Empty;
      }

      protected override void Awake()
      {
         base.Awake();

         // picks is created here rather than in Setup, because GeneratePicks, called from Setup,
         // clears and refills it.
         picks = new List<DE_CollectorPickData>();
         foreach (DE_CollectorCoinItem item in coinItemList)
         {
            item.OnCoinSelected += OnCoinSelected;
         }
      }

      /// <summary>
      /// Reapplies the dim colours every frame while the reels spin, so that symbols scrolling in
      /// keep the collector look, and ends one frame after spinFinished turns true.
      /// </summary>
      private IEnumerator WaitForSpinToFinish()
      {
         while (!spinFinished)
         {
            DarkenSlots();
            yield return null;
         }
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         foreach (DE_CollectorCoinItem item in coinItemList)
         {
            item.OnCoinSelected -= OnCoinSelected;
         }
      }

      /// <summary>
      /// Handles the single pick by locking and fading the other coins, then making sure the chosen
      /// slot holds a coin in play 0. It looks for the first play whose symbol at the picked index
      /// is collectable1, marks it collectable2 and swaps that play and its prize table into slot
      /// 0. For example, if only play 2 has a coin at index 7, plays 0 and 2 trade places, and so
      /// do prizes[0] and prizes[2]. Clearing waitingPick at the end releases CollectorPickRoutine.
      /// </summary>
      private void OnCoinSelected(DE_CollectorCoinItem coinItem)
      {
         foreach (DE_CollectorCoinItem item in coinItemList)
         {
            item.Interactable = false;
            if (coinItem != item)
               item.FadeOut(0.5f);
         }

         coinSelectionSfx.Play();

         availableCoinItemList.Clear();
         currentCoinItem = coinItem;
         currentCoinItem.ToggleSelect(false);

         bool prizeAppli = false;

         for (int j = 0; j < gridData.freeplaysData.PlaysCount; j++)
         {
            if (prizeAppli)
               break;
            
            AbstractGridData gridData = this.gridData.freeplaysData.plays[j];

            // Index to grid position: index 7 gives column 2, row 1.
            int posX = currentCoinItem.index % 5;
            int posY = Mathf.FloorToInt(currentCoinItem.index / 5);
            int prize = deFreeplaysData.prizes[j][posX][posY];

            if (gridData.symbols[currentCoinItem.index] == SymbolType.collectable1)
            {
               gridData.symbols[currentCoinItem.index] = SymbolType.collectable2;

               // Swapping the prize table along with the play keeps them paired, so prizes[0]
               // matches the new play 0 that CollectorPickRoutine and MainRoutine read.
               if (j != 0)
               {
                  AbstractGridData cacheGridData = this.gridData.freeplaysData.plays[0];
                  
                  this.gridData.freeplaysData.plays[0] = gridData;
                  this.gridData.freeplaysData.plays[j] = cacheGridData;
                  
                  List<List<int>> cachePrizes = deFreeplaysData.prizes[0];
                  
                  deFreeplaysData.prizes[0] = deFreeplaysData.prizes[j];
                  deFreeplaysData.prizes[j] = cachePrizes;
               }
               
               coinPositions.Add(currentCoinItem.index);
               
               prizeAppli = true;
            }
         }

         // When no play has a coin at the picked index, the first coin in play 0 is moved onto it:
         // the picked slot becomes collectable2 and gets the found slot's prize, and the found
         // slot takes the picked slot's old symbol.
         if (prizeAppli == false)
         {
            AbstractGridData gridData = this.gridData.freeplaysData.plays[0];
            
            for (int symbolIndex = 0; symbolIndex < gridData.symbols.Length; symbolIndex++)
            {
               if(prizeAppli)
                  break;

               int posX = symbolIndex % 5;
               int posY = Mathf.FloorToInt(symbolIndex / 5);
               int prize = deFreeplaysData.prizes[0][posX][posY];
               
               if (gridData.symbols[symbolIndex] == SymbolType.collectable1)
               {
                  gridData.symbols[symbolIndex] = gridData.symbols[currentCoinItem.index];
                  gridData.symbols[currentCoinItem.index] = SymbolType.collectable2;

                  int currentPosX = currentCoinItem.index % 5;
                  int currentPosY = Mathf.FloorToInt(currentCoinItem.index / 5);
                  deFreeplaysData.prizes[0][currentPosX][currentPosY] = prize;

                  coinPositions.Add(currentCoinItem.index);
                  prizeAppli = true;
               }
               
            }
         }
         
         // Clears the hardware highlight so a later PLAY press does not reuse a stale coin.
         currentCoinIndex = -1;
         // Ends the wait loop in CollectorPickRoutine.
         this.SetWaitingForPick(false);
      }

      /// <summary>
      /// Sends each collector coin back to its start position, one every 0.3 seconds after a 0.5
      /// second lead-in, and raises OnSingleCoinLeavesCollectorEvent for each.
      /// </summary>
      private IEnumerator MoveCoinsToInitialPosition()
      {
         coinToReelSfx.Play();

         yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f);

         for (int i = 0; i < coinItemList.Count; i++)
         {
            DE_CollectorCoinItem item = coinItemList[i];
            item.SetAlpha(1);

            OnSingleCoinLeavesCollectorEvent?.Invoke(i);

            item.GoToInitialPosition();
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.3f);
         }
      }
      
      /// <summary>
      /// Drives the round after the transition in: first the pick, then each prepared play in
      /// order, then the payout. It subscribes to the grid's reveal events before the first play,
      /// EndRoutine removes them, and it starts EndRoutine itself when done.
      /// </summary>
      protected override IEnumerator MainRoutine()
      {
         yield return StartCoroutine(MoveCoinsToInitialPosition());
         yield return YieldInstructionUtility.RequestWaitForSeconds(1);
         
         {
            grid.ChangeRevealCurves(false);
            {
               skipButton.Disabled = false;
               OnWaitingForPickEvent?.Invoke(true);

               int maxPrize = AbstractGameController.Instance.ServerData.GetCurrentPaytable().GetHighestPrizeForBonus(SymbolType.bonus1);
               prompterMessage.text = teleprompterMessages[0];
            
               // With autoplay on, a random coin is picked before CollectorPickRoutine starts, so
               // that routine finds waitingPick already false and goes straight to the reveal.
               if(AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
                  this.OnCoinSelected(this.coinItemList.Random());
               
               yield return StartCoroutine(CollectorPickRoutine());

               prompterMessage.text = string.Format(teleprompterMessages[1], PulltabsUtility.FormatCash(maxPrize));
               OnWaitingForPickEvent?.Invoke(false);
            }
            yield return YieldInstructionUtility.RequestWaitForSeconds(flipCoinWaitTime);

            // OnSpinRevealed ends each spin's wait, and ShowPrizes puts prize labels on coin slots
            // when the symbols start to reveal.
            grid.OnRevealFinishedEvent += OnSpinRevealed;
            grid.OnRevealSymbolsInStartedEvent += ShowPrizes;

            for (int playIndex = 0; playIndex < gridData.freeplaysData.PlaysCount; playIndex++)
            {
               currentPlay = gridData.freeplaysData.plays[playIndex];
               
               for (int i = 0; i < currentPlay.symbols.Length; i++) 
               {
                  if (isSkipped)
                     break;
                  
                  int posY = Mathf.FloorToInt(i / 5);
                  int posX = i % 5;

                  int prize = deFreeplaysData.prizes[playIndex][posX][posY];

                  // A slot that already holds a coin is blanked in every play after the first, so
                  // an earlier coin is not paid again.
                  if (coinPositions.Contains(i) && playIndex != 0)
                     currentPlay.symbols[i] = SymbolType.NONE;

                  // Only a collectable1 with a non-zero prize becomes a coin here; a zero-prize
                  // collectable1 is left as it is and not recorded.
                  if (currentPlay.symbols[i] == SymbolType.collectable1 && prize != 0)
                  {
                     currentPlay.symbols[i] = SymbolType.collectable2;
                     coinPositions.Add(i);
                  }
                  
               }

               if (!isSkipped)
                  grid.PlayWithData(currentPlay);
               
               // Play 0 continues the pick and is not counted; each later play raises the counter.
               if (playIndex != 0)
               {
                  currentPlayCount++;
                  infoPanel.SetPlay(currentPlayCount);
               }
               
               // Must be set false before waiting, or WaitForSpinToFinish would return at once;
               // OnSpinRevealed sets it back.
               spinFinished = false;
               yield return StartCoroutine(WaitForSpinToFinish());
               yield return YieldInstructionUtility.RequestWaitForSeconds(0.15f);

               
               bool coinsWasShown = false;
               for (int i = 0; i < grid.Slots.Count; i++)
               {
                  if (isSkipped)
                     break;
                  
                  DE_GridSlot slot = grid.Slots[i] as DE_GridSlot;

                  int posY = Mathf.FloorToInt(i / 5);
                  int posX = i % 5;

                  int prize = deFreeplaysData.prizes[playIndex][posX][posY];
                  
                  // Each collectable2 now on the grid is recorded once; coins from earlier plays
                  // were set to NONE above, so they do not show up here again.
                  if (slot.Symbol == SymbolType.collectable2)
                  {
                     coinLandSfx.Play();

                     collectedCoinsPrizePair.Add((allGridCoinsList[i], prize));
                     
                     allGridCoinsList[i].Interactable = false;
                     allGridCoinsList[i].SetAlpha(1);
                     allGridCoinsList[i].squareBackBg.SetActive(true);
                     allGridCoinsList[i].ShowBackSide(true);
                     allGridCoinsList[i].ShowPrize(prize);

                     // Any landed coin sets the play counter back to 0 on the display.
                     currentPlayCount = 0;
                     infoPanel.SetPlay(currentPlayCount);
                     
                     // The slot's own label is cleared because the grid coin now shows the prize.
                     slot.ShowPrize(0);
                     coinsWasShown = true;
                  }
               }

               if (coinsWasShown)
                  yield return YieldInstructionUtility.RequestWaitForSeconds(0.75f);
               

               // Stops early once coinPositions has as many entries as the grid has slots.
               if (coinPositions.Count >= grid.Slots.Count)
                  break;
            }

            // Pays out in landing order. Each coin's text flies to coinValueFlyEndPos before its
            // prize is added, so prizes 40 and 60 make the panel show 40 and then 100.
            foreach ((DE_CollectorCoinItem coinItem, int prize) in collectedCoinsPrizePair)
            {
               if (isSkipped)
                  break; 
               
               winCollectionSfx.Play();
               yield return StartCoroutine(coinItem.MoveCoinTextTo(coinValueFlyEndPos.position));
               currentWinValue += prize;
               
               infoPanel.SetCash(currentWinValue);
            }
         }

         // The win field and the end popup use this.prize, not currentWinValue.
         yield return WaitForSecondsCustom.Get(startPrizeStageInterval);
         UpdateWinFieldText();

         (endPopup as DE_EndPopupEagleFishing).SetValue(prize);
         // Cleared before EndRoutine, so a later Skip finds no main routine to stop.
         bonusMainCoroutine = null;

         StartCoroutine(EndRoutine());
      }

      /// <summary>
      /// Labels the grid at reveal start: a slot showing collectable2 with a non-zero prize for the
      /// current play gets its prize, and every other slot is cleared. The play index comes from
      /// finding currentPlay in the plays array, so it follows any swap made in OnCoinSelected.
      /// </summary>
      private void ShowPrizes()
      {
         if (isSkipped)
            return;
         
         int playIndex = gridData.freeplaysData.plays.ToList().IndexOf(currentPlay);

         for (int i = 0; i < grid.Slots.Count; i++)
         {
            int posY = Mathf.FloorToInt(i / 5);
            int posX = i % 5;
            int prize = deFreeplaysData.prizes[playIndex][posX][posY];
            DE_GridSlot slot = grid.Slots[i] as DE_GridSlot;

            if (slot.Symbol == SymbolType.collectable2 && prize != 0)
            {
               slot.ShowPrize(prize);
            }
            else
            {
               slot.ShowPrize(0);
            }
         }
      }

      /// <summary>
      /// Dims every slot except those showing collectable2, and dims all reel symbol sprites with
      /// darkenedColorInCollector; does nothing once skipped.
      /// </summary>
      private void DarkenSlots()
      {
         if (isSkipped)
            return;
         
         foreach (AbstractGridSlot s in grid.Slots)
         {
            DE_GridSlot slot = s as DE_GridSlot;

            if (slot.Symbol == SymbolType.collectable2)
               slot.SetDarkColor(Color.white);
            else
               slot.SetDarkColor(darkenedColorInCollector);
         }

         foreach (DE_Reel reel in grid.de_Reels)
         {
            foreach (SpriteRenderer symbol in reel.Symbols)
            {
               symbol.color = darkenedColorInCollector;
            }
         }
      }

      private void OnSpinRevealed()
      {
         spinFinished = true;
      }

      /// <summary>
      /// Jumps to the final state. It stops looping reels, releases any pick or spin wait, stops
      /// the main routine, then shows the last play with every collectable1 turned into a coin and
      /// ends the round. The play counter and total win are set directly from CurrentTotalPlays and
      /// gridData.totalPrize.
      /// </summary>
      protected override void Skip()
      {
         // Reels are told to stop looping only when the pick is over and the grid reports it can
         // spin.
         if (!this.waitingPick && grid.canSpin)
         {
            foreach (var reel in this.grid.de_Reels)
            {
               reel.SetLoopStatus(false);
            }
         }
         
         skipButton.Disabled = true;

         isSkipped = true;
         isSkipping = true;
         // Releases CollectorPickRoutine; isSkipping, set just above, makes it exit without
         // revealing.
         this.SetWaitingForPick(false);
         // Lets a pending WaitForSpinToFinish finish.
         spinFinished = true;
         if (bonusMainCoroutine != null)
         {
            StopCoroutine(bonusMainCoroutine);
            bonusMainCoroutine = null;
         }
         StopCoroutine(MoveCoinsToInitialPosition());
         StopCoroutine(CollectorPickRoutine());

         AbstractGridData lastPlay = gridData.freeplaysData.plays[gridData.freeplaysData.PlaysCount - 1];
         SymbolType[] data = lastPlay.symbols;
         for (int i = 0; i < data.Length; i++)
         {
            if (data[i] == SymbolType.collectable1)
               data[i] = SymbolType.collectable2;
         }
         
         foreach (DE_CollectorCoinItem item in allGridCoinsList)
         {
            item.SetAlpha(0);
         }

         for (int i = 0; i < data.Length; i++)
         {
            if (data[i] == SymbolType.collectable2)
            {
               int currentPosX = i % 5;
               int currentPosY = Mathf.FloorToInt(i / 5);

               int prize = 0;
               
               // A coin's shown prize is the last non-zero value for its position across all
               // plays: prizes 20, 0, 60 give 60, and prizes 0, 40, 0 give 40.
               for (int j = 0; j < gridData.freeplaysData.PlaysCount; j++)
               {
                  if(deFreeplaysData.prizes[j][currentPosX][currentPosY] != 0)
                     prize = deFreeplaysData.prizes[j][currentPosX][currentPosY];
               }

               // Coins with no non-zero prize in any play stay hidden.
               if (prize > 0)
               {
                  allGridCoinsList[i].SetAlpha(1);
                  allGridCoinsList[i].ShowBackSide(true);
                  allGridCoinsList[i].ShowGreyTextOnly(prize);
                  allGridCoinsList[i].Interactable = false;
               }
            }
         }
         
         grid.SetRevealToEndState(data);
         gameController.ChangeWager(0);
         
         infoPanel.SetPlay(CurrentTotalPlays);
         infoPanel.SetTotalWin(gridData.totalPrize);
         
         (endPopup as DE_EndPopupEagleFishing).SetValue(prize);
         StartCoroutine(EndRoutine());
      }

      /// <summary>
      /// Shared ending for the normal and skipped paths. It unsubscribes the reveal handlers,
      /// starts the transition out without waiting for it and fades the slots and grid coins. It
      /// then restores the grid to the symbols and data captured in Setup and resets colours and
      /// labels. The end events fire after another 3.5 seconds, followed by base.Skip.
      /// </summary>
      protected override IEnumerator EndRoutine()
      {
         grid.ChangeRevealCurves(true);
         grid.OnRevealFinishedEvent -= OnSpinRevealed;
         grid.OnRevealSymbolsInStartedEvent -= ShowPrizes;
         
         yield return WaitForSecondsCustom.Get(0.5f);
         logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
         
         InvokeOnTransitionOutStartEvent();
         StartCoroutine(TransitionOutRoutineInternal());

         float fadeOutDuration = 0.5f;

         // Fades allGridCoinsList by slot index, so it needs at least one entry per grid slot.
         for (int i = 0; i < grid.Slots.Count; i++)
         {
            (grid.Slots[i] as DE_GridSlot).FadeOut(fadeOutDuration);
            allGridCoinsList[i].FadeOut(fadeOutDuration);
         }
         
         // Waits just past the fade, so the symbol swap below happens while everything is
         // invisible.
         yield return WaitForSecondsCustom.Get(fadeOutDuration + 0.05f);
         
         grid.SetRevealToEndState(InitialPlaySymbols.ToArray());
         grid.SetCurrentData(_gridData);
         grid.PlayIdleBreakerForAll();
         
         foreach (AbstractGridSlot slot in grid.Slots)
         {
            (slot as DE_GridSlot).SetDarkColor(Color.white);
            (slot as DE_GridSlot).ShowPrize(0);
         }
            
         foreach (DE_Reel reel in grid.de_Reels)
         {
            foreach (SpriteRenderer symbol in reel.Symbols)
            {
               symbol.color = Color.white;
            }
         }

         yield return WaitForSecondsCustom.Get(3.5f);
         InvokeOnTransitionOutEndEvent();
         InvokeOnBonusEndedEvent();
         
         base.Skip();
         
         gameController.ChangeWager(0);
      }

      /// <summary>
      /// Hides the running total text and shows this.prize in the win field.
      /// </summary>
      private void UpdateWinFieldText()
      {
         totalPrizeValueText.text = string.Empty;
         totalPrizeValueText.gameObject.SetActive(false);
         
         winFieldText.text = PulltabsUtility.FormatCash(prize);
      }

      /// <summary>
      /// Hides all grid slots, waits one second, then turns on bonus rendering.
      /// </summary>
      protected override IEnumerator TransitionInRoutineInternal()
      {
         foreach (AbstractGridSlot pick in grid.Slots)
            pick.Hide();
         
         yield return WaitForSecondsCustom.Get(1f);
         SetBonusRendering(true);
      }

      /// <summary>
      /// Restores the saved teleprompter text and shows the end popup with fireworks. The grid-out
      /// timeline plays only after the popup routine finishes, and bonus rendering is switched off
      /// when that timeline stops.
      /// </summary>
      protected override IEnumerator TransitionOutRoutineInternal()
      {
         prompterMessage.text = oldMessage;
         
         RoutineCancelToken endPositionsAppearancePilot = this.endPopup.Show();
         endFireworksVFX.Play();
         
         yield return endPositionsAppearancePilot.routine;
         gridOutDirector.stopped += OnGridOutDirectorStopped;
         gridOutDirector.Play();
      }

      private void OnGridOutDirectorStopped(PlayableDirector director)
      {
         // Unsubscribes first, so the handler runs once for each subscription.
         director.stopped -= OnGridOutDirectorStopped;
         this.SetBonusRendering(false);
      }

      /// <summary>
      /// Turns the bonus prize into a wager multiple by integer division and returns
      /// maxLevelUpValue of the last levelUpDataList entry whose inclusive range contains that
      /// multiple, or 0 if none does. For example, prize 500 at wager 25 gives 20, which falls in a
      /// 10 to 30 range.
      /// </summary>
      private int GetLevelUpValue()
      {
         int prize = this.prize / AbstractGameController.Instance.CurrentWager;

         int value = 0;

         for (int i = 0; i < levelUpDataList.Count; i++)
         {
            LevelUpData data = levelUpDataList[i];
            if (prize >= data.minBetScaleValue && prize <= data.maxBetScaleValue)
            {
               value = data.maxLevelUpValue;
            }
         }

         return value;
      }

      /// <summary>
      /// Orders prizeCount PRIZE entries and levelUpCount LEVELUP entries over five passes. The
      /// first pass adds a prize, and each later pass adds a level-up and a prize in random order,
      /// skipping a type whose count is used up. With 3 prizes and 2 level-ups, passes choosing 0
      /// and then 1 give PRIZE, LEVELUP, PRIZE, PRIZE, LEVELUP.
      /// </summary>
      private List<COIN_TYPE> GenerateCoinTypeSequence(int prizeCount, int levelUpCount)
      {
         int prizeCountValue = prizeCount;
         int levelUpCountValue = levelUpCount;

         List<COIN_TYPE> coinTypeSequence = new List<COIN_TYPE>();

         void AddLevelUp()
         {
            if (levelUpCountValue <= 0)
               return;

            coinTypeSequence.Add(COIN_TYPE.LEVELUP);
            levelUpCountValue--;
         }

         void AddPrize()
         {
            if (prizeCountValue <= 0)
               return;

            coinTypeSequence.Add(COIN_TYPE.PRIZE);
            prizeCountValue--;
         }

         for (int i = 0; i < 5; i++)
         {
            if (i == 0)
            {
               AddPrize();
            }
            else if (Random.Range(0, 2) == 0)
            {
               if (levelUpCountValue > 0)
                  AddLevelUp();
               AddPrize();
            }
            else
            {
               if (prizeCountValue > 0)
                  AddPrize();
               AddLevelUp();
            }
         }

         return coinTypeSequence;
      }

      /// <summary>
      /// Appends one pick per sequence entry: a LEVELUP becomes (0, 0), and a PRIZE takes the next
      /// split value plus the number of LEVELUP entries after it. For PRIZE, LEVELUP, PRIZE, PRIZE,
      /// LEVELUP with values a, b, c, the picks are (a, 2), (0, 0), (b, 1), (c, 1), (0, 0).
      /// splitValueList must hold at least as many values as there are PRIZE entries, and it is
      /// emptied from the front.
      /// </summary>
      private void SplitCoinValues(List<COIN_TYPE> coinTypeSequence, List<int> splitValueList)
      {
         for (int i = 0; i < coinTypeSequence.Count; i++)
         {
            if (coinTypeSequence[i] == COIN_TYPE.LEVELUP)
            {
               picks.Add(new DE_CollectorPickData(0, 0));
            }
            else
            {
               int levelUpRemaining = 0;
               for (int j = i + 1; j < coinTypeSequence.Count; j++)
               {
                  if (coinTypeSequence[j] == COIN_TYPE.LEVELUP)
                     levelUpRemaining++;
               }

               picks.Add(new DE_CollectorPickData(splitValueList[0], levelUpRemaining));
               splitValueList.RemoveAt(0);
            }
         }
      }

      /// <summary>
      /// Builds the round's picks by choosing how many of the five coins are level-ups, splitting
      /// this.prize across the rest with PulltabsUtility.SplitByWeight and ordering the two kinds.
      /// It calls picks.Clear, so Awake must have created the list.
      /// </summary>
      protected void GeneratePicks()
      {
         picks.Clear();

         int levelUpValue = GetLevelUpValue();
         // The upper bound includes levelUpValue, and prizeCount takes the rest of the five.
         int levelUpCount = Random.Range(0, levelUpValue + 1);
         int prizeCount = 5 - levelUpCount;

         int value = this.prize;
         int wager = AbstractGameController.Instance.CurrentWager;
         int prizeRemaining = 35;

         // The candidate prizes are the first 35 multiples of the wager, from 3 times upward, that
         // divide evenly by 8. They are stored from the last index down, so index 0 holds the
         // largest. With wager 8, every multiplier from 3 to 37 qualifies (24 up to 296); with
         // wager 1 the candidates are 8, 16 and so on up to 280.
         int[] prizeList = new int[prizeRemaining];
         int[] quantityList = new int[prizeRemaining];

         int multiplier = 3;
         
         while (prizeRemaining > 0)
         {
            int prize = wager * multiplier;
            if (prize % 2 == 0 && prize % 4 == 0 && prize % 8 == 0)
            {
               prizeList[prizeRemaining - 1] = prize;
               quantityList[prizeRemaining - 1] = 1;
               prizeRemaining--;
            }

            multiplier++;
         }
         
         splitedValueList.Clear();
         splitedValueList.AddRange(PulltabsUtility.SplitByWeight(value, prizeCount, wager, prizeList, quantityList, PulltabsUtility.StandardWeightTable5));
         List<COIN_TYPE> coinTypeSequence = GenerateCoinTypeSequence(prizeCount, levelUpCount);
         SplitCoinValues(coinTypeSequence, splitedValueList);
      }
      
      /// <summary>
      /// Reopens the pick wait and hides every grid coin face down with its square back turned off.
      /// </summary>
      private void ResetState()
      {
         this.SetWaitingForPick(true);

         foreach (DE_CollectorCoinItem item in allGridCoinsList)
         {
            item.SetAlpha(0);
            item.ShowBackSide(false);
            item.squareBackBg.SetActive(false);
         }
      }

      /// <summary>
      /// Waits for the single pick under hardware context BONUS_SELECT_PLAY_BUTTONS, then reveals
      /// the first generated pick on the chosen coin. It then scans play 0 for collectable2, which
      /// OnCoinSelected placed at the picked index. It clears that slot to NONE so MainRoutine does
      /// not count it again, shows its prize and records it, pausing one second per coin.
      /// </summary>
      private IEnumerator CollectorPickRoutine()
      {
         OnCollectorPickStartEvent?.Invoke();
         GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS,
            this.OnHardwareControlEvent);

         foreach (DE_CollectorCoinItem pick in availableCoinItemList)
            pick.Interactable = true;

         // Polled every frame until OnCoinSelected or Skip clears waitingPick.
         while (waitingPick)
            yield return null;

         // Leaves the BONUS_SELECT_PLAY_BUTTONS hardware context as soon as the pick is made, so button presses
         // stop reaching the coin handlers.
         GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
         
         if (isSkipping)
            yield break;

         DE_CollectorPickData pickedData = picks[0];
         picks.RemoveAt(0);

         // Runs alongside the scan below instead of being waited on.
         StartCoroutine(currentCoinItem.RevealCoin(pickedData));
         
         for (int idx = 0; idx < gridData.freeplaysData.plays[0].symbols.Length; idx++)
         {
            if (isSkipped)
               break;

            SymbolType item = gridData.freeplaysData.plays[0].symbols[idx];
            int posY = Mathf.FloorToInt(idx / 5);
            int posX = idx % 5;

            int prize = deFreeplaysData.prizes[0][posX][posY];

            if (item == SymbolType.collectable2)
            {
               coinLandSfx.Play();

               gridData.freeplaysData.plays[0].symbols[idx] = SymbolType.NONE;
               
               currentCoinItem.ShowPrize(prize);

               collectedCoinsPrizePair.Add((currentCoinItem, prize));
               
               yield return YieldInstructionUtility.RequestWaitForSeconds(1);
            }
         }
         
         OnCollectorPickEndEvent?.Invoke();
      }

      /// <summary>
      /// Updates the running total shown in totalPrizeValueText: a value of 0 or less doubles it,
      /// and a positive value is added. Starting from 100, a 0 gives 200 and a 50 gives 150.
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

      private void SetWaitingForPick(bool state)
      {
         waitingPick = state;
      }
      
      #region Hardware Dec Control

      /// <summary>
      /// Reacts only to BUTTON_DOWN: SELECT moves the highlight, and PLAY confirms the highlighted
      /// coin or picks one at random.
      /// </summary>
      private void OnHardwareControlEvent(ControlEvent controlEvent)
      {
         switch (controlEvent.type)
         {
            case ControlEventType.BUTTON_DOWN:
            {
               if (controlEvent.action == ButtonAction.SELECT)
               {
                  SelectNextCoin();
               }
            
               if (controlEvent.action == ButtonAction.PLAY)
               {
                  // An index of -1 means no coin is highlighted, so PLAY picks one at
                  // random.
                  if(currentCoinIndex == -1)
                     PickRandomCoin();
                  else
                     OnCoinSelected(this.selectedCoin);
               }

               break;
            }
         }
      }

      /// <summary>
      /// Turns off the previous coin's highlight and moves it to the next available coin, wrapping
      /// around: from -1 it goes to 0, and with five coins it goes from 4 back to 0.
      /// </summary>
      private void SelectNextCoin()
      {
         if (currentCoinIndex >= 0)
         {
            selectedCoin.ToggleSelect(false);
         }
         
         currentCoinIndex++;
         if (currentCoinIndex >= availableCoinItemList.Count)
         {
            currentCoinIndex = 0;
         }

         selectedCoin = availableCoinItemList[currentCoinIndex];
         selectedCoin.ToggleSelect(true);
      }

      /// <summary>
      /// Picks a random available coin, clears every highlight and passes the coin to
      /// OnCoinSelected as if it had been chosen directly.
      /// </summary>
      private void PickRandomCoin()
      {
         int randomCoin = Random.Range(0, availableCoinItemList.Count);
         selectedCoin = availableCoinItemList[randomCoin];
         selectedCoin.ToggleSelect(true);
         ResetCoinsGlowSelectedState();
         
         OnCoinSelected(selectedCoin);
      }

      /// <summary>
      /// Turns off the highlight on every collector coin, including the one just chosen.
      /// </summary>
      private void ResetCoinsGlowSelectedState()
      {
         for (int i = 0; i < coinItemList.Count; i++)
            coinItemList[i].ToggleSelect(false);
      }

      #endregion

   }
}
