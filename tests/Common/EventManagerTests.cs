/*
 * Checks the two event managers. dispatch only queues an event, and ProcessEvents, called on the
 * test's thread, hands queued events to every registered callback in dispatch order. The first
 * test dispatches from another thread and has one callback unregister itself and then throw; the
 * second dispatches again from inside a callback and expects that event in the same ProcessEvents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.telbeno.common.io;
using Xunit;

namespace Program.Tests.Common
{
    public class EventManagerTests
    {
        [Fact]
        public void IOEventsQueueUntilProcessEventsAndReachEveryCallbackDespiteAFailingOne()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var first = new List<IOEvent>();
            var second = new List<IOEvent>();
            Action<IOEvent> once = null;
            // The callback records the event, unregisters itself and throws, so it must get only
            // the first event while the second callback still gets both.
            once = e => { first.Add(e); manager.unregisterCallback(once); throw new InvalidOperationException("callback fault"); };
            manager.registerCallback(once);
            manager.registerCallback(second.Add);

            var thread = new Thread(() =>
            {
                manager.dispatch(IOEventType.BILL_ESCROW_EVENT, (object)100);
                manager.dispatch(IOEventType.DOOR_OPENED_EVENT, new object());
            });
            thread.Start();
            thread.Join();
            // Nothing is delivered on dispatch, even after the dispatching thread has ended.
            Assert.Empty(second);

            manager.ProcessEvents();
            Assert.Single(first);
            Assert.Equal(new[] { IOEventType.BILL_ESCROW_EVENT, IOEventType.DOOR_OPENED_EVENT },
                second.ConvertAll(e => e.EventType).ToArray());
            // The event's data is the boxed 100 passed to dispatch.
            Assert.Equal(100, (int)second[0].Data);
        }

        enum Signal { Started, Stopped }

        [Fact]
        public void GenericEventsAreBuiltFromTheirTypeAndHandedOnInOrder()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new GenericEventManager<GenericEvent<Signal>, Signal>();
            var received = new List<GenericEvent<Signal>>();
            manager.registerCallback(e =>
            {
                received.Add(e);
                // Dispatched from a callback: handed on in the same ProcessEvents.
                if (e.EventType == Signal.Started) manager.dispatch(Signal.Stopped);
            });

            // Only the event type and data are passed; the manager builds the GenericEvent itself.
            manager.dispatch(Signal.Started, "payload");
            Assert.Empty(received);
            manager.ProcessEvents();

            Assert.Equal(2, received.Count);
            Assert.Equal("payload", received[0].Data);
            Assert.Equal(Signal.Stopped, received[1].EventType);
            // An event dispatched without data gets null Data.
            Assert.Null(received[1].Data);
        }
    }
}
