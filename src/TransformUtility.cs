/*
 * Captures and restores a transform's local position, Euler angles and scale through a plain
 * struct, so a snapshot can be reapplied later.
 */
using UnityEngine;

public class TransformUtility
{
    public struct TransformData
    {
        /// <summary>
        /// Values are local, so restoring them under a different parent gives a different world
        /// placement.
        /// </summary>
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale;
    }

    public static void SaveTransformData(Transform t, out TransformData data)
    {
        data.localPosition = t.localPosition;
        data.localEulerAngles = t.localEulerAngles;
        data.localScale = t.localScale;
    }

    public static void LoadTransformData(TransformData data, Transform t)
    {
        t.localPosition = data.localPosition;
        t.localEulerAngles = data.localEulerAngles;
        t.localScale = data.localScale;
    }
}
