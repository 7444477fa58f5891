using UnityEngine;

namespace QuavoVia.Noiser
{
    /// <summary>
    /// Smooth 3D noise: each axis reads Perlin noise along its own row, advancing by time scaled by
    /// Frequency, and swings between -Amplitude and Amplitude.
    /// </summary>
    public class Noiser3D
    {
        public Vector3 Amplitude { get; set; } = Vector3.one;
        public Vector3 Frequency { get; set; } = Vector3.one;
        public Vector3 Noise { get; private set; }

        private Vector3 seed;
        private Vector3 time;

        public Noiser3D()
        {
            RandomizeNoise();
        }

        /// <summary>
        /// Moves each axis to another random row of the noise field and restarts its time, so the
        /// next pattern differs from the last.
        /// </summary>
        public void RandomizeNoise()
        {
            seed = new Vector3(Random.Range(0f, 1000f), Random.Range(0f, 1000f), Random.Range(0f, 1000f));
            time = Vector3.zero;
        }

        public void Update(float deltaTime)
        {
            time += Vector3.Scale(Frequency, new Vector3(deltaTime, deltaTime, deltaTime));
            Noise = new Vector3(
                (Mathf.PerlinNoise(seed.x, time.x) * 2f - 1f) * Amplitude.x,
                (Mathf.PerlinNoise(seed.y, time.y) * 2f - 1f) * Amplitude.y,
                (Mathf.PerlinNoise(seed.z, time.z) * 2f - 1f) * Amplitude.z);
        }
    }
}
