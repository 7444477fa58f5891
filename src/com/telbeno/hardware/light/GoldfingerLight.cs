/*
 * Drives a serial-attached pattern light by turning each pattern request into one ASCII frame.
 * pattern stores the latest request and raises shouldUpdate. A background thread started by attach
 * polls that flag and, under the object lock, writes the frame once the port is open. The port is
 * opened by reset, which closes any old port, waits a second and reconnects; detach stops the
 * thread and closes the port.
 */
using System.IO.Ports;
using System.Text;
using System.Threading;
using UnityEngine.Profiling;
using com.telbeno.common.log;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.hardware.light {
	public class GoldfingerLight : IPatternLight, HALInterface {

		protected static ILog logger = LoggerFactory.getLogger(typeof(GoldfingerLight));

		private CurrentData currentData;
		private bool running;
		private SerialPort serial;

		private GoldfingerConfig config;
		private Thread stateUpdater;
		/// <summary>
		/// Set by pattern and cleared by the sender thread just before a write; while the port is
		/// closed it stays set, so the request goes out once reset opens the port.
		/// </summary>
		private bool shouldUpdate;

		// HALInterface

		public System.Type configClass { get { return typeof(GoldfingerConfig); } }
		public object selectedConfigItem { get { return config; } }

		public void initialize(IOEventManager eventManager, object config) {
			this.config	 = (GoldfingerConfig) config;
		}

		/// <summary>
		/// Starts the background sender only; nothing is written until reset has opened the port.
		/// </summary>
		public void attach() {
			running = true;
			stateUpdater = new Thread(StateUpdaterLoop);
			stateUpdater.IsBackground = true;
			stateUpdater.Start();
		}

		/// <summary>
		/// Clearing running ends the loop at its next check, and Interrupt wakes a thread parked in
		/// Thread.Sleep so it doesn't sit out the pause.
		/// </summary>
		public void detach(bool waitForDispose = false) {
			running = false;
			if (stateUpdater != null)
				stateUpdater.Interrupt();
			stateUpdater = null;
			HardwareDisconnect();
		}

		/// <summary>
		/// True whenever a SerialPort object exists, even one whose Open failed, because
		/// HardwareConnect assigns serial before opening it.
		/// </summary>
		public bool isAttached {
			get {
				return serial != null;
			}
		}

		/// <summary>
		/// Open failures are logged and swallowed, leaving an unopened port in serial; the lock
		/// keeps a connect from interleaving with a send or a disconnect.
		/// </summary>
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
					logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Connected");
				} catch (System.Exception e) {
					logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Connect failed: " + e.Message);
				}
			}
		}

		private void HardwareDisconnect() {
			lock(this) {
				if (serial != null && serial.IsOpen) {
					try {
						serial.Close();
					} catch (System.Exception e) {
						logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Disconnect failed: " + e.Message);
					}
					logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Disconnected");
				}
				// Cleared even when the port was already closed, so isAttached reads false after
				// any disconnect.
				serial = null;
			}
		}

		public void reset() {
			try {
				HardwareDisconnect();
				Thread.Sleep(1000);
				HardwareConnect();
			} catch (System.Exception e) {
				logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Reset failed: " + e.Message);
			}
		}

		private void StateUpdaterLoop() {
			CustomSampler sampler = CustomSampler.Create("Goldfinger Light", false);

			while (running) {
				try {
					if (shouldUpdate) {
						lock(this) {
							if (serial != null && serial.IsOpen) {
								// Cleared before the write, so a send that throws is dropped, not
								// retried; only a later pattern call raises the flag again.
								shouldUpdate = false;
								CurrentData data = currentData;
								SendCommand(data);
							}
						}
					}
					else
						Thread.Sleep(50);
				}
				catch (System.Exception e) { Thread.Sleep(50); }
			}

			Profiler.EndThreadProfiling();
		}

		public class GoldfingerConfig {
			public string port;
			/// <summary>
			/// Defaults are 1200 baud, 8 data bits and one stop bit; parity stays at the enum
			/// default, Parity.None.
			/// </summary>
			public int baudRate = 1200;
			public int dataBits = 8;
			public StopBits stopBits = StopBits.One;
			public Parity parity;
		}

		private void SendCommand(CurrentData data) {
			string pattern			= data.pattern;
			string brightness   = data.brightness.ToString();
			string speed        = data.speed.ToString();
			string color        = "XXXXXXXXX" + data.color.ToString();
			// For SPINNING with brightness 2, speed 1 and color 3 the frame is "#AS21XXXXXXXXX3X!"
			// plus a newline. Fields aren't padded, so a two-digit value makes the frame longer.
			string dataCommand	= "#A" + pattern + brightness + speed + color + "X!";
			
 			logger.DEBUG(LogCategory.LIGHTING, "Goldfinger Command: " + dataCommand);

			byte [] cmdData = Encoding.ASCII.GetBytes (dataCommand + '\n');
			serial.Write (cmdData, 0, cmdData.Length);
		}

		private struct CurrentData {
			public string pattern;
			public int brightness;
			public int speed;
			public int color;
		}

		public void pattern(IPatternLight.LightPattern pattern, IPatternLight.LightColor color, IPatternLight.LightSpeed speed, IPatternLight.LightBrightness brightness) {
			// Calls that arrive before the sender polls overwrite each other, so only the last one
			// is sent.
			currentData = new CurrentData {pattern = GetParsedPattern(pattern), brightness = (int) brightness, speed = (int) speed, color = (int) color};
			shouldUpdate = true;
		}

        /// <summary>
        /// Takes the first letter of the enum name, so GAMBLE_SPINNING gives G, while FLASHING and
        /// FAST_STROBING both give F.
        /// </summary>
        private string GetParsedPattern(IPatternLight.LightPattern pattern) {
            return pattern.ToString().Substring(0, 1);
        }

		public IPatternLight.LightControllerType getLightController() {
			return IPatternLight.LightControllerType.Goldfinger;
		}
	}
}
