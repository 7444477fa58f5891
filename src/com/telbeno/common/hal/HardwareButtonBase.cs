/*
 * Base for button devices configured by a ButtonConfig: initialize stores the config and event
 * manager, and attach starts a background loop that flips a shared flash phase and pushes it to
 * every FLASH button through updateLamp, which subclasses override to drive real lamps. buttonLamp
 * sets the lamp fields of every button bound to an action, and isPressed reads the pressed flag of
 * the first one. detach clears running and interrupts the loop's sleep so it ends. initialize must
 * run before attach, because both the loop and the queries read config.buttons.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.telbeno.common.button;
using com.telbeno.common.io;
using UnityEngine.Profiling;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.common.hal
{
    public abstract class HardwareButtonBase<T>: IButtonInput
    {
        protected Dictionary<string, LampInfo> lamps = new Dictionary<string, LampInfo>();
        
        /// <summary>
        /// Static in a generic class, so there is one logger per closed type, named after T rather
        /// than after the subclass.
        /// </summary>
        protected static ILog logger = LoggerFactory.getLogger(typeof(T));
        protected IOEventManager eventManager;

        protected Thread thread;
        
        protected ButtonConfig config;
        
        protected bool running;
        protected bool flashOn;
        
        public Type configClass => typeof(T);
        
        public object selectedConfigItem { get; private set; }
        
        public virtual void initialize(IOEventManager eventManager, object config)
        {
            selectedConfigItem = config;
            this.eventManager = eventManager;
            this.config = (ButtonConfig)config;
        }

        public void attach()
        {
            running = true;
            thread = new Thread(LampsTread);
            // A background thread does not keep the process alive if detach is never called.
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void detach(bool waitForDispose = false)
        {
            running = false;

            // Interrupt wakes Thread.Sleep with a ThreadInterruptedException, which LampsTread
            // catches to end the loop; the thread is not joined.
            if (thread != null)
                thread.Interrupt();
            thread = null;
        }

        protected virtual void LampsTread()
        {
            CustomSampler.Create("Maps Thread", false);
            
            try
            {
                running = true;
                int iterations = 0;

                while (running)
                {
                    // 10 iterations of 50 ms is 500 ms between flips, so a flashing lamp is on for
                    // half a second and then off for half a second.
                    if (iterations % 10 == 0) // twice per second
                    {
                        flashOn = !flashOn;
                        // Only FLASH buttons are touched here; lamps in other modes change only
                        // through buttonLamp.
                        foreach (var button in config.buttons)
                        {
                            if (button.lampMode == LampMode.FLASH)
                            {
                                button.lampOn = flashOn;
                                updateLamp(button);
                            }
                        }
                    }

                    Thread.Sleep(50);
                    iterations++;
                }
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// The default does nothing, so lamp state only reaches a device in subclasses.
        /// </summary>
        protected virtual void updateLamp(ButtonInfo buttonInfo)
        {
        }
        
        public virtual void buttonLamp(ButtonAction action, bool enabled, LampMode mode)
        {
            foreach (var button in config.buttons)
            {
                if (button.buttonAction == action)
                {
                    button.lampEnabled = enabled;
                    button.lampMode = mode;
                    // A flashing lamp shows the enabled state until the next flip overwrites
                    // lampOn.
                    button.lampOn = enabled; // Reset flash
                    updateLamp(button);
                }
            }
            
        }

        /// <summary>
        /// Returns the config's own array, not a copy.
        /// </summary>
        public virtual ButtonInfo[] buttonList()
        {
            return config.buttons;
        }

        /// <summary>
        /// The first button with the action decides; with no match the result is false.
        /// </summary>
        public virtual bool isPressed(ButtonAction action)
        {
            for(var i = 0; i < config.buttons.Length; i++)
            {
                var button = config.buttons[i];
                if (button.buttonAction == action)
                {
                    return button.isPressed;
                }
            }
            return false;
        }

        public virtual void reset()
        {
        }

        public bool isAttached => true;
    }
}
