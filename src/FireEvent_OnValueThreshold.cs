/*
 * Compares each received float_Value with threshold and invokes the matching lower, equal or
 * higher UnityEvent; the once-only options lock the receiver after their side fires, until Reset
 * is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class FireEvent_OnValueThreshold : Receiver_Generic
{
    public bool triggerOnce_Lower;
    public bool triggerOnce_Equal;
    public bool triggerOnce_Higher;
    public float threshold;

    public UnityEvent on_Lower;
    public UnityEvent on_Equal;
    public UnityEvent on_Higher;

    private bool already_Lower;
    private bool already_Equal;
    private bool already_Higher;

    public void Reset()
    {
        already_Lower  = false;
        already_Equal  = false;
        already_Higher = false;
    }
    
    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        // Any once-only side that has fired blocks all further values, not just its own: with
        // triggerOnce_Lower set and threshold 5, a value of 2 fires on_Lower, and a later 8
        // returns false without firing on_Higher.
        if ((already_Lower && triggerOnce_Lower)
        ||  (already_Equal && triggerOnce_Equal)
        ||  (already_Higher && triggerOnce_Higher))
            return false;

        EvaluateProgress(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    private void EvaluateProgress(float value)
    {
        already_Lower  = value < threshold;
        // Mathf.Approximately lets a value just above or below threshold also count as equal, so
        // one value can fire on_Equal together with on_Lower or on_Higher.
        already_Equal  = (value == threshold || Mathf.Approximately(value, threshold));
        already_Higher = value > threshold;

        // Only listeners set up in the Inspector are counted, so an event whose listeners were all
        // added at runtime is not invoked.
        if (already_Lower && on_Lower.GetPersistentEventCount() > 0)
        {
            on_Lower.Invoke();
        }
        
        if (already_Equal && on_Equal.GetPersistentEventCount() > 0)
            on_Equal.Invoke();

        if (already_Higher && on_Higher.GetPersistentEventCount() > 0)
            on_Higher.Invoke();
    }
}
