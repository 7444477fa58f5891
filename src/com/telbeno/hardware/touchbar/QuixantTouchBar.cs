/*
 * Touch-bar adapter with no hardware link of its own. initialize stores the config and event
 * manager, then announces the enabled state and selected display through the event manager.
 * attach, detach and reset do nothing, and isAttached always reports true.
 */
using System;
using com.telbeno.common.log;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.hardware.touchbar {
    public class QuixantTouchBar : com.telbeno.common.touchbar.ITouchBar, HALInterface {
        
        /// <summary>
        /// Defaults to enabled on display 1; display becomes the payload of
        /// DISPLAY_SELECTED_DISPLAY.
        /// </summary>
        public class TouchBarConfig {
			public bool enabled		= true;
			public int display		= 1;
        }

        private TouchBarConfig _config;
        private bool enabled;
        private IOEventManager eventManager;

        // HALInterface
		public System.Type configClass { get { return typeof(TouchBarConfig); } }
		public object selectedConfigItem { get { return _config; } }

		public void initialize(IOEventManager eventManager, object config) {
            _config = (TouchBarConfig) config;
            this.eventManager = eventManager;
            // eventManager is assigned on the line above because enable dispatches through it.
            enable(_config.enabled);
            eventManager.dispatch(IOEventType.DISPLAY_SELECTED_DISPLAY, _config.display);
        }

		public void reset()
		{
			// no implementation
		}

		public void attach() {
            // nothing to do here
		}

        /// <summary>
        /// Stores the flag and dispatches TOUCHBAR_ENABLED or TOUCHBAR_DISABLED with a null
        /// payload; eventManager must already be set by initialize.
        /// </summary>
        public void enable(bool value) {
            enabled = value;
            if (enabled)
                eventManager.dispatch(IOEventType.TOUCHBAR_ENABLED, null);
            else
                eventManager.dispatch(IOEventType.TOUCHBAR_DISABLED, null);
        }

        public bool isEnabled() { return enabled; }

        public void detach(bool waitForDispose = false) {
            // nothing to do here
        }
        
        public bool isAttached { get{ return true; } }

    }

}
