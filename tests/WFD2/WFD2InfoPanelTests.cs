/*
 * Checks that two win roll-ups started a frame apart on the info panel leave no pooled sound
 * playing once both have run. A sound object is built with an SFX pool and a sound manager, and
 * the panel is given a looping roll-up clip and a linear curve.
 */
using System.Reflection;
using Games.WFD2._Scripts;
using QuavoVia.Pool;
using UnityEngine;
using Xunit;

namespace Program.Tests.WFD2
{
    /// <summary>The WFD info panel's win roll-up with its looping sound, played from the sound manager's pool.</summary>
    public class WFD2InfoPanelTests
    {
        /// <summary>
        /// DeclaredOnly at each level lets private fields of base classes be found; a name that no
        /// type declares ends with type null and GetField throwing.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); ; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
        }

        [Fact]
        public void OverlappingRollupsEachStopTheirLoopingSound()
        {
            var sound = new GameObject("sound");
            // It stays inactive while the pool prefab and the mixer controller are set, so its
            // components wake with both in place.
            sound.SetActive(false);
            var source = new GameObject("sfx source");
            source.AddComponent<AudioSource>();
            source.AddComponent<AudioSource>();
            Set(sound.AddComponent<SFXPoolManager>(), "m_prefab", source.AddComponent<AudioPoolObject>());
            Set(sound.AddComponent<SoundManager>(), "audioMixerController", new AudioMixerController());
            sound.SetActive(true);
            var loop = new CustomAudioClip();
            // 100 samples at 100 Hz make a one-second clip.
            loop.audioClip = new AudioClip { samples = 100, frequency = 100 };
            Set(loop, "loop", true);
            var panel = new GameObject("info panel").AddComponent<WFD_InfoPanel>();
            Set(panel, "RollupLoopSfx", loop);
            Set(panel, "rollupWinCurve", AnimationCurve.Linear(0, 0, 1, 1));

            panel.SetTotalWinRollup(0, 100);
            PlayerLoopDriver.Step();
            panel.SetTotalWinRollup(100, 250);
            for (int frame = 0; frame < 200; frame++) PlayerLoopDriver.Step();

            // Passing true also counts inactive pool objects, so sounds that were returned to the
            // pool are still checked.
            Assert.DoesNotContain(sound.GetComponentsInChildren<AudioPoolObject>(true), sfx => sfx.IsPlaying);
            Object.DestroyImmediate(panel.gameObject);
            Object.DestroyImmediate(sound);
            Object.DestroyImmediate(source);
        }
    }
}
