/*
 * Schedule cancels any pending calls, then fires every GroupOfEvents once after its own delay.
 * Each delay is a flat part plus parts that grow with the group's position in the array after
 * events.Shuffle().
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using _Core._Scripts.Utility;

public class FireEvents_OverTime : MonoBehaviour
{
    [Range(0, 3)]
    public float delay_flat;

    [Range(0, 3)]
    public float delay_Shared;

    [Range(0, 3)]
    public float delay_Spread;

    [MinMaxSlider(0, 1)] 
    public Vector2 delay_Deviation = new(0, .15f);
    
    public GroupOfEvents[] events;

    public int callsOverTime = 1;


    public void Schedule()
    {
        StopAllCoroutines();

        var event_Count = events.Length;

        events.Shuffle();

        for (int index = 0; index < event_Count; index++)
        {
            // Each part is base times (1+d), raised to the power (1+d'), with d and d' drawn from
            // delay_Deviation. With zero deviation, flat 0.2, shared 0.5, spread 1 and four
            // events, index 2 waits 0.2 + 1.0 + 0.5 = 1.7 seconds, and index 0 waits only the flat
            // part.
            var delay_flat = Mathf.Pow(this.delay_flat * (1 + Random.Range(delay_Deviation.x, delay_Deviation.y)), 1 + Random.Range(delay_Deviation.x, delay_Deviation.y));
            var delay_shared = Mathf.Pow(delay_Shared * index * (1 + Random.Range(delay_Deviation.x, delay_Deviation.y)), 1 + Random.Range(delay_Deviation.x, delay_Deviation.y));
            var delay_spread = Mathf.Pow((delay_Spread / event_Count) * index * (1 + Random.Range(delay_Deviation.x, delay_Deviation.y)), 1 + Random.Range(delay_Deviation.x, delay_Deviation.y));

            StartCoroutine(ScheduleCalls(events[index], delay_flat + delay_shared + delay_spread));
        }
    }

    private IEnumerator ScheduleCalls(GroupOfEvents event_Holder, float delay)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        // Holds the call until the end of the frame.
        yield return new WaitForEndOfFrame();

        event_Holder.FireGroup();
    }
}
