/*
 * A singleton MonoBehaviour, created on first access, that sends key press and release events to
 * callbacks registered per KeyCode. Each frame in which some key is held, Update works out the
 * Shift, Control and Alt state. For every registered key that went down or up that frame, it calls
 * that key's callbacks in registration order with the key, the modifiers and the event type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace com.telbeno.common.utils
{
    public class InputHelper : MonoBehaviour
    {
        private static InputHelper _instance;
        public static InputHelper Instance
        {
            get
            {
                // ReferenceEquals checks the managed reference only, not Unity's overloaded null
                // test; the GameObject is created on first access.
                if (ReferenceEquals(_instance, null))
                {
                    _instance = new GameObject("InputHelper").AddComponent<InputHelper>();
                }

                return _instance;
            }
        }

        private Dictionary<KeyCode, List<Action<KeyCode, EventModifiers, EventType>>> callbacks = new Dictionary<KeyCode, List<Action<KeyCode, EventModifiers, EventType>>>();

        /// <summary>
        /// Duplicates are kept, so an action registered twice fires twice. List.Remove in
        /// unregister drops one occurrence per call and leaves empty lists in the dictionary.
        /// </summary>
        public void register(KeyCode code, Action<KeyCode, EventModifiers, EventType> action)
        {
            if (!callbacks.ContainsKey(code))
            {
                callbacks[code] = new List<Action<KeyCode, EventModifiers, EventType>>();
            }
            callbacks[code].Add(action);
        }

        public void unregister(KeyCode code, Action<KeyCode, EventModifiers, EventType> action)
        {
            if (callbacks.ContainsKey(code))
            {
                callbacks[code].Remove(action);
            }
        }

        /// <summary>
        /// Returns value when either the left or the right key of the pair is held, otherwise 0.
        /// </summary>
        int kbd(KeyCode left, KeyCode right, int value)
        {
            if(!Input.GetKey(left) && !Input.GetKey(right))
            {
                return 0;
            }
            return value;
        }

        public void Update()
        {
            if(!Input.anyKey)
            {
                return;
            }
            // The sum matches the EventModifiers flags Shift=1, Control=2 and Alt=4, so holding
            // Shift and Alt gives 5.
            var modifiers = (EventModifiers)(
                kbd(KeyCode.LeftShift, KeyCode.RightShift, 1) +
                kbd(KeyCode.LeftControl, KeyCode.RightControl, 2) +
                kbd(KeyCode.LeftAlt, KeyCode.RightAlt, 4)
                );

            foreach (var keyCallbacks in callbacks)
            {
                // A key that goes down and up in the same frame fires KeyDown first, then KeyUp.
                if (Input.GetKeyDown(keyCallbacks.Key))
                {
                    foreach(var callback in keyCallbacks.Value)
                    {
                        callback(keyCallbacks.Key, modifiers, EventType.KeyDown);
                    }
                }
                if (Input.GetKeyUp(keyCallbacks.Key))
                {
                    foreach (var callback in keyCallbacks.Value)
                    {

                        callback(keyCallbacks.Key, modifiers, EventType.KeyUp);
                    }
                }


            }
        }
    }
}
