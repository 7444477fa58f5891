/*
 * Timeline track that accepts ReflectionProbeClip clips and binds to a ReflectionProbe. Its clips
 * are mixed by a ReflectionProbeMixerBehaviour playable, created with one input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1, 1, 1)]
[TrackClipType(typeof(ReflectionProbeClip))]
[TrackBindingType(typeof(ReflectionProbe))]
public class ReflectionProbeTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<ReflectionProbeMixerBehaviour>.Create(graph, inputCount);
    }

    public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
    {
        base.GatherProperties(director, driver);
    }
}
