// Stand-in for Unity's UnityEngine.Audio.AudioMixer: the mixer asset's groups and the values set on its parameters (nothing is mixed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // The groups of the asset; the player ships no mixer asset, so none unless added.
        public List<AudioMixerGroup> groups { get; } = new List<AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => g.name.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }
}
