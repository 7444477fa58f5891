/*
 * Tests the generic FSM, SimpleFSM and FSMScheduler by what their callbacks record. Behaviours and
 * states add strings to a list on enter, exit and event. Each test compares that list with the
 * expected sequence in order, so an extra, missing or reordered callback fails it. The behaviours'
 * list is static and shared by both behaviour classes, so the first test clears it before building
 * its FSM.
 */
using System.Collections.Generic;
using com.telbeno.common.fsm;
using UnityEngine;
using Xunit;

namespace Program.Tests.Base
{
    public enum TestState { NONE = 0, IDLE = 1, RUNNING = 2, UNREGISTERED = 3 }

    public class IdleBehaviour : FSMStateBehaviour<TestState, string>
    {
        /// <summary>
        /// Static because the FSM creates the behaviours from their types, so the test can't hand
        /// them a list; RunningBehaviour also writes here to keep one ordered sequence.
        /// </summary>
        public static List<string> seen = new List<string>();
        public override TestState runInState => TestState.IDLE;
        public override void OnStateEnter() { seen.Add("enter idle"); }
        public override void OnStateExit() { seen.Add("exit idle"); }
        public override void OnStateEvent(string stateEvent) { seen.Add("idle got " + stateEvent); }
    }

    /// <summary>
    /// Only entering is recorded, and the test ends while RUNNING is current, so no "exit running"
    /// is expected.
    /// </summary>
    public class RunningBehaviour : FSMStateBehaviour<TestState, string>
    {
        public override TestState runInState => TestState.RUNNING;
        public override void OnStateEnter() { IdleBehaviour.seen.Add("enter running"); }
    }

    /// <summary>
    /// Each instance records into the list it is given, so the test owns its list. The event hook
    /// is empty because this test sends no events.
    /// </summary>
    class SimpleState : State<TestState, string>
    {
        readonly TestState state;
        public readonly List<string> seen;
        public SimpleState(TestState state, List<string> seen) { this.state = state; this.seen = seen; }
        public override TestState getState() => state;
        public override void onStateEnter() { seen.Add("enter " + state); }
        public override void onStateExit() { seen.Add("exit " + state); }
        public override void processInternalEvents(string eventObj) { }
    }

    public class FsmTests
    {
        [Fact]
        public void FsmMovesBetweenRegisteredStatesAndDeliversEventsToTheCurrentOne()
        {
            IdleBehaviour.seen.Clear();
            var fsm = new GameObject("fsm").AddComponent<FSM<TestState, string>>();
            fsm.registerBehaviour(typeof(IdleBehaviour));
            fsm.registerBehaviour(typeof(RunningBehaviour));

            // Before any Go there is no pending target, and the test expects transition to report
            // that with false.
            Assert.False(fsm.transition());
            fsm.Go(TestState.IDLE);
            Assert.True(fsm.transition());
            // Dispatching and processing are separate calls. "idle got coin" is expected before
            // "exit idle", so the event must be handled while IDLE is still current.
            fsm.DispatchInAllStates("coin");
            fsm.processEvents();
            fsm.Go(TestState.RUNNING);
            fsm.transition();

            Assert.True(fsm.isInState(TestState.RUNNING));
            Assert.Equal(TestState.IDLE, fsm.previousState);
            Assert.Equal(new[] { "enter idle", "idle got coin", "exit idle", "enter running" }, IdleBehaviour.seen);

            // Go on a state with no registered behaviour is expected not to throw; only the
            // following transition throws KeyNotFoundException.
            fsm.Go(TestState.UNREGISTERED);
            Assert.Throws<KeyNotFoundException>(() => fsm.transition());
        }

        [Fact]
        public void SimpleFsmEntersAddedStatesOnceAndFailsOnAnUnaddedOne()
        {
            var seen = new List<string>();
            var fsm = new GameObject("simple").AddComponent<SimpleFSM<TestState, string>>();
            fsm.addState(new SimpleState(TestState.IDLE, seen));
            fsm.addState(new SimpleState(TestState.RUNNING, seen));

            // Going to IDLE twice must enter it once. The expected list has a single "enter IDLE"
            // and no "exit IDLE" between the two calls.
            fsm.transition(TestState.IDLE);
            fsm.transition(TestState.IDLE);
            fsm.transition(TestState.RUNNING);

            Assert.True(fsm.isInState(TestState.RUNNING));
            Assert.Equal(new[] { "enter IDLE", "exit IDLE", "enter RUNNING" }, seen);
            // ThrowsAny accepts any exception type for an unadded state, unlike the exact type
            // required of FSM.
            Assert.ThrowsAny<System.Exception>(() => fsm.transition(TestState.UNREGISTERED));
        }

        [Fact]
        public void ScheduledActionMayScheduleAFollowUpThatRunsOnceOnALaterUpdate()
        {
            var seen = new List<string>();
            var scheduler = new FSMScheduler();
            // The first action schedules a second from inside its own run. Over three Updates each
            // must run exactly once: the follow-up is neither dropped nor run twice.
            scheduler.schedule(System.TimeSpan.Zero, () =>
            {
                seen.Add("first");
                scheduler.schedule(System.TimeSpan.Zero, () => seen.Add("follow-up"));
            });

            scheduler.Update();
            scheduler.Update();
            scheduler.Update();

            Assert.Equal(new[] { "first", "follow-up" }, seen);
        }
    }
}
