/*
 * Defines a Timeline track whose clips are ActivatorPlayableAsset and whose binding is an
 * ActivatorBehaviour, and which keeps a serialized post-playback state that it passes to the mixer
 * it builds.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
[TrackClipType(typeof(ActivatorPlayableAsset))]
[TrackBindingType(typeof(ActivatorBehaviour))]
public class ActivationComponentTrack : TrackAsset
{
    ActivationMixerPlayable m_ActivationMixer;

    [SerializeField] ActivationTrack.PostPlaybackState m_PostPlaybackState = ActivationTrack.PostPlaybackState.LeaveAsIs;

    public ActivationTrack.PostPlaybackState postPlaybackState
    {
        get => m_PostPlaybackState;
        set => m_PostPlaybackState = value;
    }

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        ScriptPlayable<ActivationMixerPlayable> scriptPlayable = ActivationMixerPlayable.Create(graph, inputCount);
        m_ActivationMixer = scriptPlayable.GetBehaviour();
        // The stored post-playback setting reaches the mixer only here, when the graph is built,
        // so setting the property later does not change a mixer that already exists.
        m_ActivationMixer.postPlaybackState = postPlaybackState;
        return scriptPlayable;
    }

    protected override void OnCreateClip(TimelineClip clip)
    {
        clip.displayName = "Active";
        base.OnCreateClip(clip);
    }
}
