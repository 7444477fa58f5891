/*
 * Timeline clip asset that creates a RenderSettingsBehaviour playable from the template it gets
 * through TweenClipBase.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using PlayableTween;

[Serializable]
public class RenderSettingsClip : TweenClipBase<RenderSettingsBehaviour>
{
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<RenderSettingsBehaviour>.Create(graph, template);
    }
}
