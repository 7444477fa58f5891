/*
 * Logs program and system memory use and uptime as JSON from its own background thread. start
 * launches InnerLoop, which waits up to five minutes or until updateInfo signals timelock. It then
 * builds a SystemStatus and writes it to the STATUS log, but only once the hardware is
 * initialized.
 */
using System;
using System.Diagnostics;
using System.Threading;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.utils;
using com.telbeno.utils;
using UnityEngine;
using System.Text.Json.Serialization;
using UnityEngine.Profiling;
using com.telbeno.common.network;

namespace com.telbeno.cabinet
{
    public class SystemInfoLogger
    {
        public static SystemInfoLogger instance = new SystemInfoLogger();
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(SystemInfoLogger));

        Thread thread;
        bool running;

        /// <summary>
        /// Signalled by updateInfo to force an early log entry; being auto-reset, several signals
        /// before the loop waits count as one.
        /// </summary>
        private AutoResetEvent timelock = new AutoResetEvent(false);

        public void start()
        {
            this.running = true;
            this.thread = new Thread(InnerLoop);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public void stop()
        {
            // The loop checks running only after its wait ends, so without an updateInfo call the
            // thread can take up to five minutes to exit.
            this.running = false;
        }

        public void updateInfo()
        {
            timelock.Set();
        }

        void InnerLoop()
        {
            while (this.running)
            {
                // 300000 ms is five minutes; the wait comes first, so nothing is logged right
                // after start.
                timelock.WaitOne(300000);

                try
                {
                    if (Cabinet.HAL.isHardwareInitialized)
                    {
                        SystemStatus systemStatus = new SystemStatus();
                        // The memory figure is read as kibibytes and rendered as a GiB string.
                        systemStatus.program.usedMemory = ByteSizeLib.ByteSize.FromKibiBytes(SOUtils.GetProgramMemoryUsage()).ToString("GiB");
                        systemStatus.program.uptime = (int)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;

                        systemStatus.system.totalMemory = ByteSizeLib.ByteSize.FromKibiBytes(SOUtils.GetSystemMemoryUsage()).ToString("GiB");
                        // The cast to int happens before the division by 1000.
                        systemStatus.system.uptime = (int)SOUtils.GetUpTime() / 1000;

                        logger.DEBUG(LogCategory.STATUS, JsonUtils.toJson<SystemStatus>(systemStatus));
                    }

                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }

            }
        }

        public class SystemStatus
        {
            public ProgramInfo program = new ProgramInfo();
            public SystemInfo system = new SystemInfo();
        }

        public class ProgramInfo
        {
            public long uptime;

            public string usedMemory;
        }
        public class SystemInfo
        {
            public long uptime;

            public string totalMemory;
        }
    }

}
