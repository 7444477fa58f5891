/*
 * Serializable animation settings. AnimationConfig holds an index and a queue of follow-up
 * entries. Each subclass adds one selector field: a kind with a bonus index, a collector count, a
 * growing-win state or a grid state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.common.log;
using DG.Tweening;
using QuavoVia.Pool;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using _Core._Scripts;
using _Core._Scripts.Entities;
using _Core._Scripts.Utility;

namespace Games.WFD2._Scripts
{
    [Serializable]
    public class AnimationKindConfig : AnimationConfig
    {
        public enum AnimationKind
        {
            None,
            Idle,
            BonusStarted,
        }

        public int bonusIndex;
        public AnimationKind Kind;
    }

    [Serializable]
    public class CollectorAnimationConfig : AnimationConfig
    {
        public int CollectorCount = -1;
    }

    [Serializable]
    public class GrowingWinAnimationConfig : AnimationConfig
    {
        public GrowingWinStateKind GrowingWinStateKind;
    }

    [Serializable]
    public class GridAnimationConfig : AnimationConfig
    {
        public GridState GridState;
    }

    [Serializable]
    public class AnimationConfig
    {
        /// <summary>
        /// Defaults to -1 until it is set in the inspector.
        /// </summary>
        public int AnimationIndex = -1;
        /// <summary>
        /// Each entry points to another config, so configs can nest through their queues.
        /// </summary>
        public List<AnimationQueue> Queue;
    }

    public enum AnimationQueuePlayKind
    {
        Once,
        Loop,
    }

    [Serializable]
    public class AnimationQueue
    {
        public AnimationConfig config;
        public AnimationQueuePlayKind playKind;
        public float elapsedVideoRatio;
        /// <summary>
        /// Defaults to -1 until it is set in the inspector.
        /// </summary>
        public float delay = -1f;
    }
}
