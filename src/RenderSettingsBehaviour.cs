/*
 * Per-clip tween data for render settings: gradient parameters for the sky, equator, ground and
 * ambient colours, and float parameters for ambient and reflection intensity.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class RenderSettingsBehaviour : PlayableTweenBehaviourBase
{
    public GradientTweenParameter skyColorGradientTweenParameter;
    public GradientTweenParameter equatorColorGradientTweenParameter;
    public GradientTweenParameter groundColorGradientTweenParameter;
    public GradientTweenParameter ambientColorGradientTweenParameter;
    public FloatTweenParameter ambientIntensity;
    public FloatTweenParameter reflectionIntensity;
}
