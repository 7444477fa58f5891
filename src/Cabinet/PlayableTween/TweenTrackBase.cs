/*
 * Mixer data structs that all implement ITweenMixerData. Each pairs a mixer mode and a weight with
 * the values being blended: a single generic value, a light's intensity and color, a transform's
 * position, rotation and scale, or per-element arrays.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = System.Object;

namespace PlayableTween {
    public struct TweenMixerData<T> : ITweenMixerData {
        public ETweenMixerDataMode mixerMode { get; set; }
        public float weight { get; set; }
        public T data;
    }

    public struct LightMixerData : ITweenMixerData {
        public ETweenMixerDataMode mixerMode { get; set; }
        public float weight { get; set; }
        public float intensity;
        public Color color;
    }

    /// <summary>
    /// Timeline管理的数据格式
    /// </summary>
    public struct TransformTweenMixerData : ITweenMixerData {
        public ETweenMixerDataMode mixerMode { get; set; }
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
        public float weight { get; set; }
    }

    public struct TMPTweenMixerData : ITweenMixerData {
        public ETweenMixerDataMode mixerMode { get; set; }
        /// <summary>
        /// The arrays are references, so copying this struct shares the same arrays, and each array
        /// stays null until assigned.
        /// </summary>
        public Vector3[] position;
        public Vector3[] rotation;
        public Vector3[] scale;
        public Vector2[] pivotOffset;
        public Color[]   color;
        public float     weight { get; set; }
    }
}
