using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// A clip asset that represents the "light effects".
/// This is what is created in the timeline panel.
/// Note that the playable is always procedural.
/// The template variable is what is actually being modified when editing in the editor or inspector.
/// </summary>
[Serializable]
public class CabinetLightClip : PlayableAsset, ITimelineClipAsset
{
    /// <summary>
    ///Sets certain features such as clip extrapolation.
    /// </summary>
    public ClipCaps clipCaps
    {
        get
        {
            // Blending gives overlapping clips fractional input weights, which the mixer
            // multiplies colours by.
            return ClipCaps.ClipIn | ClipCaps.Blending | ClipCaps.Looping | ClipCaps.Extrapolation;
        }
    }

    /// <summary>
    /// This function is called when the timeline editor needs to instantiate the clip.
    /// This is what is able to get the data from the clip editing in the timeline editor to actually be able to work with it in the scene
    /// </summary>
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // The behaviour is created from the template, so clipDuration set on the template before
        // this runs reaches the runtime clip.
        return ScriptPlayable<CabinetLightBehaviour>.Create(
            graph,
            template,
            0
        );
    }

    /// <summary>
    /// This is the prototype of the clip that is shared with the timeline editor.
    /// Known as the template shared by all clips in the editor.
    /// </summary>
    public CabinetLightBehaviour template = new CabinetLightBehaviour();
}
