/*
 * Drives the cabinet's state machine the way the running cabinet does, inside the test process.
 * Configure starts the shared fixture, hooks the FSM's state-enter callback so every entered state
 * lands in a static queue, points the network at the fixture's server and loads canned replies for
 * the endpoints the states call. Each test then pushes the FSM with Go, game events, IO events or
 * notifications handed to its states. Reaches runs fixture frames until the queue shows the wanted
 * state. Enable builds the common start, an enabled cabinet with a session token, and Dispose
 * resets polling, the network manager and the registry-backed enrollment values after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.network;
using UnityEngine;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    /// <summary>The cabinet FSM driven as the cabinet drives it: game events, server answers, notifications.</summary>
    public class CabinetFsmTests : IDisposable
    {
        /// <summary>
        /// The enter callback is installed once on the shared FSM and kept across tests, so the
        /// queue it writes to is static; it is drained at each Configure and Enable rather than
        /// replaced, and it is concurrent so tests can read it with Contains and Last while frames
        /// run.
        /// </summary>
        static readonly ConcurrentQueue<CabinetState> Entered = new ConcurrentQueue<CabinetState>();

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so Reset runs after
        /// every test in this class, including failed ones.
        /// </summary>
        public void Dispose() => Reset();

        internal static void Reset()
        {
            // Polling is stopped first so no poll answer arrives while the rest of the shared
            // state is being put back.
            Cab.networkPoll.StopPolling();
            // The jackpot-lock test leaves the network manager disabled; it is switched back on
            // here so the next test can make requests.
            Cab.network.networkManager.enabled = true;
            CabinetFixture.Settle();
            // The registry outlives the run: an enrolled cabinet would fail the next start's disk serial check.
            Cab.model.enrolled.Value = false;
            // The chained assignment gives all three registry values the same empty string.
            Cab.model.serial_number.Value = Cab.model.security_key.Value = Cab.model.alias.Value = "";
        }

        /// <summary>
        /// Wraps an answer in a success envelope with the answer inside a JSON array, so
        /// Serve("/get_next_voucher/", "11,12") stores an answer of [11,12] and an empty string
        /// stores []; a later Serve or direct assignment for the same path replaces the reply.
        /// </summary>
        internal static void Serve(string path, string answer) => CabinetFixture.Replies[path] = "{\"status\":\"ok\",\"answer\":[" + answer + "]}";

        internal static void Configure()
        {
            CabinetFixture.Start();
            // Set only when no callback is present, so repeated Configure calls across tests don't
            // stack callbacks; the from state is ignored.
            if (Cab.FSM.onStateEnterCallback == null) Cab.FSM.onStateEnterCallback = (from, to) => Entered.Enqueue(to);
            // Drops states recorded by earlier tests or during Start, so Reaches only sees what
            // this test causes.
            while (Entered.TryDequeue(out _)) { }
            // The URLs are set before the configure calls below, which then run in order: network,
            // its callbacks, then polling.
            Cab.model.serverUrl.Value = "";
            Cab.model.pixServerURL.Value = CabinetFixture.ServerUrl;
            Cab.network.configure();
            Cab.networkCallbacks.configure();
            Cab.networkPoll.configure();
            // Canned replies for the calls on the way to an enabled cabinet: an empty poll, an
            // open site, an enabled terminal, a session holding 250 credits and a voucher print
            // that leaves 0.
            Serve("/async_poll/", "");
            Serve("/get_site_config/", "{}");
            Serve("/get_current_session/", "{\"credit_meter\":250}");
            Serve("/get_next_voucher/", "11,12");
            Serve("/get_site_status/", "{\"siteStatus\":{\"id_site\":4,\"open\":1},\"dropStatus\":null}");
            Serve("/get_term_disable/", "{\"enabled\":1}");
            Serve("/print_voucher/", "{\"credit_meter\":0}");
        }

        /// <summary>
        /// Contains searches every state entered since the last drain, not only the current one;
        /// RunUntil returns false when the state never comes, which fails the Assert around it.
        /// </summary>
        internal static bool Reaches(CabinetState state) => CabinetFixture.RunUntil(() => Entered.Contains(state));

        internal static void Enable()
        {
            Configure();
            // A token and an active session are set before Go so PREPARE_TO_ENABLE can reach
            // CABINET_ENABLED with the canned replies.
            Cab.model.session_token = "tok";
            Cab.status.session_active = true;
            Cab.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
            Assert.True(Reaches(CabinetState.CABINET_ENABLED));
            // Drained after enabling, so a test's later checks see only states its own actions
            // cause.
            while (Entered.TryDequeue(out _)) { }
        }

        /// <summary>
        /// Hands the event straight to the FSM's states, as a server notification arrives, with a
        /// fresh Guid for each call.
        /// </summary>
        static void Notify(CabinetStateEventType type, object data) => Cab.FSM.DispatchEventInStates(type, data, Guid.NewGuid());

        [Fact]
        public void AnEnrollmentTheServerRefusesDisablesTheCabinet()
        {
            Configure();
            // Replaces the default reply for /enroll with an error envelope, so the enrollment the
            // data below triggers is refused.
            CabinetFixture.Replies["/enroll"] = "{\"status\":\"error\",\"message\":\"Invalid Data.\",\"answer\":[]}";
            Cab.model.enrolled.Value = false;
            Cab.FSM.Go(CabinetState.ENROLLMENT);
            Assert.True(Reaches(CabinetState.ENROLLMENT));

            Cab.gameEvents.dispatch(GameEventType.ENROLLMENT_DATA_RECEIVED, new EnrollmentData { serial_number = "SN2", alias = "B" });

            // Disabled shows the enrollment error to the game and goes back to enrollment.
            Assert.True(Reaches(CabinetState.CABINET_DISABLED));
            // Checks that ENROLLMENT is the latest entered state after the disable; Reaches alone
            // would already be satisfied by the ENROLLMENT entered before the data was sent.
            Assert.True(CabinetFixture.RunUntil(() => Entered.Last() == CabinetState.ENROLLMENT));
            Assert.Contains(GameEventType.ENROLLMENT_FAILED, CabinetFixture.GameEvents);
        }

        [Fact]
        public void EnabledCabinetCashesOutAndGoesOfflineWhenTheSessionCannotBeRead()
        {
            Enable();
            // The error screen's cashout button.
            var errorScreen = new GameObject("ErrorScreen").AddComponent<ErrorScreen>();
            errorScreen.OnPerformCashout();
            Assert.True(Reaches(CabinetState.CASHOUT));

            // Enable runs again to return to an enabled cabinet and empty the queue, so the second
            // Reaches cannot be satisfied by the first cashout's states.
            Enable();
            // From here the session read fails, which is what sends the offline cashout to
            // CASHOUT_OFFLINE.
            CabinetFixture.Replies["/get_current_session/"] = "{\"status\":\"error\",\"message\":\"Not found.\",\"answer\":[]}";
            errorScreen.OnPerformOfflineCashout();
            Assert.True(Reaches(CabinetState.CASHOUT_OFFLINE));
        }

        [Fact]
        public void ATerminalDisableNotificationDisablesTheEnabledCabinet()
        {
            Enable();
            // enabled = 0 is the notification's disabled value.
            Notify(CabinetStateEventType.TERMINAL_DISABLE_NOTIFICATION, new TerminalDisableNotification { enabled = 0 });

            Assert.True(Reaches(CabinetState.CABINET_DISABLED));
            Assert.Equal(CabinetDisableReasonType.TERMINAL_DISABLED, Cab.status.currentDisabledReason.type);
        }

        [Fact]
        public void StartDropGoesToDropWhereTheOperatorKeyOpensTheOperatorMenuAndLogoutPreparesToEnable()
        {
            Enable();
            Notify(CabinetStateEventType.GENERIC_NOTIFICATION, new GenericNotification { name = "START_DROP" });
            Assert.True(Reaches(CabinetState.DROP));

            // The game side's frame reads the keys: A is the operator key.
            Input.PressKey(KeyCode.A);
            // Update is called inside the predicate so the pressed key is read on every frame
            // until OPERATOR is entered; the key is released only after.
            Assert.True(CabinetFixture.RunUntil(() => { Cab.hardwareControl.Update(); return Entered.Contains(CabinetState.OPERATOR); }));
            Input.ReleaseKey(KeyCode.A);

            // The operator menu's logout, which sends no data.
            Cab.gameEvents.dispatch(GameEventType.OperatorBackToActiveJackpot);
            Assert.True(Reaches(CabinetState.PREPARE_TO_ENABLE));
        }

        [Fact]
        public void AJackpotLockedSessionWithoutItsPlayLocksTheCabinetAsCorruptedStorage()
        {
            Configure();
            // A session marked jackpot-locked, while playStarted is false and no last play summary
            // exists: the lock has no play on record to go with it.
            Serve("/get_current_session/", "{\"credit_meter\":250,\"jackpot_lock\":1}");
            Cab.model.session_token = "tok";
            Cab.status.playStarted = false;
            Cab.model.lastPlaySummary.Value = null;
            Cab.FSM.Go(CabinetState.PREPARE_TO_ENABLE);

            Assert.True(Reaches(CabinetState.JACKPOT_LOCKED));
            Assert.True(Reaches(CabinetState.CABINET_INVALID_STATE));
            // Besides the state, the invalid state clears the session token and disables the
            // network manager, which Reset undoes for the next test.
            Assert.Null(Cab.model.session_token);
            Assert.False(Cab.network.networkManager.enabled);
        }

        [Fact]
        public void EnabledCabinetTakesAGameplayResultIntoTheModelAndTheGameRecall()
        {
            Enable();
            // Worked reply: balance [500,450,470] and ticket.ticket.id 7; the assertions below
            // expect preBalance 500 from the first entry, postBalance and credit_meter 470 from
            // the last, and ticketId 7.
            Serve("/consume_ticket/", "{\"balance\":[500,450,470],\"game_id\":\"g1\",\"ticket\":{\"ticket\":{\"id\":7}}}");
            var play = new PlayTicketData { game = "game", gameId = "g1", wager = 50, guid = Guid.NewGuid() };
            Cab.model.currentPlay = play;
            // The log count is taken first so the wait below can tell that a new play log arrived.
            int plays = Cab.ramManager.listPlayLogs().Count;

            Cab.network.consumeTicket(play);

            Assert.True(CabinetFixture.RunUntil(() => Cab.model.credit_meter == 470 && Cab.ramManager.listPlayLogs().Count > plays));
            // The request path carries the session token, the game id and the play's guid, in that
            // order.
            Assert.Contains(CabinetFixture.Requests, r => r.StartsWith("GET /pt/consume_ticket/tok/g1/" + play.guid));
            // The log is found by the play's guid, taking the last match.
            var recall = Cab.ramManager.listPlayLogs().Last(l => l.gameplayId == play.guid);
            Assert.Equal(7, recall.ticketId);
            Assert.Equal(500, recall.preBalance);
            Assert.Equal(470, recall.postBalance);
        }

        [Fact]
        public void PixOperationTakesThePaidBalanceOfAPixIn()
        {
            Enable();
            Cab.FSM.Go(CabinetState.PIX_OPERATION);
            Assert.True(Reaches(CabinetState.PIX_OPERATION));
            // A paid pix-in answer carrying a balance of 900, which the credit meter must take.
            var answer = new ResponseWithAnswer<PixInAnswer> { answer = new[] { new PixInAnswer { paystatus = "paid", balance = 900 } } };

            Notify(CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_SUCCEDED, answer);

            Assert.True(CabinetFixture.RunUntil(() => Cab.model.credit_meter == 900));
        }

        [Fact]
        public void TheGamesAutoplayCashRequestReachesTheServerAndItsRefusalTheGame()
        {
            Enable();
            // The server refuses the bill, which must reach the game as AUTOPLAY_CASH_REJECTED.
            CabinetFixture.Replies["/bill_inserted/"] = "{\"status\":\"error\",\"message\":\"Refused.\",\"answer\":[]}";

            // GameTerminal's request for the cash a wager lacks.
            Cab.gameEvents.dispatch(GameEventType.REQUEST_CASH_SERVER, 300);

            Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.GameEvents.Contains(GameEventType.AUTOPLAY_CASH_REJECTED)));
            // The requested amount, 300, follows the token in the request path.
            Assert.Contains(CabinetFixture.Requests, r => r.StartsWith("GET /pt/bill_inserted/tok/300/"));
        }

        [Fact]
        public void ABillTheAcceptorReturnsLeavesCashIn()
        {
            Enable();
            // As the drivers send them: the escrow with the bill's value, the return with no data.
            Cab.ioEvents.dispatch(IOEventType.BILL_ESCROW_EVENT, (object)500);
            // Escrow adds the CASHIN control context; the return below must remove it and clear
            // cashinStartTime.
            Assert.True(CabinetFixture.RunUntil(() => Cab.hardwareControl.containsAny(ControlContext.CASHIN)));
            Assert.Equal(500, Cab.model.currentBillState.Value.amount);

            Cab.ioEvents.dispatch(IOEventType.BILL_RETURNED_EVENT);

            Assert.True(CabinetFixture.RunUntil(() => !Cab.hardwareControl.containsAny(ControlContext.CASHIN)));
            Assert.Null(Cab.model.cashinStartTime);
        }
    }
}
