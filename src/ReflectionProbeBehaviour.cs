/*
 * Per-clip data for reflection probe clips: a flag for updating the environment and an intensity.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class ReflectionProbeBehaviour : PlayableBehaviour
{
    public bool updateEnvironment;
    public float intensity = 1f;
}
