// The stand-in's own helper (not a Unity type): keeps an object's handler on PlayerLoopDriver.frameUpdate while it is switched on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class FrameTicker
    {
        static readonly HashSet<Action> ticking = new HashSet<Action>();

        internal static void Set(Action handler, bool on)
        {
            if (on && ticking.Add(handler)) PlayerLoopDriver.frameUpdate += handler;
            else if (!on && ticking.Remove(handler)) PlayerLoopDriver.frameUpdate -= handler;
        }
    }
}
