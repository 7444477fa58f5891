// Stand-in for Unity's Input: key state fed by the player (stubs/Player) or a test through
// PressKey/ReleaseKey; a press shows in GetKeyDown for the frame after it is fed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly object gate = new object();
        static readonly List<KeyValuePair<KeyCode, bool>> queued = new List<KeyValuePair<KeyCode, bool>>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static bool anyKey { get { return held.Count > 0; } }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        /// <summary>A key by its Unity name, e.g. "joystick button 0"; an unknown name throws, as in Unity.</summary>
        public static bool GetKeyDown(string name)
        {
            if (!System.Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key))
                throw new System.ArgumentException("Input Key named: " + name + " is unknown");
            return down.Contains(key);
        }

        /// <summary>Mouse buttons are the keys from Mouse0 on; the pointer stays where the player last put it.</summary>
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        /// <summary>Held only: there is no touch screen in the stand-in.</summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }

        public static void PressKey(KeyCode key) { lock (gate) queued.Add(new KeyValuePair<KeyCode, bool>(key, true)); }
        public static void ReleaseKey(KeyCode key) { lock (gate) queued.Add(new KeyValuePair<KeyCode, bool>(key, false)); }

        /// <summary>Called by the player loop at the start of each frame.</summary>
        public static void NextFrame()
        {
            down.Clear();
            up.Clear();
            lock (gate)
            {
                foreach (var e in queued)
                {
                    if (e.Value && held.Add(e.Key)) down.Add(e.Key);
                    else if (!e.Value && held.Remove(e.Key)) up.Add(e.Key);
                }
                queued.Clear();
            }
        }
    }
}
