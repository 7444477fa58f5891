/*
 * A pattern light that ignores every pattern request and lifecycle call. It keeps the config from
 * initialize for selectedConfigItem, always reports itself attached, and always returns the same
 * controller type from getLightController.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.light
{
    public class DummyPatternLight : IPatternLight
    {

        #region HALInterface
        public Type configClass => typeof(object);
        public void detach(bool waitForDispose = false) { }
        
        public object selectedConfigItem { get; private set; }
        
        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        /// <summary>
        /// Any pattern, color, speed and brightness is accepted and dropped.
        /// </summary>
        public void pattern(IPatternLight.LightPattern pattern, IPatternLight.LightColor color, IPatternLight.LightSpeed speed, IPatternLight.LightBrightness brightness)
        {
            
        }

        public void reset() { }
        public bool isAttached => true;
        #endregion

        public void attach()
        {
            
        }
        public IPatternLight.LightControllerType getLightController()
        {
            return IPatternLight.LightControllerType.Quixant;
        }
    }
}
