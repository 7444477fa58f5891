/*
 * Fires a boolean event as the lerp value enters or leaves configured time ranges. Start reports
 * the state for the initial time, and each OnLerp passes t to every definition. Each range keeps
 * its own flag, so the event fires only on transitions. Within one definition, once a range has
 * fired true, the other ranges are skipped until that range is left.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class LerpRangedEvent : LerpBase
{
    [SerializeField] private RangeEventDefinition[] events = new RangeEventDefinition[0];

    protected override void Start()
    {
        base.Start();

        // Runs after base.Start, so an update in START mode has already passed t through Update
        // before Initialize resets the flags and reports the state.
        for (int i = 0; i < events.Length; i++)
        {
            events[i].Initialize(time);
        }
    }

    protected override void OnLerp(float t)
    {
        for (int i = 0; i < events.Length; i++)
        {
            events[i].Update(t);
        }
    }

    [Serializable]
    private sealed class RangeEventDefinition
    {
        [Serializable]
        private class RangeTime
        {
            [HideInInspector] public bool flag = false;
            public float startTime;
            public float endTime;
        }

        [SerializeField] private UnityEvent<bool> OnRangeChanged;
        [SerializeField] private RangeTime[] ranges;

        /// <summary>
        /// The range that last fired true; while it is set, the other ranges in this definition are
        /// not checked.
        /// </summary>
        private RangeTime currentTriggeredRange;

        public void Initialize(float t)
        {
            currentTriggeredRange = null;

            // Fires once per range, so with several ranges the listener gets one call each, and
            // the last range's result is the final state.
            for (int i = 0; i < ranges.Length; i++)
            {
                var range = ranges[i];
                range.flag = false;

                // Both ends are inclusive: with a range of 0.2 to 0.4, both 0.2 and 0.4 count as
                // inside.
                if (t >= range.startTime && t <= range.endTime)
                {
                    range.flag = true;
                    OnRangeChanged?.Invoke(true);
                }
                else
                {
                    range.flag = false;
                    OnRangeChanged?.Invoke(false);
                }
            }
        }

        public void Update(float t)
        {
            for (int i = 0; i < ranges.Length; i++)
            {
                var range = ranges[i];

                if (currentTriggeredRange == null || range == currentTriggeredRange)
                {
                    if (t >= range.startTime && t <= range.endTime)
                    {
                        // Fires only on entry, not on every update while t stays inside the range.
                        if (!range.flag)
                        {
                            range.flag = true;
                            OnRangeChanged?.Invoke(true);
                            currentTriggeredRange = range;
                        }
                    }
                    else
                    {
                        // Fires false only when leaving a range that had fired true, and frees the
                        // other ranges to be checked.
                        if ((t < range.startTime || t > range.endTime) && range.flag)
                        {
                            range.flag = false;
                            OnRangeChanged?.Invoke(false);
                            currentTriggeredRange = null;
                        }
                    }
                }
            }
        }

        private void Reset()
        {
            currentTriggeredRange = null;
        }
    }
}
