using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A component whose values a tween can read and drive by index. TweenableMembers names each
/// index that can be tweened.
/// </summary>
public abstract class TweenableBase<T> : MonoBehaviour
{
    /// <summary>
    /// Set while something outside (a tween, a timeline) drives the values instead of the
    /// component's own playback.
    /// </summary>
    [HideInInspector] public bool externalControlled;

    public abstract Dictionary<int, string> TweenableMembers { get; }

    public abstract T GetTweenableValue(int index);

    public abstract void SetTweenableValue(int index, T value);
}
