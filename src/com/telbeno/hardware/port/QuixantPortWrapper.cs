/*
 * Static gateway to the Quixant GPIO and logging-processor drivers. Every driver call here runs
 * under quixantGlobalLock. The lock is public so that QuixantPort and the Quixant storage classes
 * can hold the same lock around their own driver calls. initialize can be called any number of
 * times, but device initialization runs at most once per process.
 */
using Quixant.LibQxt;
using Quixant.LibQxt.GPIOComponent;
using Quixant.LibQxt.LPComponent;
using uint32_t = System.UInt32;
using uint8_t = System.Byte;
using System;

namespace com.telbeno.hardware.port
{
/// <summary>
/// INTERACTING WITH QUIXANT DRIVERS
/// </summary>
public class QuixantPortWrapper
{
    /// <summary>
    /// This flag is read and set only inside quixantGlobalLock.
    /// </summary>
    private static bool isInitialized = false;
    public static object quixantGlobalLock = new object();

    
    public static void initialize()
    {
        lock (quixantGlobalLock)
        {
            if (!isInitialized)
            {
                // The flag is set before the device call, so if qxt_device_initEx throws, later
                // initialize calls do not retry it.
                isInitialized = true;
                GPIO.qxt_device_initEx();
            }
        }
    }

    public static void updateInputPortsState(PortInfo[] inputPorts)
    {
        uint8_t data = 0;
        for (int i = 0; i < inputPorts.Length; i++)
        {
            // readByte takes the lock once per port, so other driver calls can run between ports.
            // The refreshed array is therefore not one atomic snapshot.
            data = readByte(i);
            inputPorts[i].previousState = inputPorts[i].currentState;
            inputPorts[i].currentState = data;
        }
    }

    public static void writeByte(int port, byte b)
    {
        lock (quixantGlobalLock) {
            GPIO.qxt_dio_writebyte(((uint) (port)), b);
        }
    }

    public static byte readByte(int port)
    {
        lock (quixantGlobalLock)
        {
            return GPIO.qxt_dio_readbyte((uint) port);
        }
    }
    
    public static uint8_t readIntrusionPort()
    {
        lock (quixantGlobalLock)
        {
            uint32_t data = 0;
            LoggingProcessor.qxtLpReadIntrusionStatus(out data);
            // Keeps only the low 8 bits of the 32-bit intrusion status.
            return (uint8_t) data;
        }
    }
}
}
