/*
 * Runs the Double Eagle base game on top of AbstractGameController. It turns ticket strings, from
 * the server, local samples or a dummy asset, into DE_GridData and plays them on the base grid.
 * The grid's reveal hooks drive the collector and the winline display, and RevealInEndedRoutine
 * then either starts a bonus or credits the prize and hands back to the base flow. Bonus
 * transition events switch main-game cameras, canvas and content off and back on. Hardware control
 * events decide button enabling, the idle-breaker coroutine, autoplay, cashout and the operator
 * menu. LoadScreenWait holds the load screen until the first active game data arrives from the
 * server.
 */
using System.Collections;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using NaughtyAttributes;
using System.Linq;
using DoubleEagle;

namespace DoubleEagle
{
	public class DE_GameController : AbstractGameController
	{

		[field: SerializeField] public DE_WinlineController WinlineController { get; private set; }

		[SerializeField]
		DE_GridCollector collector;

		[SerializeField]
		bool bypassBonus;

		[SerializeField] float idlebreakerInterval = 4f;

		/// <summary>
		/// These casts use 'as', so each property is null when the base field holds a different
		/// type.
		/// </summary>
		private DE_ButtonBar DEButtonBar => buttonBar as DE_ButtonBar;
		private DE_GameLayout DELayout => layout as DE_GameLayout;
		private DE_Grid DEGrid => grid as DE_Grid;

		/// <summary>
		/// Start subscribes to every element, so all three slots must be assigned; GetBonus indexes
		/// this array directly.
		/// </summary>
		public DE_BonusBase[] bonuses = new DE_BonusBase[3];

		[SerializeField]
		List<GameObject> disablingContents, enablingContents;

		/// <summary>
		/// One instance is reused for every reveal; RevealInEndedRoutine overwrites its pattern and
		/// bonus flag before each use.
		/// </summary>
		DE_WinlineControllerData winlineControllerData = new();

		DE_Grid basegameGrid;

		/// <summary>
		/// Holds the running collector routine so that PlayLocalGame can stop and skip it when a
		/// new play starts before collection finishes.
		/// </summary>
		RoutineCancelToken collectorCancelToken;

		bool gameServerInitialized;

		/// <summary>
		/// Cached so LoadScreenWait yields on the same WaitUntil, which completes once
		/// OnActiveGameDataUpdated sets gameServerInitialized.
		/// </summary>
		WaitUntil waitUntilGameServer;

		protected override void Awake()
		{
			this.waitUntilGameServer = new WaitUntil(() => this.gameServerInitialized);
			base.Awake();
			this.SetMainGameRendering(true);
		}

		protected override void Start()
		{
			base.Start();
			// OnDestroy removes this handler; the grid, wager, game-ready and bonus subscriptions
			// made here are not removed there.
			Cabinet.hardwareControl.OnContextsOrStateChanged += this.ContextsOrStateChanged;
			this.basegameGrid = base.GetGrid<DE_Grid>();
			this.basegameGrid.OnRevealSymbolsInStartedEvent += this.RevealInStarted;
			this.basegameGrid.OnRevealFinishedEvent += this.RevealInEnded;
			this.basegameGrid.OnRevealSymbolsOutStartedEvent += this.BasegameGrid_OnRevealSymbolsOutStartedEvent;
			// These two are coroutine hooks assigned rather than added, so they replace any
			// routine the grid already had.
			this.basegameGrid.BeforeRevealInRoutine = this.BaseGrid_BeforeRevealInStarted;
			this.basegameGrid.AfterRevealInRoutine = this.BaseGrid_AfterRevealInEnded;
			this.OnWagerChangeEvent += OnWagerChanged;
			SceneLoader.OnLoadScreenFadeStartEvent += this.ResetWager;
			this.OnGameReadyEvent += this.ResetWager;
			for (int i = 0; i < this.bonuses.Length; i++)
			{
				this.bonuses[i].OnBonusTransitionInPointReachEvent += this.OnBonusTransitionInPointReachEvent;
				this.bonuses[i].OnBonusTransitionOutPointReachEvent += this.OnBonusTransitionOutPointReachEvent;
			}
		}

		/// <summary>
		/// It unsubscribes only from the load-screen fade, so it runs once on the first fade and
		/// again on every game-ready event.
		/// </summary>
		void ResetWager()
		{
			this.ChangeWager(0);
			SceneLoader.OnLoadScreenFadeStartEvent -= this.ResetWager;
		}

		public override void OnActiveGameDataUpdated(System.Guid guid)
		{
			if (!this.gameServerInitialized)
			{
				this.gameServerInitialized = true;
			}
			base.OnActiveGameDataUpdated(guid);
		}

		private Coroutine idleBreakerRoutine;
		void ContextsOrStateChanged()
		{
			this.IdleBreakerChecker();
		}

		/// <summary>
		/// Stops the loop when the context leaves GAME_IDLE; otherwise starts it if none is
		/// running. At most one loop exists at a time, since a new one starts only when the field
		/// is null.
		/// </summary>
		void IdleBreakerChecker()
		{
			if (Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE
				&& this.idleBreakerRoutine != null)
			{
				StopCoroutine(this.idleBreakerRoutine);
				this.idleBreakerRoutine = null;
			}
			else if (this.idleBreakerRoutine == null)
			{
				this.idleBreakerRoutine = this.StartCoroutine(IdleBreakerRoutine());
			}

			IEnumerator IdleBreakerRoutine()
			{
				// Every interval the loop plays an idle breaker, but only while no winline loop is
				// running and the context is still GAME_IDLE, so it can keep ticking without
				// effect.
				while (true)
				{
					yield return WaitForSecondsCustom.Get(this.idlebreakerInterval, true, false);
					if (!this.WinlineController.IsLoopingRunning)
					{
						if(Cabinet.hardwareControl.ContextOwner == ControlContext.GAME_IDLE)
						{
							this.basegameGrid.PlayIdleBreaker();
						}
					}
				}
			}
		}

		void OnBonusTransitionInPointReachEvent(DE_BonusBase bonus)
		{
			this.SetMainGameRendering(false);
		}

		void OnBonusTransitionOutPointReachEvent(DE_BonusBase bonus)
		{
			this.SetMainGameRendering(true);
		}

		[Header("Camera/Canvas")]
		[SerializeField]
		List<Camera> mainGameCameras;

		[SerializeField]
		Canvas mainGameUICanvas;

		/// <summary>
		/// Called with true in Awake and then at each bonus transition point. The main canvas's
		/// world camera is toggled too, so the canvas must have one assigned.
		/// </summary>
		void SetMainGameRendering(bool enable)
		{
			foreach (var item in this.mainGameCameras)
			{
				item.enabled = enable;
			}
			this.mainGameUICanvas.enabled = enable;
			this.mainGameUICanvas.worldCamera.enabled = enable;

			foreach (var go in disablingContents)
			{
				if (!enable)
				{
					go.SetActive(!enable);
				}
				else
				{
					// An empty three-second tween serves as a delay; when it completes the object
					// is deactivated, since enable is true here.
					DOTween.To(() => 0, (x) => { }, 1, 3).OnComplete(() => { go.SetActive(!enable); });
				}

			}
				
			foreach (var go in enablingContents)
			{
				go.SetActive(enable);
			}
		}

		/// <summary>
		/// The base play runs first; an unfinished collection from the previous game is then
		/// cancelled and skipped, and the token is cleared so this happens once.
		/// </summary>
		public override void PlayLocalGame(int? ticketId = null)
		{
			if (this.SelectedInputMode == InputMode.Server)
			{
				this.basegameGrid.RevealRoutine();
			}
			base.PlayLocalGame(ticketId);
			if (this.collectorCancelToken != null)
			{
				this.collectorCancelToken.Stop();
				this.collectorCancelToken = null;
				this.collector.Skip();
			}
		}

		IEnumerator BaseGrid_BeforeRevealInStarted()
		{
			// Marks as new collectables the base-grid slots whose coordinates are in the ticket's
			// collectable list, except Key symbols. The collector is told to use its bonus
			// behaviour only when the game is a bonus with the collector feature.
			var data = this.currentData as DE_GridData;

			if (data.hasCollectable)
			{
				var newCollectables = this.basegameGrid.slotsList.Where(
					slot => this.currentData.collectablesData.coordsList.Any(coord => coord == slot.GetCoords())
					&& slot.Symbol != SymbolType.Key).ToList();

				this.collector?.ProcessCollectorState(newCollectables, data.IsBonus && data.HasCollectorFeature);
			}

			yield break;
		}

		IEnumerator BaseGrid_AfterRevealInEnded()
		{
			// Once the active collectors reach the collector amount, the state is reset after the
			// reveal so the next game starts from empty.
			if (this.collector.ActiveCollectorsCount >= this.collector.CollectorAmount)
			{
				this.collector?.ResetCollectorState(false);
			}
			yield break;
		}

		void BasegameGrid_OnRevealSymbolsOutStartedEvent()
		{
			this.WinlineController.EndWinlines(false);
		}


		void OnWagerChanged(int wager)
		{
			this.WinlineController.EndWinlines(false);
		}

		public override void RevealInEnded()
		{
			this.StartCoroutine(this.RevealInEndedRoutine());
		}

		/// <summary>
		/// Three paths follow. A bonus win shows winlines, waits 0.25 s, waits for the whole
		/// collection and starts the bonus without calling base.RevealInEnded. A regular win shows
		/// winlines, credits the prize and starts the collection without waiting. A zero prize only
		/// starts the collection. In the last two, collectorCancelToken stays set until
		/// PlayLocalGame stops it.
		/// </summary>
		IEnumerator RevealInEndedRoutine()
		{
			this.winlineControllerData.lineMatchPattern = this.CurrentPaytable.MainLogic.lineMatchPatterns;
			this.winlineControllerData.bonusTriggering = this.currentData.IsBonus;

			if (this.currentData.totalPrize > 0)
			{
				if(!bypassBonus && this.currentData.IsBonus)
				{
					if (this.currentData.winlinesData != null && this.currentData.winlinesData.Length > 0)
					{
						yield return this.WinlineController.ShowWinlines(this.basegameGrid.slotsList, currentData.winlinesData, this.winlineControllerData);
					}
					yield return WaitForSecondsCustom.Get(0.25f, true, false);
					this.WinlineController.EndWinlines(false);
					if (this.currentData.hasCollectable)
					{
						this.collectorCancelToken = this.collector?.Collect();
						yield return this.collectorCancelToken.routine;
						this.collectorCancelToken = null;
					}
					this.StartBonus();
				}
				else
				{
					if (this.currentData.winlinesData != null && this.currentData.winlinesData.Length > 0)
					{
						yield return this.WinlineController.ShowWinlines(this.basegameGrid.slotsList, currentData.winlinesData, this.winlineControllerData);
					}
					this.AddToWinOutputs(this.currentData.totalPrize, true, 1, false);
					if (this.currentData.hasCollectable)
					{
						yield return WaitForSecondsCustom.Get(0.25f, true, false);
						// Winlines are paused only while the collection is started and resumed
						// right after, since Collect is not awaited here.
						this.WinlineController.PauseWinlines(false);
						this.collectorCancelToken = this.collector?.Collect();
						this.WinlineController.ResumeWinlines(false);
						
					}
					base.RevealInEnded();
				}

			}
			else
			{
				if (this.currentData.hasCollectable)
				{
					this.collectorCancelToken = this.collector?.Collect();
				}
					
				base.RevealInEnded();
			}
		}
		public override void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
		{

			// The prize event fires and the win display updates before any local cash credit.
			this.InvokeOnPrizeWinEvent();
			this.layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);
			// Cash is credited locally only off-cabinet or on local samples. Otherwise the balance
			// comes from the server's balances on ticket arrival.
			if (!this.gameTerminal.cabinetIntegration || this.inputMode == InputMode.LocalSamples)
			{
				this.CashAmount += amount;
			}


		}

		public override void EndBonusReturn(bool addToWinOutputs = true)
		{
			// Each transition-out handler is removed and then added back, so it stays subscribed
			// exactly once for the next bonus. The bonus-ended handler is only removed, so this
			// method runs once per bonus end.
			this.CurrentBonus.OnTransitionOutStartEvent -= base.InvokeOnBonusTransitionOutStartEvent;
			this.CurrentBonus.OnTransitionOutEndEvent -= base.InvokeOnBonusTransitionOutEndEvent;
			this.CurrentBonus.OnBonusEndedEvent -= this.EndBonusReturn;
			this.CurrentBonus.OnTransitionOutStartEvent += base.InvokeOnBonusTransitionOutStartEvent;
			this.CurrentBonus.OnTransitionOutEndEvent += base.InvokeOnBonusTransitionOutEndEvent;
			this.InBonusScene = false;
			this.EndBonusSequence(addToWinOutputs);
		}

		/// <summary>
		/// Decodes the server ticket, clamps the bonus index to 0..BonusCount, refines it and plays
		/// it on the base grid. Cash is taken from balances index 1, so the array needs at least
		/// two entries; the win display is zeroed before the play-start event.
		/// </summary>
		public override void OnServerTicketArrival(string rawTicket, int[] balances)
		{			
			var data = rawTicket;
			var grid = this.GetGrid<DE_Grid>();
			this.gameTerminal.currentTicket = data;
			var decoded = new DE_GridData(data, new Vector2Int(1, 1), true, true, true, grid.ExpectationSymbols, grid.RemovedSymbolsForScatterExpectations, this.ServerData.GetCurrentPaytable());
			decoded.bonusIndex = Mathf.Clamp(decoded.bonusIndex, 0, BonusCount);
			this.RefineGridData(decoded);
			grid.PlayWithData(decoded);
			this.AssignPrizeIndex(decoded);
			this.CashAmount = balances[1];
			this.InvokeOnCashChangeEvent(CashAmount);
			this.layout.UpdateWinOutput(0, false);
			this.InvokeOnPlayStartEvent();
		}

		protected override BonusBase GetBonus(int index)
		{
			return this.bonuses[index];
		}

		/// <summary>
		/// The ticket comes from the LocalTicketController in LocalSamples mode. If that gives
		/// nothing, it comes from a random sample in that mode and from ticketDummy otherwise. The
		/// 'as' cast returns null when GRIDDATA is not DE_GridData or a base of it.
		/// </summary>
		protected override GRIDDATA BuildGridData<GRIDDATA>()
		{
			string ticket = null;
			if (this.inputMode == InputMode.LocalSamples)
			{
				var localTicketController = this.GetComponent<LocalTicketController>();
				if (localTicketController != null)
				{
					ticket = localTicketController.GetNextTicket();
					GameTerminal.Instance.currentTicket = ticket;
				}
			}

			if (ticket == null)
			{
				TextAsset ticketSample;
				if (this.inputMode == InputMode.LocalSamples)
				{
					Debug.Log("Returned no ticket string, using fallback: [Random Ticket]");
					ticketSample = ticketSamples[UnityEngine.Random.Range(0, ticketSamples.Length)];
				}
				else
				{
					ticketSample = this.ticketDummy;
				}
				ticket = ticketSample.text;
				GameTerminal.Instance.currentTicket = ticket;
			}

			var data = new DE_GridData(
				ticket,
				new Vector2Int(1, 1),
				true,
				true,
				true,
				this.grid.ExpectationSymbols,
				this.grid.RemovedSymbolsForScatterExpectations,
				this.ServerData.GetCurrentPaytable());
			data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, BonusCount);

			return data as GRIDDATA;
		}
		/// <summary>
		/// Unlike BuildGridData, the expectation flags come from the controller's settings and no
		/// removed-symbol list is passed.
		/// </summary>
		protected override void GenerateGridData(string ticket)
		{
			var data = new DE_GridData(
				ticket,
				new Vector2Int(1, 1),
				this.TopSymbolsExpectation,
				this.UseScatterExpectation,
				true,
				this.grid.ExpectationSymbols,
				null,
				this.ServerData.GetCurrentPaytable());
			data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, BonusCount);
			this.RefineGridData(data);
			this.grid.PlayWithData(data);
			this.AssignPrizeIndex(data);
		}

		/// <summary>
		/// Levels are based on the current wager: up to 4x gives 0, above 4x up to 9x gives 1,
		/// above that 2. With a wager of 10, prizes 40, 41 and 91 give levels 0, 1 and 2. With a
		/// wager of 0, any positive prize gives 2.
		/// </summary>
		public int GetCommemorationLevel(int prize)
		{
			int wager = CurrentWager;
			if (prize <= wager * 4)
				return 0;
			if (prize > wager * 4 && prize <= wager * 9)
				return 1;
			return 2;
		}

		public override IEnumerator LoadScreenWait()
		{
			yield return this.waitUntilGameServer;
		}

		bool isGameModeChanging = false;

		public override void OnHardwareControl(ControlEvent controlEvent)
		{
			switch (controlEvent.type)
			{
				// Buttons are enabled only in GAME_IDLE with the bar unblocked, and toggled on
				// only when play or select is also active; both are left untouched while
				// isGameModeChanging is set.
				case ControlEventType.STATE_UPDATE:
					bool inMainGame = base.gameTerminal.hardwareControl.ContextOwner == ControlContext.GAME_IDLE;
					bool shouldEnable = !controlEvent.state.buttonBarBlocked && inMainGame;



					bool overridePlay = controlEvent.state.playActive || controlEvent.state.selectActive;
					if (!isGameModeChanging)
					{
						this.buttonBar.SetButtonsEnabled(shouldEnable);
						this.ButtonBar.ToggleButtons(shouldEnable && overridePlay);
					}

					if (!inMainGame)
					{
						return;
					}

					// The confirm popup below takes the input, so autoplay does not play through it.
					if (MainButtonBar.instance.IsAutoPlayOn && !this.gameTerminal.screenController.pixConfirmBetPopup.WillTrigger)
					{
						this.ButtonBar.ExecutePlaySimulateClick();
					}

					// A pending forced install is consumed by setting the flag back to false, so
					// the install screen shows at most once per request and only if it is not
					// already installed.
					if (Cabinet.model.pixForceInstall.Value)
					{
						Cabinet.model.pixForceInstall.Value = false;
						if (!Cabinet.model.IsPixInstalled)
						{
							this.gameTerminal.screenController.pixInstallScreen.Activate();
						}
					}
					else if (this.gameTerminal.screenController.pixConfirmBetPopup.WillTrigger)
					{
						gameTerminal.screenController.pixConfirmBetPopup.Activate();
					}
					else if (
						GameTerminal.Instance.isHacksEnabled &&
						Singleton<AutoplayTerminal>.Instance != null &&
						Singleton<AutoplayTerminal>.Instance.Active
						)
					{
						if (Cabinet.model.jackpotLocked) return;

						if (!this.gameTerminal.hardwareControl.containsAny(ControlContext.CABINET_ENABLED)) return;

						// When the wager exceeds cash, the autoplay cash top-up is made only if
						// autoplayCashRequested is not already set; otherwise, with buttons
						// enabled and play active, the next autoplay click goes through the
						// terminal's callback.
						if (this.GetCurrWagerAmount() > this.CashAmount)
						{
							if (!GameTerminal.Instance.autoplayCashRequested)
							{
								if (GameTerminal.Instance.cabinetIntegration)
								{
									GameTerminal.Instance.addAutoplayCash(5000);
								}
								else
								{
									PulltabsPlayer.Instance.SetCashAmount(5000);
								}
							}
						}
						else if (
							Singleton<AutoplayTerminal>.Instance != null &&
							shouldEnable &&
							overridePlay)
						{
							Singleton<AutoplayTerminal>.Instance.ExecuteAutoplayCallback(
								() =>
								{
									logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Playing local game");
									this.ButtonBar.ExecutePlaySimulateClick();
								}
							);
						}
					}
					break;
				case ControlEventType.BUTTON_DOWN:
					// While an active autoplay terminal runs with hacks enabled, physical buttons
					// and keys are ignored so they cannot interfere with simulated play.
					if (
						GameTerminal.Instance.isHacksEnabled &&
						Singleton<AutoplayTerminal>.Instance != null &&
						Singleton<AutoplayTerminal>.Instance.Active
						)
					{
						return;
					}

					if (this.gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
					{
						// Ignore hardware button if not in main game context
						return;
					}

					if (controlEvent.action == ButtonAction.CASHOUT)
					{
						this.gameTerminal.screenController.cashOutScreen.Activate();
					}
					// PLAY and SELECT both trigger the same simulated play click; a CASHOUT press
					// only opens the cash-out screen.
					if (controlEvent.action == ButtonAction.PLAY ||
						controlEvent.action == ButtonAction.SELECT)
					{
						this.ButtonBar.ExecutePlaySimulateClick();
					}
					break;
				case ControlEventType.KEY_ON:
					if (
						GameTerminal.Instance.isHacksEnabled &&
						Singleton<AutoplayTerminal>.Instance != null &&
						Singleton<AutoplayTerminal>.Instance.Active
						)
					{
						return;
					}

					if (this.gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
					{
						// Ignore hardware button if not in main game context
						return;
					}

					// Acts on a key turned on. With hacks enabled, the menu opens only if an autoplay
					// terminal exists and is inactive.
					if (controlEvent.action == ButtonAction.OPERATOR)
					{
						if (GameTerminal.Instance.isHacksEnabled)
						{
							if (Singleton<AutoplayTerminal>.Instance != null
							&& !Singleton<AutoplayTerminal>.Instance.Active)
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

		/// <summary>
		/// A failed server ticket is handled here by doing nothing.
		/// </summary>
		public override void OnServerTicketFailed()
		{

		}
	}
}
