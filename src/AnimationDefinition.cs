/*
 * Describes a named animation built from frames, identified by an Animator string hash and an
 * index. HashableItem holds the name, index and hash, which keep their -1 defaults until
 * GenerateHashID is called. AnimationDefinition adds a frame array whose timing comes from
 * frameRate.
 */
using UnityEngine;
using System;

[Serializable]
public class HashableItem
{
    [ReadOnly]
    [SerializeField]
    private string NAME;

    [ReadOnly]
    [SerializeField]
    private int hashID = -1;

    [ReadOnly]
    [SerializeField]
    private int index  = -1;

    public int HashID
    {
        get { return hashID; }
    }

    public int Index
    {
        get { return index; }
    }

    public string Name
    {
        get { return NAME; }
    }

    public void GenerateHashID(string idName, int index)
    {
        this.NAME = idName;
        this.index  = index;
        hashID      = GenerateHash(idName);
    }

    public static int GenerateHash(string name)
    {
        return Animator.StringToHash(name);
    }
}

[Serializable]
public class AnimationDefinition<FRAME> : HashableItem where FRAME : UnityEngine.Object
{
    public string name;

    [SerializeField]
    private FRAME[] frames;
    public int frameRate = 60;

    public float FrameDuration
    {
        get
        {
            // A frame rate of zero or below yields zero, which also makes Duration zero.
            if (frameRate <= 0) return 0;
            return 1f / frameRate;
        }
    }

    public float Duration
    {
        get
        {
            // For example, 30 frames at 60 fps give 0.5 seconds.
            return TotalFrames * FrameDuration;
        }
    }

    public int TotalFrames
    {
        get
        {
            return frames.Length;
        }
    }

    public FRAME GetFrame(int index)
    {
        // An empty array returns default, which is null for these object types.
        if (frames.Length == 0) return default;
        // Wraps the index into range: with 30 frames, 32 maps to 2 and -1 maps to 29.
        return frames[(int) Mathf.Repeat(index, TotalFrames)];
    }
}
