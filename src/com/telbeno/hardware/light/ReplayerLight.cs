/*
 * Drives a serial-attached light that takes a two-character command: one letter for the effect and
 * one digit for brightness. pattern maps the request to those characters, stores them and raises
 * shouldUpdate. A background thread started by attach polls the flag and, under the object lock,
 * writes the command once the port is open. reset closes any old port, waits a second and opens it
 * again; detach stops the thread and closes the port.
 */
using System.IO.Ports;
using System.Text;
using System.Threading;
using UnityEngine.Profiling;
using com.telbeno.common.log;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.hardware.light {
	public class ReplayerLight : IPatternLight, HALInterface {

		protected static ILog logger = LoggerFactory.getLogger(typeof(ReplayerLight));

		private CurrentData currentData;
		private bool running;
		private SerialPort serial;

		private ReplayerConfig config;
		private Thread stateUpdater;
		/// <summary>
		/// Raised by pattern and cleared by the sender just before writing; it stays raised while
		/// the port is closed, so a pending request is sent after reset opens the port.
		/// </summary>
		private bool shouldUpdate;

		// HALInterface

		public System.Type configClass { get { return typeof(ReplayerConfig); } }
		public object selectedConfigItem { get { return config; } }

		public void initialize(IOEventManager eventManager, object config) {
			this.config = (ReplayerConfig) config;
		}

		/// <summary>
		/// Starts the sender thread without opening the port; reset does the connecting.
		/// </summary>
		public void attach() {
			running = true;
			stateUpdater = new Thread(StateUpdaterLoop);
			stateUpdater.IsBackground = true;
			stateUpdater.Start();
		}

		/// <summary>
		/// running ends the loop at its next check, and Interrupt cuts short a Thread.Sleep in
		/// progress.
		/// </summary>
		public void detach(bool waitForDispose = false) {
			running = false;
			if (stateUpdater != null)
				stateUpdater.Interrupt();
			stateUpdater = null;
			HardwareDisconnect();
		}

		/// <summary>
		/// Reports whether a SerialPort object exists, not whether it opened, since HardwareConnect
		/// assigns serial before calling Open.
		/// </summary>
		public bool isAttached {
			get {
				return serial != null;
			}
		}

		private void HardwareConnect() {
			lock(this) {
				try {
					serial = new SerialPort();
					serial.PortName = config.port;
					serial.BaudRate = config.baudRate;
					serial.DataBits = config.dataBits;
					serial.StopBits = config.stopBits;
					serial.Parity = config.parity;
					serial.Open();
					logger.DEBUG(LogCategory.LIGHTING, "Replayer Connected");
				} catch (System.Exception e) {
					logger.DEBUG(LogCategory.LIGHTING, "Replayer Connect failed: " + e.Message);
				}
			}
		}

		private void HardwareDisconnect() {
			lock(this) {
				if (serial != null && serial.IsOpen) {
					try {
						serial.Close();
					} catch (System.Exception e) {
						logger.DEBUG(LogCategory.LIGHTING, "Replayer Disconnect failed: " + e.Message);
					}
					logger.DEBUG(LogCategory.LIGHTING, "Replayer Disconnected");
				}
				// Set to null on every call, so isAttached is false afterwards even if the port
				// was never open.
				serial = null;
			}
		}

		public void reset() {
			try {
				HardwareDisconnect();
				// One-second gap between closing the port and reopening it.
				Thread.Sleep(1000);
				HardwareConnect();
			} catch (System.Exception e) {
				logger.DEBUG(LogCategory.LIGHTING, "Replayer Reset failed: " + e.Message);
			}
		}

		private void StateUpdaterLoop() {
			CustomSampler sampler = CustomSampler.Create("Replayer Light", false);

			while (running) {
				try {
					if (shouldUpdate)
					{
						lock (this) {
							if (serial != null && serial.IsOpen)
							{
								// Cleared before the write, so a failed send is not retried until
								// pattern is called again.
								shouldUpdate = false;
								CurrentData data = currentData;
								SendCommand(data);
							}
						}
					}
					else
						Thread.Sleep(50);
					
				}
				catch (System.Exception e) { 
					Thread.Sleep(50);
				}
			}

			Profiler.EndThreadProfiling();
		}

		public class ReplayerConfig {
			public string port;
			/// <summary>
			/// Defaults are 9600 baud, 8 data bits and one stop bit; parity is left at Parity.None.
			/// </summary>
			public int baudRate = 9600;
			public int dataBits = 8;
			public StopBits stopBits = StopBits.One;
			public Parity parity;
		}

		private void SendCommand(CurrentData data) {
			// SPINNING at HIGH brightness produces "J1", sent as "J1\n".
			string dataCommand = data.command.ToString() + data.brightness.ToString();
			
 			logger.DEBUG(LogCategory.LIGHTING, "Replayer Command: " + dataCommand);

			byte [] cmdData = Encoding.ASCII.GetBytes (dataCommand + '\n');
			serial.Write (cmdData, 0, cmdData.Length);
		}

		private struct CurrentData {
			public char command;
			public char brightness;
		}

		public void pattern(IPatternLight.LightPattern pattern, IPatternLight.LightColor color, IPatternLight.LightSpeed speed, IPatternLight.LightBrightness brightness) {
			// Each call replaces the stored command, so only the latest request before the next
			// poll reaches the device.
			currentData = new CurrentData {command = GetCurrentCommand(pattern, color), brightness = GetCurrentBrightness(brightness)};
			shouldUpdate = true;
		}

		/// <summary>
		/// Brightness runs opposite to the digit: HIGH is '1', MEDIUM '5' and LOW '9'; any other
		/// value falls back to '5'.
		/// </summary>
		private char GetCurrentBrightness(IPatternLight.LightBrightness brightness) {
			if (brightness == IPatternLight.LightBrightness.HIGH)
					return '1';
			if (brightness == IPatternLight.LightBrightness.MEDIUM)
					return '5';
			if (brightness == IPatternLight.LightBrightness.LOW)
					return '9';
			return '5';
		}

		/// <summary>
		/// Pattern checks come first, so color only matters when the pattern isn't one of those
		/// listed. SPINNING with RED gives 'J', while an unlisted pattern with RED gives 'D'. An
		/// unmatched pattern and color give 'A'.
		/// </summary>
		private char GetCurrentCommand(IPatternLight.LightPattern pattern, IPatternLight.LightColor color) {
				if ((pattern == IPatternLight.LightPattern.SPINNING) || (pattern == IPatternLight.LightPattern.REVERSE_SPINNING))
					return 'J';

				if (pattern == IPatternLight.LightPattern.GIG_SPINNING)
					return 'I';

				if (pattern == IPatternLight.LightPattern.GAMBLE_SPINNING)
					return 'H';

				if ((pattern == IPatternLight.LightPattern.FLASHING) || (pattern == IPatternLight.LightPattern.FAST_STROBING) || (pattern == IPatternLight.LightPattern.CONSTANT))
					return 'G';

				if ((color == IPatternLight.LightColor.YELLOW) || (color == IPatternLight.LightColor.ORANGE))
					return 'F';

				if (color == IPatternLight.LightColor.BLUE)
					return 'B';
				
				if (color == IPatternLight.LightColor.WHITE)
					return 'E';

				if (color == IPatternLight.LightColor.RED)
					return 'D';
				
				if (color == IPatternLight.LightColor.GREEN)
					return 'C';
			
				return 'A';
		}

		public IPatternLight.LightControllerType getLightController() {
			return IPatternLight.LightControllerType.Replayer;
		}
	}
}
