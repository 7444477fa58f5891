/*
 * Timeline player that also caches the SpineControllerBase kept on its object by RequireComponent,
 * before the base Awake.
 */
using UnityEngine.Playables;
using UnityEngine;
using NaughtyAttributes;
using Scriptable.Events;

[RequireComponent(typeof(SpineControllerBase))]
public class TimelineSpineAnimatorPlayer : TimelineAnimatorPlayer
{
    private SpineControllerBase spineController;

    protected override void Awake()
    {
        spineController = GetComponent<SpineControllerBase>();
        base.Awake();
    }

}
