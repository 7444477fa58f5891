/*
 * A frame-polled timer list. Each entry stores an id, the Time.time it was queued, a delay and an
 * action, and ProcessEvents, called once per frame by the owner, runs every entry whose delay has
 * elapsed. One-shot entries are removed after running, while repeating ones restart their timer.
 * Ids are not unique, and lookups by id act on the first match only. Timing uses Unity's scaled
 * game time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _Core._Scripts
{
    public class TimedEvents
    {
        /// <summary>
        /// A struct, so edits copy the entry, change it and write it back to its list slot.
        /// </summary>
        public struct BasicTimedEvent
        {
            public string Id;
            public float StartedTime;
            public float Delay;
            public bool Repeat;
            public Action Action;
        }

        public bool IsEmpty => timedEvents.Count <= 0;

        private List<BasicTimedEvent> timedEvents = new List<BasicTimedEvent>();

        /// <summary>
        /// The delay counts from the current Time.time. A delay of 0 runs on the next
        /// ProcessEvents, or later in the same pass if the entry is added from inside an action.
        /// </summary>
        public void AddTimedEvent(string id, float delayToStart, Action action, bool repeat = false)
        {
            var @event = new BasicTimedEvent
            {
                Id = id,
                StartedTime = Time.time,
                Delay = delayToStart,
                Action = action,
                Repeat = repeat
            };
            timedEvents.Add(@event);
        }

        public bool Contains(string id)
        {
            return timedEvents.Any(t => t.Id == id);
        }
        
        /// <summary>
        /// Every pending entry becomes due on the next ProcessEvents; start times are kept.
        /// </summary>
        public void SetAllDelaysToZero()
        {
            for (int i = 0; i < timedEvents.Count; i++)
            {
                var @event = timedEvents[i];
                @event.Delay = 0.0f;
                timedEvents[i] = @event;
            }
        }
        
        /// <summary>
        /// Only the first entry with this id is retimed from now with the new delay and action.
        /// When id also contains nameToCheck, a new one-shot entry with the same id is appended as
        /// well, so two entries then share that id. Nothing happens if the id is absent.
        /// </summary>
        public void UpdateTimedEvent(string id, float delay, Action action, string nameToCheck)
        {
            for (int i = 0; i < timedEvents.Count; i++)
            {
                var @event = timedEvents[i];
                if (@event.Id.Equals(id))
                {
                    if (id.Contains(nameToCheck))
                    {
                        AddTimedEvent(id, delay, action);
                    }
                    
                    @event.Id = id;
                    @event.StartedTime = Time.time;
                    @event.Delay = delay;
                    @event.Action = action;
                    timedEvents[i] = @event;
                    return;
                }
            }
        }

        /// <summary>
        /// Removes only the first entry with this id.
        /// </summary>
        public void RemoveTimedEventById(string id)
        {
            for (int i = 0; i < timedEvents.Count; i++)
            {
                if (timedEvents[i].Id.Equals(id))
                {
                    timedEvents.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Restarts the countdown of the first matching entry from now, without changing its delay.
        /// </summary>
        public void ResetTimedEventTimerById(string id)
        {
            for (int i = 0; i < timedEvents.Count; i++)
            {
                var @event = timedEvents[i];
                if (@event.Id.Equals(id))
                {
                    @event.StartedTime = Time.time;
                    timedEvents[i] = @event;
                    return;
                }
            }
        }
        
        /// <summary>
        /// A repeating entry with delay 2 that runs at t=5 is next due at 7, measured from when it
        /// actually ran, so frame lateness adds up over repeats.
        /// </summary>
        public void ProcessEvents()
        {
            for (int i = 0; i < timedEvents.Count; i++)
            {
                var @event = timedEvents[i];
        
                if (Time.time < @event.StartedTime + @event.Delay)
                    continue;

                @event.Action?.Invoke();
                // The action may have changed the list, so the entry is looked up again.
                int index = i < timedEvents.Count && timedEvents[i].Equals(@event) ? i : timedEvents.IndexOf(@event);
                if (index < 0)
                    continue;
                i = index;
                if (@event.Repeat)
                {
                    @event.StartedTime = Time.time;
                    timedEvents[i] = @event;
                }
                else
                {
                    // The entry is still in the list at slot i.
                    timedEvents.RemoveAt(i);
                    // Steps back so the entry that slid into slot i is not skipped.
                    i--;
                }
            }
        }
        
        /// <summary>
        /// Drops all entries without running them.
        /// </summary>
        public void Cleanup()
        {
            timedEvents.Clear();
        }
    }
}
