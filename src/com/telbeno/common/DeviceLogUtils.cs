/*
 * Writes debug text from serial devices into per-device log files, with one background consumer
 * thread for each device type. configureDeviceLog opens a timestamped file and starts the
 * consumer. It also registers a callback on the device that queues each text and signals the
 * consumer. The consumer drains the queue, stamps each line with system and clock time, and starts
 * a new file when the clock's day changes. dispose stops the loops and closes the streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.telbeno.common.clock;
using com.telbeno.common.hal;
using com.telbeno.common.log;
using UnityEngine.Profiling;

public class EventStructure
{
    int code;
    DateTime time;
}


public class PortInfo
{
    public int portNumber;
    public byte currentState;
    public byte previousState;
    /// <summary>
    /// Only the port number is set; both state bytes start at zero.
    /// </summary>
    public PortInfo(int portNumber)
    {
        this.portNumber = portNumber;
    }

}

public class DeviceLogUtils
{
    /// <summary>
    /// Per-device state shared between two sides. The device callback enqueues and signals, the
    /// consumer thread dequeues and writes, and dispose clears running to end the consumer loop.
    /// </summary>
    private class DeviceLog
    {
        public DateTime time; //start time of DeviceLog
        public StreamWriter stream;
        public Thread consumer;
        public ConcurrentQueue<string> data = new ConcurrentQueue<string>();
        public AutoResetEvent waitLock = new AutoResetEvent(false);
        public bool running = true;
    }
    

    /// <summary>
    /// Keyed by device type. Configuring a type again replaces its entry, and the callback reads
    /// this map on every call, so it feeds whichever entry is current.
    /// </summary>
    private static Dictionary<string, DeviceLog> deviceLogs = new Dictionary<string, DeviceLog>();

    /// <summary>
    /// The name joins the device type and the formatted time, giving a pattern like
    /// printer-[yyyy-MM-dd]-[HH.mm.ss].log in LoggerFactory.logDirectory. FileMode.Create
    /// overwrites a file of the same name, and FileShare.Read lets others read it while it is
    /// written.
    /// </summary>
    public static StreamWriter createDeviceLogStream(string deviceType, DateTime time)
    {
        string dateTimeFormatted = time.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
        string filename = deviceType + "-" + dateTimeFormatted + ".log";
        return new StreamWriter(new FileStream(Path.Combine(LoggerFactory.logDirectory, filename),
            FileMode.Create,
            FileAccess.Write,
            FileShare.Read));
    }

    public static void configureDeviceLog(string deviceType, HALSerialInterface debugDevice,
        IClock clock)
    {
        DateTime time = clock.getCurrentDatetime();
        StreamWriter sw = createDeviceLogStream(deviceType, time);

        DeviceLog deviceLog = new DeviceLog
        {
            time = time,
            stream = sw
        };

        deviceLogs[deviceType] = deviceLog;

        deviceLog.consumer = new Thread(() =>
        {
            //this is to removed unwanted thread in profiler
            CustomSampler.Create(deviceType + "Device Log");
            while (deviceLog.running)
            {
                // Wakes on the callback's signal or after 500 ms, so running is rechecked after
                // dispose even when no text arrives.
                deviceLog.waitLock.WaitOne(500);
                while (deviceLog.data.TryDequeue(out string data))
                {
                    try
                    {
                        time = clock.getCurrentDatetime(); // now is when we consume the data from cabinet clock
                        // Rotates to a new file when the clock's day of year differs from the day
                        // the current file was opened.
                        if (deviceLog.time.DayOfYear != time.DayOfYear)
                        {
                            deviceLog.stream.Close();
                            deviceLog.stream = createDeviceLogStream(deviceType, time);
                            deviceLog.time = time;
                        }

                        // S is the system time and H is the time from the clock passed to
                        // configureDeviceLog.
                        string logLine = $"S {DateTime.Now:HH:mm:ss.fff}| H {time:HH:mm:ss.fff} | " + data;
                        deviceLog.stream.WriteLine(logLine);
                        deviceLog.stream.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            Profiler.EndThreadProfiling();
        });

        // As a background thread it does not keep the process alive at exit.
        deviceLog.consumer.IsBackground = true;
        deviceLog.consumer.Start();

        debugDevice.setDebugStatusCallback(text =>
        {
            var log = deviceLogs[deviceType];
            log.data.Enqueue(text);
            log.waitLock.Set();
        });
    }

    /// <summary>
    /// Called by logger at the end, making sure all device streams are closed.
    /// </summary>
    public static void dispose()
    {
        foreach (DeviceLog deviceLog in deviceLogs.Values)
        {
            try
            {
                deviceLog.running = false;
                if (deviceLog.stream != null)
                {
                    deviceLog.stream.Close();
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
