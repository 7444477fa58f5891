using UnityEngine;

namespace QuavoVia.Noiser
{
    /// <summary>
    /// Random shake offsets with no continuity from one frame to the next.
    /// </summary>
    public static class NoiseGeneretor
    {
        /// <summary>
        /// Each axis is drawn in [-strength, strength] and scaled by constantNoiseFactor, which the
        /// callers divide out again where they need the raw deviation.
        /// </summary>
        public static Vector3 GetHardNoise(Vector3 strength, float constantNoiseFactor)
        {
            return new Vector3(
                Random.Range(-strength.x, strength.x),
                Random.Range(-strength.y, strength.y),
                Random.Range(-strength.z, strength.z)) * constantNoiseFactor;
        }
    }
}
