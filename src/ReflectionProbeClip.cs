/*
 * Timeline clip asset that creates a ReflectionProbeBehaviour playable from its serialized
 * template; ClipCaps.None means the clip declares no blending, looping, speed or extrapolation
 * capabilities.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ReflectionProbeClip : PlayableAsset, ITimelineClipAsset
{
    public ReflectionProbeBehaviour template = new ReflectionProbeBehaviour();
    public ClipCaps clipCaps => ClipCaps.None;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<ReflectionProbeBehaviour>.Create(graph, template);
    }
}
