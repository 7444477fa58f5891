/*
 * Fires a clip's events from inside an animator state instead of through the animator's own event
 * dispatch, which it switches off while the state runs. Event times are stored in seconds and are
 * divided by the clip length so they can be compared with normalized state time. Entering the
 * state re-arms every event and fires those at time zero. Each update fires events whose time in
 * the current loop has passed, and fires end events once per loop boundary. Exiting may fire end
 * events and turns animator events back on. SetRequiredData builds the event list from an
 * AnimationEvent array.
 */
using System.Collections.Generic;
using UnityEngine;
using Scriptable.Events;

public class CustomEventBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// Extra event that sends its message like the others and also raises a VoidEvent.
    /// </summary>
    [SerializeField] private CustomEventDefinitionBehav customEvent;
    [SerializeField] private List<CustomEventDefinitionAnim> events;

    /// <summary>
    /// Clip length in seconds, set by SetRequiredData; every event time is divided by it.
    /// </summary>
    [SerializeField]
    private float clipLength;

    // Control
    private float lastNTime;
    private float lastNLoopedTime;
    /// <summary>
    /// True once end events have fired for the current loop. It is cleared when time moves forward
    /// again, which starts the next loop's events.
    /// </summary>
    private bool ended;
    /// <summary>
    /// Set once a non-looping state runs past its end; updates then do nothing until the state is
    /// entered again.
    /// </summary>
    private bool skipCalculation = false;

    /// <summary>
    /// Picks which stored parameter is sent with the message; None sends the message with no
    /// argument.
    /// </summary>
    public enum ParameterType
    {
        Float,
        Int,
        String,
        Object,
        None
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Turns off the animator's built-in event firing, so clip events come only from this
        // behaviour; OnStateExit turns it back on.
        animator.fireEvents = false;

        lastNTime = stateInfo.normalizedTime;

        // Each event is re-armed and pointed at this animator's GameObject, which receives the
        // SendMessage calls.
        for (int i = 0; i < events.Count; i++)
        {
            events[i].Reset();
            events[i].target = animator.gameObject;
        }

        customEvent.target = animator.gameObject;
        customEvent.Reset();

        // Events placed at time zero fire at once on entry, even when the state starts part-way
        // through.
        ProcessStartAnimEvents(lastNTime);

        // Without this clamp, an entry time of 0 would give CeilToInt of 0, and end events would
        // fire on the first update. With 0.00001 the ceiling is 1, so end events wait until time
        // reaches 1.
        if (lastNTime <= 0)
            lastNTime = 0.00001f;

        lastNLoopedTime = lastNTime - Mathf.Floor(lastNTime);

        skipCalculation = false;
        ended = false;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (skipCalculation)
            return;

        float nTime = stateInfo.normalizedTime;
        // Position within the current loop; for example, a normalized time of 2.3 gives 0.3.
        float nLoopedTime = nTime - Mathf.Floor(nTime);

        bool isLooping = stateInfo.loop;

        // After a loop has ended, the next forward step starts a new pass: every event is re-armed
        // and events at time zero fire again.
        if (nLoopedTime >= 0 && ended && (nTime > lastNTime))
        {
            ended = false;
            ProcessStartAnimEvents(0f);
        }

        // Each event is placed in the current loop; an event at 0.4 fires once nTime reaches
        // floor(nTime) + 0.4, for example 1.4 in the second loop.
        ProcessCustomTimeAnimEvents(nTime);

        // End events fire when time crosses the whole number above the previous time. For example,
        // lastNTime 0.98 and nTime 1.02 give a ceiling of 1, so they fire and ended is set.
        if (nTime >= Mathf.CeilToInt(lastNTime) && (nTime > lastNTime) && !ended)
        {
            ended = true;
            ProcessEndAnimEvents();
        }

        lastNTime = nTime;
        lastNLoopedTime = nLoopedTime;

        // A non-looping state stops processing once it is past its end.
        if (!isLooping && nTime > 1f)
            skipCalculation = true;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Covers a state that is left after reaching its boundary before an update has handled it.
        if (stateInfo.normalizedTime >= Mathf.CeilToInt(lastNTime))
        {
            ended = true;
            ProcessEndAnimEvents();
        }

        animator.fireEvents = true;
    }

    private void ProcessEndAnimEvents()
    {
        for (int i = 0; i < events.Count; i++)
        {
            CustomEventDefinitionAnim customEvt = events[i];

            // Only events whose time equals the clip length count as end events.
            if (GetNormalizedTime(customEvt) == 1)
                customEvt.Invoke();
        }

        if (GetNormalizedTime(customEvent) == 1)
            customEvent.Invoke();
    }

    private void ProcessStartAnimEvents(float nTime)
    {
        for (int i = 0; i < events.Count; i++)
        {
            // Re-arms events at or after nTime so they can send again in the new pass.
            if (GetNormalizedTime(events[i]) >= nTime)
                events[i].Reset();
        }

        if (GetNormalizedTime(customEvent) >= nTime)
            customEvent.Reset();

        for (int i = 0; i < events.Count; i++)
        {
            CustomEventDefinitionAnim customEvt = events[i];

            // Events placed exactly at time zero fire straight away.
            if (GetNormalizedTime(customEvt) == 0)
                customEvt.Invoke();
        }

        if (GetNormalizedTime(customEvent) == 0)
            customEvent.Invoke();
    }

    private void ProcessCustomTimeAnimEvents(float nTime)
    {
        for (int i = 0; i < events.Count; i++)
        {
            CustomEventDefinitionAnim customEvt = events[i];

            // Events fire only while time moves forward. Repeat calls in the same pass are stopped
            // by the fired flag inside Invoke.
            if (nTime >= (GetNormalizedTime(customEvt) + Mathf.FloorToInt(nTime)) && (nTime > lastNTime))
                customEvt.Invoke();
        }

        if (nTime >= (GetNormalizedTime(customEvent) + Mathf.FloorToInt(nTime)) && (nTime > lastNTime))
            customEvent.Invoke();
    }

    private float GetNormalizedTime(CustomEventDefinitionBase customEvt)
    {
        // Converts seconds to normalized time; for example, 0.5 s in a 2 s clip gives 0.25.
        return (customEvt.Time / clipLength);
    }

    /// <summary>
    /// Holds one event's message name, parameter and firing flags. Reset clears only eventFired,
    /// not played, so a runOnce event stays silent after its first Invoke.
    /// </summary>
    [System.Serializable]
    protected abstract class CustomEventDefinitionBase
    {
        [SerializeField] protected bool sendMessage = true;
        [SerializeField] protected ParameterType parameterType = ParameterType.None;
        [SerializeField] private bool runOnce;
        [SerializeField] protected string functionName;
        [Min(0f)]
        [SerializeField] protected float targetTime;
        [SerializeField] protected string stringParameter;
        [SerializeField] protected int intParameter;
        [SerializeField] protected float floatParameter;
        [SerializeField] protected Object objectParameter;

        public GameObject target = null;
        private bool eventFired = false;

        public bool RunOnce { get { return runOnce; } }
        public float Time { get { return targetTime; } }

        public bool played = false;

        /// <summary>
        /// With sendMessage off, a call only marks the event as played and sends nothing. With it
        /// on, eventFired blocks any further send until Reset.
        /// </summary>
        public void Invoke()
        {
            if (runOnce && played)
                return;

            played = true;

            if (sendMessage)
            {
                if (eventFired)
                    return;

                eventFired = true;

                InternalInvoke();
            }
        }

        protected virtual void InternalInvoke()
        {
            if (string.IsNullOrEmpty(functionName))
            {
                Debug.LogWarning("Function is null or empty!");
                return;
            }

            if (target == null)
            {
                Debug.LogWarning("Target GameObject is null!");
                return;
            }

            object parameterResult = null;

            // Boxes the chosen parameter for SendMessage; None sends the message with no argument
            // instead.
            switch (parameterType)
            {
                case ParameterType.Float:
                    parameterResult = floatParameter;
                    break;
                case ParameterType.Int:
                    parameterResult = intParameter;
                    break;
                case ParameterType.String:
                    parameterResult = stringParameter;
                    break;
                case ParameterType.Object:
                    parameterResult = objectParameter;
                    break;
                case ParameterType.None:
                    target.SendMessage(functionName);
                    return;
                default:
                    break;
            }

            target.SendMessage(functionName, parameterResult);
        }

        public void Reset()
        {
            eventFired = false;
        }
    }

    [System.Serializable]
    protected class CustomEventDefinitionAnim : CustomEventDefinitionBase
    {
        /// <summary>
        /// Copies the function name, time and parameters from an AnimationEvent. parameterType is
        /// not copied, so it keeps its current value, which is None unless set otherwise.
        /// </summary>
        public CustomEventDefinitionAnim(AnimationEvent animationEvent)
        {
            Update(animationEvent);
        }

        public void Update(AnimationEvent animEvt)
        {
            functionName = animEvt.functionName;
            targetTime = animEvt.time;
            stringParameter = animEvt.stringParameter;
            floatParameter = animEvt.floatParameter;
            intParameter = animEvt.intParameter;
            objectParameter = animEvt.objectReferenceParameter;
        }
    }

    [System.Serializable]
    protected class CustomEventDefinitionBehav : CustomEventDefinitionBase
    {
        [SerializeField] private VoidEvent onAnimationEvent;

        /// <summary>
        /// The VoidEvent is raised even when the base call returns early because the function name
        /// or target is missing.
        /// </summary>
        protected override void InternalInvoke()
        {
            base.InternalInvoke();

            onAnimationEvent?.Invoke();
        }
    }

    /// <summary>
    /// Updates existing entries by index, so their own settings survive, and appends new entries
    /// for the rest. Entries beyond the array's length stay in the list.
    /// </summary>
    public void SetRequiredData(AnimationEvent[] animationEvents, float clipLength)
    {
        this.clipLength = clipLength;

        if (events == null)
        {
            events = new List<CustomEventDefinitionAnim>();
        }

        for (int i = 0; i < animationEvents.Length; i++)
        {
            AnimationEvent evt = animationEvents[i];

            if (i > events.Count - 1)
            {
                events.Add(new CustomEventDefinitionAnim(evt));
            }
            else
            {
                events[i].Update(evt);
            }
        }
    }

}
