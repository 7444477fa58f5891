using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The objects (for example the symbols) that have frame animations, each with its own list of
/// animations. Objects are found by index or by the hash of their id; several objects may share
/// an id, as variants to pick from.
/// </summary>
public abstract class ObjectAnimationAssetLibrary<FRAME, ID> : ObjectAnimationAssetLibraryBase
    where FRAME : UnityEngine.Object where ID : IComparable
{
    [SerializeField] private List<ObjectAnimationsDefinition<FRAME, ID>> objects =
        new List<ObjectAnimationsDefinition<FRAME, ID>>();

    [NonSerialized] private bool hashesGenerated;

    /// <summary>
    /// Null when the index is out of range.
    /// </summary>
    public ObjectAnimationsDefinition<FRAME, ID> GetObject(int index)
    {
        GenerateHashIDs();
        return index >= 0 && index < objects.Count ? objects[index] : null;
    }

    /// <summary>
    /// Every object whose id hashes to objectHash, in library order; empty when none does.
    /// </summary>
    public List<ObjectAnimationsDefinition<FRAME, ID>> GetObjects(int objectHash)
    {
        GenerateHashIDs();
        return objects.FindAll(definition => definition != null && definition.HashID == objectHash);
    }

    /// <summary>
    /// Hashes are made from the names, so making them again always gives the same values.
    /// </summary>
    private void GenerateHashIDs()
    {
        if (hashesGenerated) return;
        hashesGenerated = true;

        for (int i = 0; i < objects.Count; i++)
        {
            objects[i]?.GenerateHashIDs(i);
        }
    }
}
