using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One object of an animation library: its id and the frame animations it has.
/// </summary>
[Serializable]
public class ObjectAnimationsDefinition<FRAME, ID> : HashableItem
    where FRAME : UnityEngine.Object where ID : IComparable
{
    [SerializeField] private ID id;

    [SerializeField] private List<AnimationDefinition<FRAME>> animations = new List<AnimationDefinition<FRAME>>();

    public ID Id => id;

    public List<AnimationDefinition<FRAME>> Animations => animations;

    /// <summary>
    /// Null when the index is out of range.
    /// </summary>
    public AnimationDefinition<FRAME> GetAnimation(int index)
    {
        return index >= 0 && index < animations.Count ? animations[index] : null;
    }

    /// <summary>
    /// Every animation whose name hashes to animationHash; empty when none does.
    /// </summary>
    public List<AnimationDefinition<FRAME>> GetAnimations(int animationHash)
    {
        return animations.FindAll(animation => animation != null && animation.HashID == animationHash);
    }

    /// <summary>
    /// Hashes this object by its id and each animation by its name, keeping their positions.
    /// </summary>
    public void GenerateHashIDs(int index)
    {
        GenerateHashID(id?.ToString() ?? string.Empty, index);
        for (int i = 0; i < animations.Count; i++)
        {
            animations[i]?.GenerateHashID(animations[i].name, i);
        }
    }
}
