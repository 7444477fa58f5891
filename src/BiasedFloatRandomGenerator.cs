using UnityEngine;

/// <summary>
/// Class created to provide an easier way to 'Roll' for biased/weighted numbers.
/// 
/// I.E An enemy has an 80% of a certain action and a 20% chance for a different action but the precist probability varyes by game events! 
/// printed.
/// </summary>
public class BiasedFloatRandomGenerator
{
    private RandomSelection[] selections;

    public BiasedFloatRandomGenerator(params RandomSelection[] selections) => this.selections = selections;
    
    /// <summary>
    /// Returns a random value from the option's setted for this instance
    /// </summary>
    public float GetRandomValue() => GetRandomValue(selections);

    /// <summary>
    /// Returns a random value from the option's passed as parameter
    /// </summary>
    public static float GetRandomValue(params RandomSelection[] selections)
    {
        // Cumulative walk: with probabilities 0.8 and 0.2, a roll of 0.85 passes the first range
        // (up to 0.8) and lands in the second (up to 1.0). The order of the options sets which
        // range each covers.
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

        // Reached only when the roll exceeds the sum of all probabilities; options summing to 0.6
        // give -1 about 40% of the time.
        return -1;
    }

    /// <summary>
    /// Defines the options available to the BiasedFloatRandomGenerator.
    /// 
    /// Obs: "minValue" and "maxValue" are used to random between a range of a chosen probability.
    /// </summary>
    public struct RandomSelection
    {
        private float minValue;
        private float maxValue;

        /// <summary>
        /// The rolling probability in between 0-1, from minValue to maxValue
        /// I.E A probability of 0.3f indicates the likelyhood for the value to be picked from all the options available in the random generator.
        /// </summary>
        public float probability;

        public RandomSelection(int minValue, int maxValue, float probability)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.probability = probability;
        }

        /// <summary>
        /// Float Random.Range can return both ends.
        /// </summary>
        public float GetValue() => Random.Range(minValue, maxValue);
    }
}
