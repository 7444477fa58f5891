/*
 * Writes memory statistics from a background thread to a timestamped stats file in the logger's
 * directory. initialize creates at most one instance. Its constructor opens the file, starts the
 * collection thread and picks a GPU reader by vendor. Each loop pass sleeps intervalInMs, stamps
 * the current time, and appends a RAM line. When a GPU reader exists, it also appends a dedicated
 * GPU memory line.
 */
using System;
using System.IO;
using System.Threading;
using com.telbeno.common.clock;
using com.telbeno.common.log;
using com.telbeno.utils;
using ByteSizeLib;
using GPUInfoLibrary;
using UnityEngine;
using UnityEngine.Profiling;

public class StatsLog {
	static StatsLog instance;

	StreamWriter stream;

	private bool running;
    private Thread collectThread;
    private IClock _clock;
	private IGPUInfo gpuInfo;
	private int intervalInMs;

    public StatsLog(IClock clock, int intervalInMs = 0) {
		_clock = clock;

        initStream();
		initStatsCollection();
        initGPUInfo();
		this.intervalInMs = intervalInMs;
	}
	
	void initGPUInfo() {
		try {
			// Only the ATI and NVIDIA vendor strings get a GPU reader. Any other vendor leaves
			// gpuInfo null, so no GPU lines are written.
			if(SystemInfo.graphicsDeviceVendor == "ATI") {
				this.gpuInfo = GPUInfoFactory.createGPUInfo(GPUInfoLibrary.GRAPHICS_VENDOR.AMD);
			} else if(SystemInfo.graphicsDeviceVendor == "NVIDIA") {
				this.gpuInfo = GPUInfoFactory.createGPUInfo(GPUInfoLibrary.GRAPHICS_VENDOR.NVIDIA);
			}
		} catch(GPUException e) {
			// A failed native library load is recorded in the stats file itself, which initStream
			// has already opened.
			DateTime now = this._clock.getCurrentDatetime();
			string nowStr = now.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
			stream.WriteLine(nowStr + "\t" + "FAILED TO INITIALIZE GPU NATIVE LIBRARY: " + e.Message);
		}
	}


	private void initStream() {
		DateTime now = this._clock.getCurrentDatetime();
		string nowStr = now.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
		
		string fileName = "stats-" + nowStr + ".log";
		string path = Path.Combine(LoggerFactory.logDirectory, fileName);
		// FileShare.Read lets other processes read the file while it is being written.
		stream = new StreamWriter(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read));
	}

	void OnApplicationQuit() {
		running = false;
	}

	public static void initialize(IClock clock, int milisseconds) {
        if (instance == null) {
			instance = new StatsLog(clock, milisseconds);
		}
	}

	void initStatsCollection() {
		running = true;

		CustomSampler statsSampler = CustomSampler.Create("Stats", false);
		collectThread = new Thread(() => {
			while (running) {
				System.Threading.Thread.Sleep(this.intervalInMs);
				DateTime now = this._clock.getCurrentDatetime();
				string nowStr = now.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
				
				appendSOMemoryLogs(nowStr);
			}
			Profiler.EndThreadProfiling();
		});

		// As a background thread, it does not keep the process alive when the application exits.
		collectThread.IsBackground = true;
		collectThread.Start();
	}

	void appendSOMemoryLogs(string now) {
		// The SOUtils figures are treated as kibibytes. The free-memory value arrives as a string
		// and is parsed to a double first.
		ByteSize totalMemory = ByteSize.FromKibiBytes(SOUtils.GetProgramMemoryUsage());
		ByteSize soOverallMemoryUsage = ByteSize.FromKibiBytes(SOUtils.GetSystemMemoryUsage());
		ByteSize soAvailableMemory = ByteSize.FromKibiBytes(Double.Parse(SOUtils.getFreePhysicalMemory()));

		stream.WriteLine(now + "\t" + "MAIN RAM: " + totalMemory.ToString("GiB") + "/" + soOverallMemoryUsage.ToString("GiB") + " - available: "  + soAvailableMemory.ToString("MiB"));

		if(this.gpuInfo != null) {
			stream.WriteLine(now + "\t" + "GPU MEMORY: " + this.gpuInfo.getMemoryDedicated());
		}
		// Flushing after each sample writes the buffered text to the file, so readers see every
		// sample as it is taken.
		stream.Flush();
	}

}
