// Stand-in for Unity's UnityEngine.VFX.VisualEffect: holds whether it plays and the values set on its properties; draws nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void SetFloat(string name, float f)
        {
            floats[name] = f;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float f) ? f : 0f;
        }
    }
}
