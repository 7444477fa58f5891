/*
 * Drives the clickable coins of the pick bonus. It enables every coin when the bonus starts and
 * opens selection whenever RTR_SIR_PicksController enters WaitingPick. A click or hardware SELECT
 * then reveals the controller's current pick on a coin. After the coin's select animation, a
 * Remover pick triggers Remove and any other pick plays a splash; both paths then advance the
 * controller, which opens selection again. coinsEnabled holds the coins still available, and the
 * three collected lists remember revealed coins for removal animations and the closing fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_SIR_CoinManager : FocusableItemManagerBase
    {
        /// <summary>
        /// Class-wide logger used for the button debug output.
        /// </summary>
        protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(RTR_SIR_CoinManager));

        [SerializeField]
        private MG_DiamondsForeverController bonusController;

        [SerializeField]
        private RTR_SIR_PicksController picksController;

        [SerializeField]
        private RTR_SIR_SplashController splashController;

        [SerializeField]
        private List<RTR_SIR_Coin> coins = new List<RTR_SIR_Coin>(20);
        /// <summary>
        /// Coins still selectable in this round; selection, removal and skip take coins out of it,
        /// and itemsCount reports its size to the base manager.
        /// </summary>
        private List<RTR_SIR_Coin> coinsEnabled = new List<RTR_SIR_Coin>(20);
        /// <summary>
        /// Revealed coins by kind: Mini and Minor coins are kept so a later removal of that type
        /// can animate them, and prize coins are kept so the closing fade skips them.
        /// </summary>
        private List<RTR_SIR_Coin> minisCollected = new List<RTR_SIR_Coin>(3);
        private List<RTR_SIR_Coin> minorsCollected = new List<RTR_SIR_Coin>(3);
        private List<RTR_SIR_Coin> prizesCollected = new List<RTR_SIR_Coin>(3);
        public List<RTR_SIR_Coin> Coins => coins;
        public List<RTR_SIR_Coin> CoinsEnabled => coinsEnabled;

        public event Action<RTR_SIR_Coin> OnEndSelectAnimationEvent;
        public event Action<RTR_PickType> OnRemovalEvent;
        public event Action<RTR_SIR_Coin> OnSkipSelect;

        #region Properties

        protected override int itemsCount => coinsEnabled.Count;

        #endregion

        #region Unity Callbacks

        /// <summary>
        /// Each coin's click goes to SelectByClick; the controller events reset the round at bonus
        /// start, fade coins at the end, handle a skip, and open selection on WaitingPick.
        /// </summary>
        private void Start()
        {
            for (var i = 0; i < coins.Count; i++)
            {
                coins[i].onClickEvent += SelectByClick;
            }

            bonusController.OnBonusStartedEvent += BonusController_OnBonusStartedEvent;
            bonusController.OnStartEndBonusRoutine += BonusController_OnStartEndBonusRoutine;
            bonusController.OnSkipEvent += BonusController_OnSkipEvent;
            picksController.OnChangeState += PicksController_OnChangeState;
        }

        private void OnDestroy()
        {
        }

        #endregion

        /// <summary>
        /// Selection opens each time the controller reaches WaitingPick, which happens after the
        /// intro and after each resolved pick.
        /// </summary>
        private void PicksController_OnChangeState(RTR_SIR_State state)
        {
            if(state == RTR_SIR_State.WaitingPick)
            {
                Begin(true);
            }
        }

        protected override void OnBegin()
        {
            base.OnBegin();
            ListenToHardwareButtons();
        }

        private void ListenToHardwareButtons()
        {
            // When there is no terminal instance, no hardware context is entered and only clicks
            // can select.
            if (GameTerminal.Instance != null)
            {
                // The select/play buttons context is entered when selection begins and exited in OnEnd.
                GameTerminal.Instance.hardwareControl.contextEnter(com.telbeno.cabinet.context.ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnButtonsActivated);
            }
        }

        private void RemoveHardwareButtons()
        {
            if (GameTerminal.Instance != null)
            {
                GameTerminal.Instance.hardwareControl.contextExit(com.telbeno.cabinet.context.ControlContext.BONUS_SELECT_PLAY_BUTTONS);
            }
        }

        /// <summary>
        /// PLAY moves focus to the next coin and SELECT reveals the focused coin; KEY_ON starts
        /// autoplay only when hacks and autoplay are both active.
        /// </summary>
        private void OnButtonsActivated(com.telbeno.cabinet.context.ControlEvent controlEvent)
        {
            logger.DEBUG(com.telbeno.common.log.LogCategory.GAME, $"OnButtonsActivated {controlEvent.type}");
            switch (controlEvent.type)
            {
                case com.telbeno.cabinet.context.ControlEventType.BUTTON_DOWN:
                    if (controlEvent.action == com.telbeno.common.model.ButtonAction.PLAY)
                    {
                        ChangeItemFocusToNext();
                    }
                    if (controlEvent.action == com.telbeno.common.model.ButtonAction.SELECT)
                    {
                        SelectFocusedItem();
                    }
                    break;
                case com.telbeno.cabinet.context.ControlEventType.KEY_ON:
                    if (GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
                    {
                        StartCoroutine(AutoPlayCoroutine());
                    }

                    break;
            }
        }

        /// <summary>
        /// Selects the focused coin every 0.25 seconds until either flag turns off; each KEY_ON
        /// that passes the check starts another coroutine.
        /// </summary>
        private IEnumerator AutoPlayCoroutine()
        {
            while (GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
            {
                SelectFocusedItem();
                yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true);
            }
        }

        /// <summary>
        /// Refills coinsEnabled with every coin in list order and clears the collected lists left
        /// from the previous round before the coin visuals are reset.
        /// </summary>
        private void BonusController_OnBonusStartedEvent()
        {
            coinsEnabled.Clear();
            minisCollected.Clear();
            minorsCollected.Clear();
            prizesCollected.Clear();
            for (var i = 0; i < coins.Count; i++)
            {
                coinsEnabled.Add(coins[i]);
            }
            ResetCoins();
        }

        /// <summary>
        /// Unsubscribes both handlers first so this runs once per selection. A Remover pick applies
        /// the removal and goes straight to OnEndSplashAnimation without a splash; any other pick
        /// sends the splash to that pick's board position and finishes in OnEndSplashAnimation.
        /// </summary>
        private void OnEndSelectAnimation(RTR_SIR_Coin coin)
        {
            coin.OnCheckpointSelectAnimationEvent -= OnEndSelectAnimation;
            splashController.OnEndSplashEvent -= OnEndSelectAnimation;

            if (picksController.currentPick == RTR_PickType.Remover)
            {
                Remove();
                OnEndSplashAnimation(coin);
                return;
            }
            splashController.OnEndSplashEvent += OnEndSplashAnimation;
            splashController.PlaySplash(coin, picksController.currentPick);
        }

        /// <summary>
        /// The event is raised while picks[0] is still the revealed pick; ToNextState then removes
        /// that pick and either ends the bonus or returns to WaitingPick.
        /// </summary>
        private void OnEndSplashAnimation(RTR_SIR_Coin coin)
        {
            splashController.OnEndSplashEvent -= OnEndSplashAnimation;
            OnEndSelectAnimationEvent?.Invoke(coin);
            picksController.ToNextState();
        }

        private void OnEndRemoveAnimation(RTR_SIR_Coin coin)
        {
            coin.OnEndRemoveAnimationEvent -= OnEndRemoveAnimation;
        }

        public void ResetCoins()
        {
            for (int i = 0; i < coins.Count; i++)
            {
                coins[i].ResetVisuals();
            }
        }

        /// <summary>
        /// index refers to coinsEnabled, not to coins.
        /// </summary>
        protected override void SetItemFocusState(int index, bool focus)
        {
            coinsEnabled[index].SetFocus(focus);
        }

        /// <summary>
        /// Clicks while inactive are ignored; a coin not in coinsEnabled gives IndexOf -1 as the
        /// focused index.
        /// </summary>
        public void SelectByClick(GenericButton button)
        {
            if(!isActive)
            {
                return;
            }

            this.focusedIndex = coinsEnabled.IndexOf(button as RTR_SIR_Coin);
            SelectFocusedItem();
        }

        /// <summary>
        /// Sets every enabled coin focused, the chosen one included. The coin leaves coinsEnabled
        /// before ToNextState moves the controller from WaitingPick to PickAnimation. The pick
        /// stays at picks[0] until the animation chain calls ToNextState again.
        /// </summary>
        protected override void OnSelectItem(int index)
        {
            base.OnSelectItem(index);

            SetItemFocusState(index, true);
            for (int i = 0; i < coinsEnabled.Count; i++)
            {
                SetItemFocusState(i, true);
            }

            RTR_SIR_Coin coin = coinsEnabled[index];
            coin.OnCheckpointSelectAnimationEvent += OnEndSelectAnimation;
            coin.Select(picksController.currentPick);
            coinsEnabled.Remove(coin);

            // Recorded by pick type so that Remove can also animate coins already showing Mini or
            // Minor.
            if(picksController.currentPick == RTR_PickType.Mini)
            {
                minisCollected.Add(coin);
            }
            else if(picksController.currentPick == RTR_PickType.Minor)
            {
                minorsCollected.Add(coin);
            }

            if(picksController.IsCurrentPickEqualsPrize)
            {
                prizesCollected.Add(coin);
            }

            picksController.ToNextState();
        }

        /// <summary>
        /// Runs while picks[0] is still the Remover, so the controller's scan does not match it.
        /// Only the count of removed entries is used: that many enabled coins are chosen through
        /// GetRandomIndex and animated away, and only the last one gets the end-of-remove handler.
        /// Revealed coins of the removed type are then animated too.
        /// </summary>
        public void Remove()
        {
            List<int> indexes;
            RTR_PickType scoreType;
            (indexes, scoreType) = picksController.Remove();

            for (int i = 0; i < indexes.Count; i++)
            {
                int index = GetRandomIndex();
                var coin = coinsEnabled[index];
                if (i == indexes.Count - 1)
                {
                    coin.OnEndRemoveAnimationEvent += OnEndRemoveAnimation;
                }
                coin.AnimateRemove(scoreType);
                coinsEnabled.Remove(coin);
            }
            OnRemovalEvent?.Invoke(scoreType);

            // The controller returns Mini on its first removal and Minor on later ones, so the
            // code after this block handles Minor.
            if(scoreType == RTR_PickType.Mini)
            {
                if(minisCollected.Count >= 0)
                {
                    for (int i = 0; i < minisCollected.Count; i++)
                    {
                        minisCollected[i].AnimateRemove(scoreType);
                    }
                }
                return;
            }
            
            if(minorsCollected.Count == 0)
            {
                return;
            }
            for (int i = 0; i < minorsCollected.Count; i++)
            {
                minorsCollected[i].AnimateRemove(scoreType);
            }

        }

        /// <summary>
        /// Ends selection, then resolves the remaining picks until no prize is left in the list.
        /// Remover entries are dropped without applying a removal, so Mini and Minor entries stay
        /// and can still be revealed; each other pick goes to a coin chosen through GetRandomIndex.
        /// On the third prize the controller ends the bonus, and lastPrizePickIndex becomes -1
        /// because the tail holds no prize.
        /// </summary>
        private void BonusController_OnSkipEvent()
        {
            End(true);

            while(picksController.lastPrizePickIndex >= 0)
            {
                if(picksController.currentPick == RTR_PickType.Remover)
                {
                    picksController.CheckRemainingPicksThenProceed();
                }
                else
                {
                    var coin = coinsEnabled[GetRandomIndex()];
                    if (picksController.IsCurrentPickEqualsPrize)
                    {
                        prizesCollected.Add(coin);
                    }
                    coin.SkipSelect(picksController.currentPick);
                    coinsEnabled.Remove(coin);
                    OnSkipSelect?.Invoke(coin);

                    picksController.CheckRemainingPicksThenProceed();
                }
            }
        }

        /// <summary>
        /// Leaves the hardware context entered in OnBegin.
        /// </summary>
        protected override void OnEnd()
        {
            base.OnEnd();
            RemoveHardwareButtons();
        }

        /// <summary>
        /// Fades every coin that was not revealed as a prize, including coins that were never
        /// picked.
        /// </summary>
        private void BonusController_OnStartEndBonusRoutine()
        {
            for (int i = 0; i < coins.Count; i++)
            {
                if (!prizesCollected.Contains(coins[i]))
                {
                    coins[i].Fade();
                }
            }
        }
    }
}
