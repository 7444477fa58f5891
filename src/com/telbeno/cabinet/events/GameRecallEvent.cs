/*
 * Captures a game recall request: the context name with hyphens turned into spaces, a delay, an
 * optional Guid, a first-event flag and the Unity frame count at construction.
 */
using System;
using UnityEngine;

namespace com.telbeno.cabinet.events
{
    public class GameRecallEvent
    {
        public GameRecallEvent(string nameContext = "base", float delay = 0, Guid? customGuid = null, bool firstEvent = false)
        {
            NameContext = nameContext.Replace('-', ' ');
            Delay = delay;
            CustomGuid = customGuid;
            FirstEvent = firstEvent;
            Frame = Time.frameCount;
        }

        public bool FirstEvent { get; }

        public string NameContext { get; }

        public float Delay { get; }

        public Guid? CustomGuid { get; set; }

        public int Frame { get; set; }
    }
}
