/*
 * Fires a UnityEvent and forwards data to receivers after a delay, but only when a series of gates
 * allow it. Calls enter through the FireGroup overloads or by receiving from another sender. Each
 * call passes the gates in turn: overlap, callback cap, triggering window, cooldown, active state
 * and a random chance roll. A coroutine then waits the delay scaled by speed before invoking
 * events and sending. Failed chance rolls build up a bonus so later attempts become likelier;
 * Reset reopens the window and clears the count and the running flag.
 */
using System.Collections;
using UnityEngine;

using NaughtyAttributes;
using SlotsGame.SharedResources;

public class GroupOfEvents : Sender_Generic, IParallelTask, ISpeedScalable
{
    public bool isRunning { get => _isRunning; }
    #region Constraints

    [Space(16f)]
    [HorizontalLine(2, EColor.Blue)]
    [BoxGroup("Constraints")]
    public bool reset_OnEnable = true;

    /// <summary>
    /// Added to chanceOfFiring on every roll; it grows after each failed roll and is cleared on a
    /// success.
    /// </summary>
    [BoxGroup("Constraints"), ReadOnly, SerializeField] float currentChanceBonus = 0f;
    [BoxGroup("Constraints"), MinMaxSlider(0, 8)] public Vector2 delay;
    [BoxGroup("Constraints"), Range(0f, 1f)] public float chanceOfFiring = 1f;
    [BoxGroup("Constraints"), Range(0f, 1f)] public float chanceIncrement = 0.11f;
    [BoxGroup("Constraints"), Range(0f, 16f)] public float intervalBetweenCallbacks;
    [BoxGroup("Constraints"), Range(0f, 8f)] public float deviation_Interval;
    /// <summary>
    /// Zero means no cap on the number of completed callbacks.
    /// </summary>
    [BoxGroup("Constraints"), Range(0f, 32f)] public int maximumAmountOfCallbacks;
    /// <summary>
    /// Zero disables the window. Otherwise calls are only accepted until
    /// triggeringInterval_Endtime, which only Reset sets, so Reset must run to open the window.
    /// </summary>
    [BoxGroup("Constraints"), Range(0f, 16f)] public float triggeringWindow;
    [BoxGroup("Constraints"), ReadOnly, SerializeField] float triggeringInterval_Endtime;
    [BoxGroup("Constraints")] public bool allowOverlappingCalls;

    #region Fields in Play
    [BoxGroup("Constraints"), ReadOnly, SerializeField] bool _isRunning = false;
    [BoxGroup("Constraints"), ReadOnly, SerializeField] int currentCallbacksCount = 0;
    [BoxGroup("Constraints"), ReadOnly, SerializeField] float nextCallbackAvailability = 0f;
    #endregion

    public Event_Generic events;

    public float speed { get { return _speed; } set { _speed = value; } }
    private float _speed = 1;
    #endregion

    protected virtual void OnEnable()
    {
        // Re-enabling clears the count and the cooldown, but not the running flag or the window.
        if (reset_OnEnable)
        {
            currentCallbacksCount = 0;
            nextCallbackAvailability = 0f;
        }
    }

    #region External Triggerring Gates (Public)

    public virtual void FireGroup(Data_Generic data)
    {
        data_Received = data;
        FireGroup();
    }

    [Button("Fire")]
    public void FireGroup() => FireGroup(Random.Range(delay.x, delay.y));

    public void FireGroup(float delay = 0f)
    {
        // Each gate drops the call silently; only the chance roll changes state when it fails.
        if (!allowOverlappingCalls && _isRunning == true) return;

        // Negative delays become zero.
        delay = Mathf.Clamp(delay, 0f, float.PositiveInfinity);

        if (maximumAmountOfCallbacks != 0
        && currentCallbacksCount >= maximumAmountOfCallbacks) return;

        var timeNow = Time.time;
        if (triggeringWindow != 0f
        && timeNow > triggeringInterval_Endtime) return;

        if (timeNow < nextCallbackAvailability) return;

        if (gameObject.activeInHierarchy && this.enabled == true)
        {
            // Rolls against the combined chance clamped to 0..1. A success stops every coroutine
            // on this component, so when overlapping calls are allowed, the latest call restarts
            // the wait.
            if (Random.value <= Mathf.Clamp01(chanceOfFiring + currentChanceBonus))
            {
                currentChanceBonus = 0f;

                StopAllCoroutines();
                StartCoroutine(WaitAndFire(delay));
            }
            else
            {
                // Example with chanceOfFiring 0.5 and chanceIncrement 0.11: each failure adds (1 -
                // 0.61) * 0.11 = 0.0429. If the two values sum above 1, the bonus shrinks instead.
                currentChanceBonus += (1 - (chanceOfFiring + chanceIncrement)) * chanceIncrement;
            }
        }
    }

    #endregion



    public void Reset()
    {
        // Opens a new triggering window from now, e.g. a window of 4 set at time 10 accepts calls
        // until 14.
        if (triggeringWindow != 0f) triggeringInterval_Endtime = Time.time + triggeringWindow;
        currentCallbacksCount = 0;
        _isRunning = false;
    }

    IEnumerator WaitAndFire(float delay)
    {
        // The delay is divided by speed, so a 2-second delay at speed 2 waits 1 second. The
        // cooldown runs from the scheduled fire time and is stretched by up to
        // ±deviation_Interval, e.g. interval 3 with deviation 0.5 gives 1.5 to 4.5 seconds.
        var schedule = Time.time + (delay / speed);
        nextCallbackAvailability = schedule +
        intervalBetweenCallbacks * (1 + Random.Range(-deviation_Interval, deviation_Interval));

        // _isRunning is only set inside the loop, so a zero-length wait never marks the group as
        // running.
        while (Time.time < schedule)
        {
            _isRunning = true;
            yield return null;
        }

        currentCallbacksCount += 1;

        _isRunning = false;

        // Sends whatever data was last stored by FireGroup(Data_Generic).
        data_Sent = data_Received;

        events.Invoke(data_Sent);
        Send(data_Sent, receivers);
    }

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        // Receiving from another sender fires the group with a freshly rolled delay, through the
        // same gates.
        FireGroup(Random.Range(delay.x, delay.y));
        return true;
    }
}
