using System;
using PlayableTween;
using UnityEngine;

/// <summary>
/// The behaviour of a clip that tweens values over its length. mixerMode tells the track's mixer
/// how this clip's values join the values it has so far.
/// </summary>
[Serializable]
public abstract class PlayableTweenBehaviourBase : PlayableCallbackBehaviour
{
    public ETweenMixerDataMode mixerMode = ETweenMixerDataMode.Override;
}
