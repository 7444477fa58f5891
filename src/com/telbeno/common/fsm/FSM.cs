/*
 * Drives a Unity state machine in which each enum state maps to a list of behaviour components
 * added to the host GameObject. Callers request a state with Go, then call transition, which exits
 * and resets the active behaviours and enters the new ones. processEvents, called each update,
 * first runs every active behaviour's scheduler and update hook, then drains each one's queued
 * events. DispatchInAllStates queues an event only on behaviours registered for the current state.
 * States are compared by numeric enum value, and zero means no pending transition.
 */
using com.telbeno.common.log;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.telbeno.common.fsm
{
    /// <summary>
    /// FSM should be inherited from unity behaviour in order to inject FSM behaviours
    /// FSM should NOT be scripted on any GameObject.
    ///  It's meant to be instantiated only
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="E"></typeparam>
    public class FSM<T, E> : MonoBehaviour
     where T : struct, Enum, IConvertible, IComparable, IFormattable
    {
        public T currentStateName = default(T);
        public T previousState = default(T);

        /// <summary>
        /// Keyed by each behaviour's runInState; several behaviours may share a state and run in
        /// registration order.
        /// </summary>
        private Dictionary<T, List<FSMStateBehaviour<T, E>>> map = new Dictionary<T, List<FSMStateBehaviour<T, E>>>();
        protected List<FSMStateBehaviour<T, E>> currentStates;
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(FSM<T, E>));

        public Action<T /* previous state */, T /* new state */> onStateEnterCallback;
        private T nextState = default(T);

        public void registerBehaviour(Type type)
        {
            // The cast throws InvalidCastException unless the type derives from
            // FSMStateBehaviour<T, E>, and the component is added to the GameObject before the key
            // is read.
            FSMStateBehaviour<T, E> behaviour = (FSMStateBehaviour<T, E>)gameObject.AddComponent(type);
            List<FSMStateBehaviour<T, E>> stateBehaviours;
            map.TryGetValue(behaviour.runInState, out stateBehaviours);
            if (stateBehaviours == null)
            {
                stateBehaviours = new List<FSMStateBehaviour<T, E>>();
                map[behaviour.runInState] = stateBehaviours;
            }
            stateBehaviours.Add(behaviour);
        }

        private void Start()
        {
        }

        /// <summary>
        /// during the update from the engine it should be called first to process all chached actions
        /// </summary>
        public virtual void processEvents()
        {
            if (currentStates != null)
            {
                // All update hooks run before any event is handled, so events queued by a later
                // behaviour's update are still handled in this same call.
                foreach (FSMStateBehaviour<T, E> state in currentStates)
                {
                    state.InnerStateUpdate();
                }
                foreach (FSMStateBehaviour<T, E> state in currentStates)
                {
                    // Events enqueued while handling an event on this behaviour are drained in the
                    // same loop.
                    while (state.stateEvents.Count > 0)
                    {
                        E stateEvent = state.stateEvents.Dequeue();
                        state.OnStateEvent(stateEvent);
                    }
                }
            }
        }

        /// <summary>
        /// performs the pending transition, manual update required
        /// </summary>
        public bool transition()
        {
            // A pending value of zero means nothing was requested, so an enum member whose value
            // is 0 can never be entered through Go.
            if (UnsafeUtils.NumericType<T>(nextState) != 0)
            {
                if (currentStates != null)
                {
                    foreach (FSMStateBehaviour<T, E> state in currentStates)
                    {
                        state.OnStateExit();

                        // Leftover events are only logged; Reset below discards them together with
                        // any scheduled actions.
                        if (state.stateEvents.Count > 0)
                        {
                            logger.WARNING(LogCategory.FSM, state.stateEvents.Count, " events leaked in the state");
                        }
                        state.Reset();
                    }
                }

                // Only logs; the map lookup below then throws KeyNotFoundException, after the old
                // behaviours have already exited.
                if (!map.ContainsKey(nextState))
                {
                    Debug.LogError("NOT present in FSM: " + nextState);
                }

                previousState = currentStateName;
                // Runs before currentStates and currentStateName change, so isInState still
                // reports the old state inside the callback.
                onStateEnterCallback?.Invoke(currentStateName, nextState);
                currentStates = map[nextState];
                currentStateName = nextState;
                // Clearing the request makes later transition calls return false until Go is
                // called again.
                nextState = default(T);
                // Each behaviour gets OnStateTransition then OnStateEnter before the next
                // behaviour starts.
                foreach (FSMStateBehaviour<T, E> state in currentStates)
                {
                    state.OnStateTransition();
                    HydraLogger.currentState = state.runInState.ToString();

                    logger.PLAYER_DEBUG(LogCategory.STATE, "CORE STATE ========================= " + state.runInState.ToString() + " =========================");
                    state.OnStateEnter();
                }
                return true;
            }
            return false;
        }

        public void Go(T stateName)
        {
            // Only records the request; if Go is called twice before transition, the last call
            // wins.
            nextState = stateName;
        }

        /// <summary>
        /// register given event in all states available for execution
        /// </summary>
        /// <param name="gameEvent"></param>
        public void DispatchInAllStates(E gameEvent)
        {
            logger.INFO(LogCategory.FSM, gameEvent.ToString());
            // isInState matches at most the current state, so only its behaviours receive the
            // event, which is handled on the next processEvents.
            foreach (T stateName in map.Keys)
            {
                if (isInState(stateName))
                {
                    List<FSMStateBehaviour<T, E>> stateBehaviours;
                    map.TryGetValue(stateName, out stateBehaviours);
                    if (stateBehaviours != null)
                    {
                        foreach (FSMStateBehaviour<T, E> stateBehaviour in stateBehaviours)
                        {
                            stateBehaviour.DispatchEventInState(gameEvent);
                        }
                    }
                }
            }
        }

        public bool isInState(T stateName)
        {
            return UnsafeUtils.NumericType<T>(stateName) == UnsafeUtils.NumericType<T>(currentStateName);
        }
    }


    /// <summary>
    /// Runs delayed or repeating actions by wall-clock time, checked only when Update is polled.
    /// </summary>
    public class FSMScheduler
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(FSMScheduler));

        private class Schedule
        {
            public DateTime time;
            public TimeSpan span;
            public bool recurrent;
            public Action action;
        }

        private List<Schedule> schedules = new List<Schedule>();
        private List<Schedule> toremove = new List<Schedule>();
        
        public void schedule(TimeSpan span, Action action, bool recurrent = false)
        {
            Schedule schedule = new Schedule();
            // With a 2 second span requested at 10:00:00, the action runs on the first Update at
            // or after 10:00:02.
            schedule.time = DateTime.Now.Add(span);
            schedule.action = action;
            schedule.span = span;
            schedule.recurrent = recurrent;
            schedules.Add(schedule);
        }
        
        public void Update()
        {
            toremove.Clear();
            // Actions may call schedule or Clear on this scheduler. The loop runs over a copy, and
            // schedules removed by Clear are skipped.
            foreach (Schedule schedule in schedules.ToArray())
            {
                // The Contains check skips schedules removed by Clear while an earlier action in
                // this pass was running.
                if (DateTime.Now >= schedule.time && schedules.Contains(schedule))
                {
                    try
                    {
                        schedule.action.Invoke();
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.SCHEDULER, e);
                    }
                    if (schedule.recurrent)
                    {
                        // The next run counts from when this one fired, not from its due time; an
                        // action due at 10:00:02 but polled at 10:00:03 with span 2s next runs at
                        // 10:00:05.
                        schedule.time = DateTime.Now.Add(schedule.span);
                    }
                    else
                    {
                        // Removal waits until after the loop so the list of schedules is not
                        // changed while it is scanned.
                        toremove.Add(schedule);
                    }
                }
            }
            
            foreach (Schedule schedule in toremove)
            {
                schedules.Remove(schedule);
            }
        }
        
        public void Clear()
        {
            schedules.Clear();
        }
    }
    
    /// <summary>
    /// Base for per-state components that FSM adds with AddComponent and drives through the hooks
    /// below.
    /// </summary>
    public abstract class FSMStateBehaviour<T, E> : MonoBehaviour
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(FSMStateBehaviour<T, E>));

        public FSMScheduler scheduler = new FSMScheduler();
        /// <summary>
        /// Filled by DispatchEventInState, drained by FSM.processEvents, and emptied by Reset.
        /// </summary>
        public Queue<E> stateEvents = new Queue<E>();

        /// <summary>
        /// FSM reads this once, at registration, to choose the map key.
        /// </summary>
        public abstract T runInState { get; }

        public virtual void OnStateTransition()
        {
        }

        public virtual void OnStateEnter()
        {
        }

        public virtual void OnStateExit()
        {
        }

        public void InnerStateUpdate()
        {
            scheduler.Update();
            OnStateUpdate();
        }

        public virtual void OnStateUpdate()
        {
        }

        public virtual void OnStateEvent(E stateEvent)
        {
        }
        

        public void DispatchEventInState(E stateEvent)
        {
            stateEvents.Enqueue(stateEvent);
        }

        /// <summary>
        /// FSM calls this after OnStateExit, so events and scheduled actions never carry over into
        /// a later visit to the state.
        /// </summary>
        public void Reset()
        {
            stateEvents.Clear();
            scheduler.Clear();
        }
    }
}
