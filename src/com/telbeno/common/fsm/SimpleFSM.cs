using com.telbeno.common.log;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.telbeno.common.fsm
{
    /// <summary>
    /// SimpleFSM should be inherited from unity behaviour in order to inject as Component
    ///  during the initialization FSM states should be registered manually via addState method.
    ///  (list, so every instance can register only stateBehaviours of interest) 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="E"></typeparam>
    public class SimpleFSM<T, E> : MonoBehaviour
        where T : struct, Enum, IConvertible, IComparable, IFormattable
    {
        protected List<State<T, E>> states = new List<State<T, E>>();
        protected State<T, E> currentState = null;
        protected Action<T> onTransition;
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(SimpleFSM<T, E>));

        /// <summary>
        /// Duplicates are not checked. getState returns the first match, so a later state with the
        /// same value is never reached.
        /// </summary>
        public void addState(State<T, E> state)
        {
            states.Add(state);
        }

        public State<T, E> getCurrentState()
        {
            return currentState;
        }

        public bool isInState(T state)
        {
            // This is a reference comparison. An unregistered state yields null, so the result is
            // true while no state has been entered yet.
            return currentState == getState(state);
        }

        public void transition(T targetState)
        {
            try
            {
                if (currentState != null)
                {
                    // already in state
                    if (targetState.Equals(currentState.getState()))
                    {
                        return;
                    }
                    logger.DEBUG(LogCategory.STATE, string.Format("EXITING GAME STATE ========================= {0} =========================", currentState.getState()));
                    currentState.onStateExit();
                }
                // hook to get access to previous state
                onTransition?.Invoke(targetState);

                // set new state
                currentState = getState(targetState);

                // onTransition has already run with the old state still current, so a handler can
                // read it through getCurrentState.
                logger.DEBUG(LogCategory.STATE, string.Format("ENTER GAME STATE ========================= {0} =========================", targetState));
                // The target must have been added with addState. If it was not, currentState is
                // null here, and the previous state has already been exited.
                currentState.onStateEnter();
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.STATE, e, "Exception ocurred on transition");
                throw e;
            }
        }

        private State<T, E> getState(T targetState)
        {
            for (int i = 0; i < states.Count; i++)
            {
                // Values are compared numerically, so aliased enum members resolve to the same
                // state.
                if (UnsafeUtils.NumericType<T>(states[i].getState()) == UnsafeUtils.NumericType<T>(targetState))
                {
                    {
                        return states[i];
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// \brief Machine state base class.
    ///
    /// This class is the base class for all states of a specific state machines.
    /// You must, as library user, spezialise this class with your own states for your
    /// specific state machine.
    ///
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="E"></typeparam>
    public abstract class State<T, E>
       where T : struct, IConvertible, IComparable, IFormattable
    {
        public abstract T getState();
        public virtual void onStateEnter() { }

        public virtual void onStateExit() { }
        public virtual void onStateUpdate(float deltaTime) { }

        public abstract void processInternalEvents(E eventObj);
    }
}
