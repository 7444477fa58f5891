/*
 * Base grid that holds serialized bounds and a runtime-only slot list, with do-nothing hooks for
 * plays output, win output and slot assembly.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractFreeplaysGrid : GameEntityBase
{
    [SerializeField] protected Vector2Int bounds;
    [System.NonSerialized] protected List<SpriteAbstractGridSlot> slots = new List<SpriteAbstractGridSlot>();

    protected virtual void SetPlaysOutput(int value)
    {
    }

    protected virtual void SetWinOutput(int value)
    {
    }

    protected virtual void AssembleSlots()
    {
    }
}
