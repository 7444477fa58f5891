using UnityEngine;

/// <summary>
/// Class created to provide an easier way to 'Roll' for biased/weighted numbers.
/// 
/// I.E An enemy has an 80% of a certain action and a 20% chance for a different action but the precist probability varyes by game events! 
/// printed.
/// </summary>
public class BiasedIntRandomGenerator
{
    private RandomSelection[] selections;

    public BiasedIntRandomGenerator(params RandomSelection[] selections)
    {
        this.selections = selections;
    }

    /// <summary>
    /// Returns a random value from the option's setted for this instance
    /// </summary>
    public float GetRandomValue() => GetRandomValue(selections);

    /// <summary>
    /// Returns a random value from the option's passed as parameter
    /// </summary>
    public static int GetRandomValue(params RandomSelection[] selections)
    {
        // This is the same cumulative walk as the float version: probabilities are added in order,
        // and the first running total at or above the roll wins.
        var rand = Random.value;
        var currentRange = 0f;

        for (int i = 0; i < selections.Length; i++)
        {
            currentRange += selections[i].probability;
            if (rand <= currentRange)
            {
                return selections[i].GetValue();
            }
        }

        // Returned when the probabilities sum below the roll, or when there are no options at all.
        return -1;
    }

    /// <summary>
    /// Defines the options available to the BiasedIntRandomGenerator.
    /// 
    /// Obs: "minValue" and "maxValue" are used to random between a range of a chosen "probability".
    /// </summary>
    public struct RandomSelection
    {
        private int minValue;
        private int maxValue;

        /// <summary>
        /// The rolling probability in between 0-1, from minValue to maxValue
        /// I.E a probability of 0.3f indicates the likelyhood for the value to be picked from all the options available in the random generator.
        /// </summary>
        public float probability;

        public RandomSelection(int minValue, int maxValue, float probability)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.probability = probability;
        }

        /// <summary>
        /// Integer Random.Range excludes its maximum; the +1 makes maxValue reachable, so (1, 3)
        /// yields 1, 2 or 3.
        /// </summary>
        public int GetValue() => Random.Range(minValue, maxValue+1);
    }
}
