/*
 * Draws a random number from the range when enabled, if the flag allows, or whenever Generate is
 * called. It passes the number to passFloat and then to one threshold event.
 */
using UnityEngine;
using UnityEngine.Events;
using SlotsGame.SharedResources;

[System.Serializable]
public class GenerateRandomFloat : MonoBehaviour
{
    public bool generateOnEnable = true;

    public Vector2 range;

    public Event_Float passFloat;

    public float threshold;
    public Event_Float overTheThreshold;
    public Event_Float underTheThreshold;

    private void OnEnable()
    {
        if (generateOnEnable)
        {
            Generate();
        }
    }

    public void Generate()
    {
        float number = MathExtensions.RandomInRange(range);

        if (passFloat.GetPersistentEventCount() > 0)
            passFloat.Invoke(number);

        // A value equal to the threshold goes to underTheThreshold. Each event is invoked only
        // when it has persistent listeners.
        if (number > threshold)
        {
            if (overTheThreshold.GetPersistentEventCount() > 0)
                overTheThreshold.Invoke(number);
        }
        else
        {
            if (underTheThreshold.GetPersistentEventCount() > 0)
                underTheThreshold.Invoke(number);
        }
    }

}
