/*
 * Drives four LED channels of a local light controller without making the caller wait on hardware
 * I/O. connect allocates four RGB buffers of three bytes per light, opens one native channel per
 * device index 0 to 3 and starts a background thread. writeFrame copies the caller's data into
 * those buffers and signals an event, and the thread writes all four buffers to the hardware. The
 * writeEnabled flag passes ownership of the buffers between the caller and the thread. disconnect
 * stops the loop, wakes the thread and joins it, then closes every channel.
 */
using System;
using System.Threading;
using com.telbeno.common.log;
using UnityEngine.Profiling;

namespace com.telbeno.hardware.light
{
    public class EliteLightDirectAccess
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(EliteLightDirectAccess));

        /// <summary>
        /// Set to true only after all four channels have opened and the thread has started, so
        /// writeFrame does nothing until connect has fully succeeded.
        /// </summary>
        private bool initialized = false;
        public bool Initialized { get { return initialized; } }
        private Thread thread;
        private int maxLightsRgbSize;

        /// <summary>
        /// Slot i is opened on device name suffix i, and writeFrame's rgbValues[i] goes to channel
        /// i.
        /// </summary>
        EliteNativeChannel[] controllers = new EliteNativeChannel[4];
        /// <summary>
        /// The four channel buffers are written by writeFrame and read by the background thread,
        /// each only while writeEnabled is 0.
        /// </summary>
        byte[] channel0;
        byte[] channel1;
        byte[] channel2;
        byte[] channel3;

        /// <summary>
        /// 1 means the buffers are free to fill. writeFrame takes it to 0 and the background thread
        /// returns it to 1 after writing, so frames arriving during a write are dropped rather than
        /// queued or mixed into the buffers being sent, unless the caller asks to wait.
        /// </summary>
        private int writeEnabled = 1;
        /// <summary>
        /// Auto-reset, so each Set wakes the thread for exactly one write pass.
        /// </summary>
        private AutoResetEvent writeLightEvent = new AutoResetEvent(false);

        public void connect(int maxlights)
        {
            // Three bytes per light, e.g. maxlights 16 gives 48-byte buffers.
            maxLightsRgbSize = maxlights * 3;
            channel0 = new byte[maxLightsRgbSize];
            channel1 = new byte[maxLightsRgbSize];
            channel2 = new byte[maxLightsRgbSize];
            channel3 = new byte[maxLightsRgbSize];
            try
            {
                for (var i = 0; i < 4; i++)
                {
                    // If any open throws, the catch below logs it, leaves initialized false and
                    // returns before the thread is created; channels opened earlier stay in their
                    // slots.
                    controllers[i] = new EliteNativeChannel("qb029," + Convert.ToString(i));
                }

                thread = new Thread(OnBackgroundWrite);
                thread.IsBackground = true;
                thread.Start();

                initialized = true;
            }
            catch (Exception e)
            {
                logger.ERROR(LogCategory.LIGHT, "Could not initialize lights. will continue: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// A shorter source array copies only a prefix and a longer one is cut to buffer size. A
        /// missing, null or empty entry leaves that buffer unchanged, so the channel repeats its
        /// previous colors.
        /// </summary>
        public void writeFrame(ref byte[][] rgbValues, bool waitForWrite = false)
        {
            if (!initialized) return;

            // Waits up to about 100 ms for a write in progress to finish.
            for (int i = 0; waitForWrite && i < 100 && Volatile.Read(ref writeEnabled) == 0; i++) Thread.Sleep(1);

            // Atomically claims the buffers; if the thread is still writing, this frame is
            // dropped.
            if (Interlocked.CompareExchange(ref writeEnabled, 0, 1) == 1)
            {
                try
                {
                    if (rgbValues.Length > 0 && rgbValues[0] != null && rgbValues[0].Length > 0)
                        Array.Copy(rgbValues[0], 0, channel0, 0, Math.Min(rgbValues[0].Length, channel0.Length));
                    if (rgbValues.Length > 1 && rgbValues[1] != null && rgbValues[1].Length > 0)
                        Array.Copy(rgbValues[1], 0, channel1, 0, Math.Min(rgbValues[1].Length, channel1.Length));
                    if (rgbValues.Length > 2 && rgbValues[2] != null && rgbValues[2].Length > 0)
                        Array.Copy(rgbValues[2], 0, channel2, 0, Math.Min(rgbValues[2].Length, channel2.Length));
                    if (rgbValues.Length > 3 && rgbValues[3] != null && rgbValues[3].Length > 0)
                        Array.Copy(rgbValues[3], 0, channel3, 0, Math.Min(rgbValues[3].Length, channel3.Length));
                }
                catch (Exception err)
                {
                    logger.EXCEPTION(LogCategory.DISABLED, err);
                }
                // Signalled even when the copy threw, because only the thread sets writeEnabled
                // back to 1; without this, every later frame would be dropped.
                writeLightEvent.Set();
            }
        }

        volatile bool running;

        public void OnBackgroundWrite()
        {
            CustomSampler sampler = CustomSampler.Create("Elite Light");

            running = true;
            while (running)
            {
                // The one-second timeout lets the loop recheck running when no frames arrive.
                if (writeLightEvent.WaitOne(1000))
                {
                    try
                    {
                        controllers[0].Write(ref channel0);
                        controllers[1].Write(ref channel1);
                        controllers[2].Write(ref channel2);
                        controllers[3].Write(ref channel3);
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.DISABLED, e);
                    }
                    // Reopens the gate after each pass, including a failed write.
                    Interlocked.Exchange(ref writeEnabled, 1);
                }
            }
            Profiler.EndThreadProfiling();
        }

        public void disconnect()
        {
            running = false;
            // Wakes the thread at once instead of after the timeout; being a normal signal, it
            // also makes the thread send the current buffers once more before it exits.
            writeLightEvent.Set();
            if (thread != null)
            {
                thread.Join();
            }

            // After a failed connect, some slots may be null; the NullReferenceException from
            // Close is swallowed like any other error.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    controllers[i].Close();
                }
                catch (Exception) { }
            }
        }

    }
}
