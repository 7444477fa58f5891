/*
 * Holds an object with its off-screen and on-screen positions; the Transform/Vector2 form is
 * serializable.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TweenerDataType<T, U>
{
    public T Obj;
    public U OffScreenPos;
    public U OnScreenPos;
}

[Serializable]
public class TweenerDataTypeTransform : TweenerDataType<Transform, Vector2>
{

}
