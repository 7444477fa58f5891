/*
 * Declares a graphics vendor enumeration and a disposable interface that reports device count,
 * driver, memory, temperature and device name, mostly as strings, plus an update method.
 */
using System;

namespace GPUInfoLibrary
{
    public enum GRAPHICS_VENDOR
    {
        NVIDIA,
        AMD,
        OTHERS
    }

    public interface IGPUInfo : IDisposable
    {
        void     update();
        string   getErrorMessage(int code);
        string   getDriverVersion();
        string   getMemoryDedicated();
        string   getMemoryAvailable();
        string   getCurrentGPUTemperature();
        string   getCurrentDeviceName();
        int      deviceCount();
    }
}
