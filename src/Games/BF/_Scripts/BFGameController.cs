/*
 * Runs the base game of the BF slot on top of AbstractGameController. Tickets come from the
 * server, a local ticket controller or bundled samples, and each is turned into BFGridData and
 * played on the BFGrid. When a reveal ends, RevealInEndedRoutine shows winlines and then either
 * starts a bonus or pays the prize and hands back to the base class. Bonus transition events
 * switch the main game's cameras and canvas off and on. Cabinet hardware events drive the button
 * bar, autoplay, cash-out, the operator menu and a periodic idle animation. Loading waits until
 * the first active game data update has set gameServerInitialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using UnityEngine;

namespace Games.BF._Scripts
{
	public class BFGameController : AbstractGameController
	{
		[UnityEngine.SerializeField]
		private bool bypassBonus;

		[SerializeField]
		private float idlebreakerInterval = 4.0f;

		/// <summary>
		/// Start subscribes to every entry and GetBonus indexes the array directly, so each element
		/// must be assigned in the inspector.
		/// </summary>
		public BFBonusBase[] bonuses = new BFBonusBase[3];

		public SymbolType BuffaloUnlockColumnSymbol = SymbolType.bonus4;

		public SymbolType BuffaloMultiplierHornSymbol = SymbolType.wild1;
		public SymbolType BuffaloMultiplierBodySymbol = SymbolType.wild2;
		public SymbolType BuffaloMultiplierFeetSymbol = SymbolType.wild3;
		public BFLockedRowHnRBonus LockedRowsHnRController;
		[UnityEngine.SerializeField]
		public SymbolType BlankCoinSymbol = SymbolType.p10;

		private BFWinlineControllerData winlineControllerData;
		private BFGrid basegameGrid;
		private RoutineCancelToken collectorCancelToken;

		[field: SerializeField]
		public BFWinlineController WinlineController { get; private set; }


		[UnityEngine.Header("Camera/Canvas")]
		[UnityEngine.SerializeField]
		private List<Camera> mainGameCameras;
		[UnityEngine.SerializeField]
		private Canvas mainGameUICanvas;

		public SymbolType[] BuffaloSymbols;
		public SymbolType[] BonusSymbols;
		public SymbolType[] LockedCoinSymbols;
		public SymbolType[] JackpotSymbols;

		public Color DarkColour;

		private Coroutine idleBreakerRoutine;

		/// <summary>
		/// Set once by the first OnActiveGameDataUpdated and never cleared; waitUntilGameServer
		/// polls it.
		/// </summary>
		private bool gameServerInitialized;
		private WaitUntil waitUntilGameServer;
		private readonly bool isGameModeChanging;
		public static Action OnServerTicketFail;

		protected override void Awake()
		{
			// Built before base.Awake, so the wait object exists before anything in the base
			// start-up can ask for LoadScreenWait.
			this.waitUntilGameServer = new WaitUntil(() => this.gameServerInitialized);
			base.Awake();
			this.SetMainGameRendering(true);
		}

		protected override void Start()
		{
			base.Start();
			Cabinet.hardwareControl.OnContextsOrStateChanged += this.ContextsOrStateChanged;

			basegameGrid = GetGrid<BFGrid>();
			basegameGrid.OnRevealSymbolsInStartedEvent += this.RevealInStarted;
			basegameGrid.OnRevealFinishedEvent += this.RevealInEnded;
			basegameGrid.OnRevealSymbolsOutStartedEvent += BasegameGrid_OnRevealSymbolsOutStartedEvent;

			basegameGrid.BeforeRevealInRoutine = this.BaseGrid_BeforeRevealInStarted;
			basegameGrid.AfterRevealInRoutine = this.BaseGrid_AfterRevealInEnded;

			OnWagerChangeEvent += this.OnWagerChanged;

			// ResetWager stays on OnGameReadyEvent for every game-ready, but it unsubscribes
			// itself from the load-screen fade after its first call.
			SceneLoader.OnLoadScreenFadeStartEvent += this.ResetWager;
			OnGameReadyEvent += this.ResetWager;
			// The slot background masks follow whether this component is enabled when Start runs.
			this.SetGridSlotBgEnabled(this.enabled);

			// assign bonus transition events
			for (int i = 0; i < this.bonuses.Length; i++)
			{
				this.bonuses[i].OnBonusTransitionInPointReachEvent += this.OnBonusTransitionInPointReachEvent;
				this.bonuses[i].OnBonusTransitionOutPointReachEvent += this.OnBonusTransitionOutPointReachEvent;
			}
		}

		private void ResetWager()
		{
			// Sets the wager through index 0; the call is the same whichever event raised it.
			this.ChangeWager(0);
			SceneLoader.OnLoadScreenFadeStartEvent -= this.ResetWager;
		}

		public override void OnActiveGameDataUpdated(Guid guid)
		{
			if (!this.gameServerInitialized)
			{
				this.gameServerInitialized = true;
			}

			base.OnActiveGameDataUpdated(guid);
		}

		private void ContextsOrStateChanged()
		{
			this.IdleBreakerChecker();
		}

		private void IdleBreakerChecker()
		{
			// Leaving GAME_IDLE stops a running idle routine. Otherwise a routine is started if
			// none is running. The routine checks GAME_IDLE itself on every tick, so it plays
			// nothing outside idle.
			if (Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE &&
			    this.idleBreakerRoutine != null)
			{
				this.StopCoroutine(this.idleBreakerRoutine);
				this.idleBreakerRoutine = null;
				return;
			}

			if (this.idleBreakerRoutine == null)
			{
				this.idleBreakerRoutine = this.StartCoroutine(this.IdleBreakerRoutine());
			}
		}

		private IEnumerator IdleBreakerRoutine()
		{
			while (true)
			{
				// Wakes every idlebreakerInterval seconds (4 by default). It only plays the grid's
				// idle breaker when no winline loop is running and the game still owns the idle
				// context.
				yield return WaitForSecondsCustom.Get(this.idlebreakerInterval);
				if (!this.WinlineController.IsLoopingRunning &&
				    Cabinet.hardwareControl.ContextOwner == ControlContext.GAME_IDLE)
				{
					this.basegameGrid.PlayIdleBreaker();
				}
			}
		}

		private void OnBonusTransitionInPointReachEvent(BFBonusBase bonus)
		{
			SetMainGameRendering(false);
		}

		private void OnBonusTransitionOutPointReachEvent(BFBonusBase bonus)
		{
			SetMainGameRendering(true);
		}

		/// <summary>
		/// Called with false at a bonus's transition-in point and with true at its transition-out
		/// point. It hides the base game while the bonus scene renders. The canvas's world camera
		/// is switched along with the listed cameras.
		/// </summary>
		private void SetMainGameRendering(bool enable)
		{
			foreach (var item in mainGameCameras)
			{
				item.enabled = enable;
			}

			mainGameUICanvas.enabled = enable;
			mainGameUICanvas.worldCamera.enabled = enable;
		}

		private IEnumerator BaseGrid_BeforeRevealInStarted()
		{
			if ((this.currentData as BFGridData).hasCollectable)
			{
				List<BFGridSlotBase> slots = this.basegameGrid.slotsList.Where(slot =>
							this.currentData.collectablesData.coordsList.Any(coord => coord == slot.GetCoords())
							&& slot.Symbol != SymbolType.wild1)
					.ToList();
			}


			yield break;
		}

		private IEnumerator BaseGrid_AfterRevealInEnded()
		{
			yield break;
		}

		private void BasegameGrid_OnRevealSymbolsOutStartedEvent()
		{
			this.WinlineController.EndWinlines();
		}

		private void OnWagerChanged(int wager)
		{
			this.WinlineController.EndWinlines();
		}

		public override void RevealInEnded()
		{
			
			this.StartCoroutine(this.RevealInEndedRoutine());
		}

		private IEnumerator RevealInEndedRoutine()
		{
			// The pattern and bonus flag are written into the shared winlineControllerData before
			// either ShowWinlines call reads them.
			this.winlineControllerData.lineMatchPattern = this.CurrentPaytable.MainLogic.lineMatchPatterns;
			this.winlineControllerData.bonusTriggering = this.currentData.IsBonus;

			if (this.currentData.totalPrize > 0)
			{
				// A prize with a bonus shows its winlines, waits a quarter second, ends them and
				// starts the bonus without calling base.RevealInEnded here. With bypassBonus set,
				// a bonus result is paid like a plain win. A zero prize goes straight to the base
				// class.
				if (!this.bypassBonus && this.currentData.IsBonus)
				{
					if (this.currentData.winlinesData != null && this.currentData.winlinesData.Length > 0)
					{
						yield return this.WinlineController.ShowWinlines(this.basegameGrid.slotsList,
							this.currentData.winlinesData, this.winlineControllerData);
					}

					yield return WaitForSecondsCustom.Get(0.25f);
					this.WinlineController.EndWinlines();
					this.StartBonus();
				}
				else
				{
					if (this.currentData.winlinesData != null && this.currentData.winlinesData.Length > 0)
					{
						yield return this.WinlineController.ShowWinlines(this.basegameGrid.slotsList, this.currentData.winlinesData, this.winlineControllerData);
					}

					// Adds the prize (true means additive) only after the winlines finish, so the
					// win meter updates after the line presentation.
					this.AddToWinOutputs(this.currentData.totalPrize, true);

					// restart for collectables
					if (this.currentData.hasCollectable)
					{
						yield return WaitForSecondsCustom.Get(0.25f);
						// With collectables, the winline display is paused and resumed right away
						// after a quarter second.
						WinlineController.PauseWinlines();
						WinlineController.ResumeWinlines();
					}

					base.RevealInEnded();
				}
			}
			else
			{
				base.RevealInEnded();
			}
		}


		public override void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
		{
			this.InvokeOnPrizeWinEvent();
			this.layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);
			// Cash is only increased locally when there is no cabinet integration or local samples
			// are in use. In other cases the balance comes from the server, as in
			// OnServerTicketArrival.
			if (!this.gameTerminal.cabinetIntegration || this.inputMode == InputMode.LocalSamples)
			{
				this.CashAmount += amount;
			}
		}

		public override void EndBonusReturn(bool addToWinOutputs = true)
		{
			// Removing and then re-adding the two transition-out handlers leaves each attached
			// once, however often this runs. Removing EndBonusReturn stops a later end event from
			// this bonus from calling it again.
			this.CurrentBonus.OnTransitionOutStartEvent -= this.InvokeOnBonusTransitionOutStartEvent;
			this.CurrentBonus.OnTransitionOutEndEvent -= this.InvokeOnBonusTransitionOutEndEvent;
			this.CurrentBonus.OnBonusEndedEvent -= this.EndBonusReturn;

			this.CurrentBonus.OnTransitionOutStartEvent += this.InvokeOnBonusTransitionOutStartEvent;
			this.CurrentBonus.OnTransitionOutEndEvent += this.InvokeOnBonusTransitionOutEndEvent;

			this.InBonusScene = false;

			this.EndBonusSequence(addToWinOutputs);
		}

		public override void PlayLocalGame(int? ticketId = null)
		{
			// In server mode the grid's reveal is started before the base class plays the game.
			if (this.SelectedInputMode == InputMode.Server)
			{
				basegameGrid.RevealRoutine();
			}

			base.PlayLocalGame(ticketId);
		}

		public override void OnServerTicketArrival(string rawTicket, int[] balances)
		{
			string ticket = rawTicket;
			var grid = base.GetGrid<BFGrid>();
			// The raw ticket is stored on the terminal before parsing.
			this.gameTerminal.currentTicket = ticket;
			BFGridData data = new BFGridData(ticket, new Vector2Int(1, 1), true, true, true,
				grid.ExpectationSymbols, grid.RemovedSymbolsForScatterExpectations, 
				base.ServerData.GetCurrentPaytable());
			// Clamps to the range 0 to BonusCount inclusive. For example, with BonusCount 3, a
			// parsed 5 becomes 3 and -1 becomes 0.
			data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, this.BonusCount);
			// The data is refined before the grid plays it, and the prize index is assigned after.
			this.RefineGridData<BFGridData>(data);
			grid.PlayWithData<BFGridData>(data);
			this.AssignPrizeIndex<BFGridData>(data);
			// The second balance entry becomes the displayed cash. The win meter is then reset to
			// zero before the play-start event fires.
			this.CashAmount = balances[1];
			this.InvokeOnCashChangeEvent(this.CashAmount);
			this.layout.UpdateWinOutput(0, false);
			this.InvokeOnPlayStartEvent();
		}

		protected override BonusBase GetBonus(int index)
		{
			return this.bonuses[index];
		}
		
		protected override GRIDDATA BuildGridData<GRIDDATA>()
		{
			// In local-sample mode, the next ticket from a LocalTicketController on this object is
			// tried first. If it is missing or returns null, a ticket is taken from ticketSamples
			// or ticketDummy.
			string ticket = null;
			if (this.inputMode == InputMode.LocalSamples)
			{
				var ticketController = GetComponent<LocalTicketController>();
				if (ticketController != null)
				{
					ticket = ticketController.GetNextTicket();
					GameTerminal.Instance.currentTicket = ticket;
				}
			}

			if (ticket == null)
			{
				var samples = this.ticketSamples;
				TextAsset sample;
				if (this.inputMode == InputMode.LocalSamples)
				{
					Debug.Log("Returned no ticket string, using fallback: [Random Ticket]");
					// The int overload of Random.Range excludes its maximum, so this picks an
					// index from 0 to Length - 1; an empty samples array would make the access
					// throw.
					sample = samples[UnityEngine.Random.Range(0, samples.Length)];
				}
				else
				{
					sample = ticketDummy;
				}

				ticket = sample.text;
				GameTerminal.Instance.currentTicket = ticket;
			}

			BFGridData returnData = new BFGridData(ticket, new Vector2Int(1, 1), true, true, true,
				this.grid.ExpectationSymbols, this.grid.RemovedSymbolsForScatterExpectations,
				base.ServerData.GetCurrentPaytable());
			returnData.bonusIndex = Mathf.Clamp(returnData.bonusIndex, 0, this.BonusCount);

			return returnData as GRIDDATA;
		}

		protected override void GenerateGridData(string ticket)
		{
			// Unlike BuildGridData, the top-symbol and scatter expectation flags come from the
			// controller's settings, and no removed scatter symbols are passed.
			var data = new BFGridData(ticket, new Vector2Int(1, 1), this.TopSymbolsExpectation,
				this.UseScatterExpectation, true, this.grid.ExpectationSymbols, 
				null, base.ServerData.GetCurrentPaytable());
			data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, this.BonusCount);
			this.RefineGridData<BFGridData>(data);
			this.grid.PlayWithData<BFGridData>(data);
			this.AssignPrizeIndex<BFGridData>(data);
		}

		/// <summary>
		/// Returns 0 for prizes up to 4 times the wager, 1 for prizes up to 9 times, and 2 above
		/// that. With a wager of 10, a prize of 40 gives 0, 41 to 90 give 1, and 91 gives 2.
		/// </summary>
		public int GetCommemorationLevel(int prize)
		{
			var wager = this.CurrentWager;
			if (prize <= wager * 4)
			{
				return 0;
			}

			if (prize > wager * 4 && prize <= wager * 9)
			{
				return 1;
			}

			return 2;
		}

		public override IEnumerator LoadScreenWait()
		{
			// Holds the load screen until the first active game data update has arrived.
			yield return waitUntilGameServer;
		}

		public override void OnHardwareControl(ControlEvent controlEvent)
		{
			bool isContextOwner;
			bool enableButtonBar;
			bool enableButtonBarButtons;
			switch (controlEvent.type)
			{
				case ControlEventType.STATE_UPDATE:
					isContextOwner = this.gameTerminal.hardwareControl.ContextOwner == ControlContext.GAME_IDLE;
					// The bar is enabled only when it is not blocked and the game owns the idle
					// context. Its buttons are additionally toggled on only when play or select is
					// active.
					enableButtonBar = (!controlEvent.state.buttonBarBlocked && isContextOwner);
					enableButtonBarButtons =
						controlEvent.state.playActive || controlEvent.state.selectActive;

					if (!this.isGameModeChanging)
					{
						this.buttonBar.SetButtonsEnabled(enableButtonBar);
						this.ButtonBar.ToggleButtons(enableButtonBar && enableButtonBarButtons);
					}

					if (!isContextOwner)
					{
						return;
					}
					// The main bar's autoplay simulates a play click on each idle state update,
					// separately from the autoplay terminal below.
					if (MainButtonBar.instance.IsAutoPlayOn)
					{
						ButtonBar.ExecutePlaySimulateClick();
					}

					if (GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance != null &&
					    AutoplayTerminal.Instance.Active)
					{
						if (Cabinet.model.jackpotLocked ||
						    !this.gameTerminal.hardwareControl.containsAny(ControlContext.CABINET_ENABLED))
						{
							return;
						}

						// When the wager exceeds cash, 5000 is requested once, through the
						// terminal or the local player. Play is skipped for this update, and
						// further updates wait while that request is pending.
						if (this.GetCurrWagerAmount() > this.CashAmount)
						{
							if (GameTerminal.Instance.autoplayCashRequested)
							{
								return;
							}

							if (GameTerminal.Instance.cabinetIntegration)
							{
								GameTerminal.Instance.addAutoplayCash(5000);
							}
							else
							{
								PulltabsPlayer.Instance.SetCashAmount(5000);
							}

							return;
						}

						if (AutoplayTerminal.Instance != null && enableButtonBar && enableButtonBarButtons)
						{
							AutoplayTerminal.Instance.ExecuteAutoplayCallback(() =>
							{
								logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Playing local game");
								ButtonBar.ExecutePlaySimulateClick();
							});
						}
					}

					break;
				case ControlEventType.BUTTON_DOWN:
					// An active autoplay terminal blocks manual buttons, and presses only act
					// while the game owns the idle context.
					if (GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance != null &&
					    AutoplayTerminal.Instance.Active)
					{
						return;
					}

					if (this.gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
					{
						return;
					}

					if (controlEvent.action == ButtonAction.CASHOUT)
					{
						this.gameTerminal.screenController.cashOutScreen.Activate();
					}

					if (controlEvent.action == ButtonAction.PLAY ||
					    controlEvent.action == ButtonAction.SELECT)
					{
						this.ButtonBar.ExecutePlaySimulateClick();
					}

					break;
				case ControlEventType.KEY_ON:
					if (GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance != null &&
					    AutoplayTerminal.Instance.Active)
					{
						return;
					}

					if (this.gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
					{
						return;
					}

					if (controlEvent.action == ButtonAction.OPERATOR)
					{
						// With hacks enabled, the operator key opens the menu only while the
						// autoplay terminal is present and inactive.
						if (GameTerminal.Instance.isHacksEnabled)
						{
							if (AutoplayTerminal.Instance != null && !AutoplayTerminal.Instance.Active)
							{
								logger.PLAYER_INFO(GameLogCategory.OPERATOR_SCREEN, "AutoplayTerminal is not active, trigger operator menu");
								CabinetHelpers.goToOperatorMenu();
							}
						}
						else
						{
							CabinetHelpers.goToOperatorMenu();
						}
					}
					break;
			}
		}

		protected override void OnDestroy()
		{
			Cabinet.hardwareControl.OnContextsOrStateChanged -= this.ContextsOrStateChanged;
			base.OnDestroy();
		}

		public void SetGridSlotBgEnabled(bool active)
		{
			// Each slot must be a BFGridSlot. The as cast yields null otherwise, and the BGMask
			// access then throws.
			foreach (var item in this.grid.Slots)
			{
				(item as BFGridSlot).BGMask.enabled = active;
			}
		}

		public override void OnServerTicketFailed()
		{
			// Failures are only broadcast through the static OnServerTicketFail action in server
			// mode; other modes ignore them here.
			if (this.SelectedInputMode == InputMode.Server)
			{
				OnServerTicketFail?.Invoke();
			}
		}
	}
}
