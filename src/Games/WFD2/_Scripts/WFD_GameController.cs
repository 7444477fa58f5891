/*
 * Drives a reveal-grid game round and hands off to the bonus scenes. In server mode it marks the
 * grid as server-driven before each round and forwards ticket arrival to it. When the reveal
 * finishes it routes the grid's total prize to the win outputs or to a bonus. It also listens for
 * cabinet context changes so that, while the game is idle, an idle-breaker animation plays on the
 * grid at a fixed interval. Start subscribes to the context change and OnDestroy unsubscribes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Games.WFD2._Scripts
{
    public class WFD_GameController : GameController
    {
        [SerializeField] private List<BonusBase> bonusList = new List<BonusBase>();
        /// <summary>
        /// FireDragon and DragonTreasure depend on the order of bonusList in the scene: slot 2 and
        /// slot 0. The `as` cast yields null if the object in that slot is of another type.
        /// </summary>
        new public WFD_FireDragonController FireDragon => bonusList[2] as WFD_FireDragonController;
        new public WFD_DragonTreasureController DragonTreasure => bonusList[0] as WFD_DragonTreasureController;
        [SerializeField] private _Core._Scripts.WFD_ModularGrid wfd_ModularGrid;
        [SerializeField] private _Core._Scripts.WFD_BaseModularGridReveal wfd_GridController;
        [SerializeField] private float idlebreakerInterval = 4f;

        /// <summary>
        /// Extra delay per bonus before its transition. Bonus 0 gets 0.75 seconds and the others
        /// none.
        /// </summary>
        Dictionary<BonusBase, float> bonusTransitionDelay;

        public event Action OnTransitionInStartedEvent;
        public event Action<bool, Action> OnBeforeTransitionStartEvent;
        Coroutine idleBreakerRoutine;
        public static Action OnServerTicketFail;

        [SerializeField] List<TextMeshProUGUI> m_WinUpToValuesTMPs = new List<TextMeshProUGUI>();

        protected override void Start()
        {
            base.Start();
            com.telbeno.cabinet.Cabinet.hardwareControl.OnContextsOrStateChanged += ContextsOrStateChanged;

            // The initializer reads bonusList[0..2], so Start needs at least three entries. Those
            // three must also be distinct objects, because a repeated key makes the dictionary
            // initializer throw.
            bonusTransitionDelay = new Dictionary<BonusBase, float>()
            {
                { bonusList[0], 0.75f },
                { bonusList[1], 0f },
                { bonusList[2], 0f }
            };
        }

        protected override void OnDestroy()
        {
            com.telbeno.cabinet.Cabinet.hardwareControl.OnContextsOrStateChanged -= ContextsOrStateChanged;
            base.OnDestroy();
        }

        #region Game Flow
        public override void PlayLocalGame(int? ticketId = null)
        {
            // The grid controller learns the input mode before the base round starts. In server
            // mode the grid is also put into Reveal first, so it is ready when the ticket arrives.
            wfd_GridController.SetServerStatus(SelectedInputMode == InputMode.Server);

            if (SelectedInputMode == InputMode.Server)
                wfd_ModularGrid.CurrentState = _Core._Scripts.GridState.Reveal;

            base.PlayLocalGame(ticketId);
        }

        public override void OnServerTicketArrival(string rawTicket, int[] balances)
        {
            base.OnServerTicketArrival(rawTicket, balances);

            if (SelectedInputMode == InputMode.Server)
                wfd_GridController.OnTicketArrival();
        }

        /// <summary>
        /// The base handler is not called. Only in server mode is the static OnServerTicketFail
        /// raised, and that call is skipped when it has no subscribers.
        /// </summary>
        public override void OnServerTicketFailed()
        {
            if (SelectedInputMode == InputMode.Server)
                OnServerTicketFail?.Invoke();
        }

        public override void RevealInEnded()
        {
            var totalPrize = wfd_ModularGrid.currentData.totalPrize;
            // A positive prize in a normal round goes straight to the win outputs. A positive
            // prize in a bonus round starts the bonus only when CurrentBonus is set. With no
            // prize, the base handling ends the reveal.
            if (totalPrize > 0)
            {
                if (!currentData.IsBonus)
                {
                    AddToWinOutputs(totalPrize, true);
                    return;
                }
                if (CurrentBonus != null)
                {
                    StartBonus();
                    return;
                }
            }
            else
            {
                base.RevealInEnded();
            }
        }

        public override void StartBonus()
        {
            base.StartBonus();
            StartBonusScene();
        }
        #endregion

        #region Bonus
        protected override BonusBase GetBonus(int index)
        {
            if (index >= bonusList.Count)
            {
                Debug.LogError($"Could not find bonus for index:{index}");
                return null;
            }

            return bonusList[index];
        }
        #endregion

        #region Grid
        protected override AbstractGridData CreateGridData(string ticket, AbstractGrid gridParam)
        {
            WFD_GridData data = new WFD_GridData(ticket, gridParam.RevealDirection, TopSymbolsExpectation, UseScatterExpectation, gridParam.RevealPerColumn, gridParam.ExpectationSymbols, gridParam.RemovedSymbolsForScatterExpectations);
            // The bonus index the ticket parses is kept between 0 and BonusCount inclusive. For
            // example, with BonusCount 3, an index of 7 becomes 3 and -1 becomes 0.
            data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, BonusCount);
            return data;
        }


        private void ContextsOrStateChanged()
        {
            IdleBreakerChecker();
        }

        void IdleBreakerChecker()
        {
            if (com.telbeno.cabinet.Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
            {
                if (idleBreakerRoutine != null)
                {
                    StopCoroutine(idleBreakerRoutine);
                    idleBreakerRoutine = null;
                }
                return;
            }

            // A new loop starts only if none is running and the grid is not showing win lines.
            // This keeps repeated context changes from stacking loops or breaking into a win
            // presentation.
            if (!(idleBreakerRoutine == null && wfd_ModularGrid.CurrentState != _Core._Scripts.GridState.WinLineLoop && wfd_ModularGrid.CurrentState != _Core._Scripts.GridState.WinLine))
                return;

            idleBreakerRoutine = StartCoroutine(IdleBreakerLoop());
        }

        IEnumerator IdleBreakerLoop()
        {
            while (true)
            {
                // The loop never ends by itself. It waits the interval, then plays the breaker,
                // until IdleBreakerChecker stops it when the context leaves GAME_IDLE.
                yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(idlebreakerInterval, true);
                (wfd_ModularGrid as WFD_Grid).PlayIdleBreaker();
            }
        }
        #endregion

        public void ShowSpecifTeleprompterMessage(string message)
        {
            (Layout as WFD_GameLayout).ShowSpecificMessage(message);
        }
    }
}
