/*
 * Enumerates the kinds of play an animation queue can take: None, Instant, Delayed and
 * ElapsedVideoRate.
 */
using DG.Tweening;
using UnityEngine;
using Games.WFD2._Scripts;
using Spine;
using Spine.Unity;
using UnityEngine.UI;
using _Core._Scripts.Utility;
using Animation = Spine.Animation;

namespace Games.WFD2._Scripts
{
    // ReSharper disable once CheckNamespace

    public enum AnimationQueuePlayKind
    {
        None,
        Instant,
        Delayed,
        ElapsedVideoRate
    }
}
