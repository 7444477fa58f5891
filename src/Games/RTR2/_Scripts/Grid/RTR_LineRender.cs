/*
 * Pooled win-line drawing. Every LineRenderer in the array gets the same world-space path through
 * the slot positions, plus an end cap on each side, and one PlayableDirector animates them all. A
 * callback passed to PlayAnimation runs when the director stops and is then detached, so it fires
 * once.
 */
using System;
using System.Collections.Generic;
using Games.RTR2._Scripts.Grid;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_LineRender : PoolObjectBehaviour
    {
        [SerializeField] private LineRenderer[] lineRenders;
        [SerializeField] private PlayableDirector pDirector;
        [SerializeField] private Vector3  lineEndCapOffset = new Vector3(2.05f, 0, 0);
        private Action<PlayableDirector> currentCallbackOnWinlineDisappears;

        void Awake()
        {
            // RemoveCurrentCallback is subscribed first, so it runs before any per-play callback.
            // An event invokes the delegate list as it was when the event fired, so removing the
            // callback there still lets it run this one time.
            pDirector.stopped += RemoveCurrentCallback;
            for (int i = lineRenders.Length - 1; i >= 0; i--)
                lineRenders[i].useWorldSpace = true;
        }

        public void Build(List<AbstractGridSlot> lineSlots)
        {
            var lineSlotPositions = new List<Vector3>();
            for (var i = 0; i < lineSlots.Count; i++)
                lineSlotPositions.Add(lineSlots[i].SlotSymbol.position);
            Build(lineSlotPositions);
        }
        
        /// <summary>
        /// Needs at least one position. Points are written in reverse order. With five slots
        /// p0..p4, the seven points are p4+offset, p4, p3, p2, p1, p0, p0-offset, so the line runs
        /// from the last slot's outer cap to the first slot's.
        /// </summary>
        public void Build(List<Vector3> lineSlots)
        {
            var linePostionsCount = lineSlots.Count + 2;
            
            for (var i = 0; i < lineRenders.Length; i++)
            {
                var lineRender = lineRenders[i];
                lineRender.positionCount = linePostionsCount;
                lineRender.SetPosition(0, lineSlots[lineSlots.Count-1]+ lineEndCapOffset);
                lineRender.SetPosition( linePostionsCount-1, lineSlots[0] - lineEndCapOffset);
            }
            
            var lenght = lineSlots.Count;
            for (var i = 0; i < lenght; i++)
            {
                var pos = lineSlots[lenght - 1-i];
                for (int j = 0; j < lineRenders.Length; j++)
                {
                    lineRenders[j].SetPosition((i+1), pos);
                }
            }

            StopAnimation();	
        }

        public void PlayAnimation()
        {
            StopAnimation();
            pDirector.Play();
        }

        public void PlayAnimation(Action<PlayableDirector> callback)
        {
            StopAnimation();
            pDirector.Play();
            currentCallbackOnWinlineDisappears = callback;
            pDirector.stopped += callback;
        }

        public void StopAnimation()
        {
            pDirector.time = 0;
            pDirector.Evaluate();
            pDirector.Stop();
        }
        
        private void RemoveCurrentCallback(PlayableDirector director)
        {
            pDirector.stopped -= currentCallbackOnWinlineDisappears;
            currentCallbackOnWinlineDisappears = null;
        }
    }
}
