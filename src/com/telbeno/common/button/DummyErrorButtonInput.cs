/*
 * Stands in for a button input that has no buttons. The count is zero, buttonList returns an empty
 * array, and every isPressed query, by name or by action, answers false. Lamp requests are
 * ignored, and the config passed to initialize is only kept for selectedConfigItem.
 */
using System;
using System.Collections.Generic;
using com.telbeno.common.io;
using com.telbeno.common.model;

namespace com.telbeno.common.button
{
    public class DummyErrorButtonInput : IButtonInput
    {
        private IOEventManager eventManager;
        private Dictionary<String, bool> buttonState = new Dictionary<string, bool>();

        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        public bool isPressed(String name)
        {
            return false;
        }

        public bool isPressed(ButtonAction name)
        {
            return false;
        }

        public void reset() { }

        public void detach(bool waitForDispose = false) { }

        public int getButtonCount()
        {
            return 0;
        }

        public ButtonInfo[] buttonList()
        {
            // Returns a new zero-length array on each call, so callers can iterate it without a
            // null check.
            return new ButtonInfo[0];
        }

        public void buttonLamp(ButtonAction action, bool value, LampMode mode) { }

        public bool isAttached => true;

        public void attach() { }
    }
}
