/*
 * Supports an IDLP event log and an Advantech board with an enum of event codes, conversions
 * between DateTime and the seven-byte IDLPEvent record, readable event names, a board-detection
 * probe and version strings read through P/Invoke. convertToIDLPEvent and convertToDateTime apply
 * the same year offset of 2000 in opposite directions, and IDLPEvent.ToString labels a record
 * through getIDLPEventName. Nothing here holds state, so calls can come in any order.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace com.telbeno.hardware 
{
	public static class HardwareUtils 
	{
		/// <summary>
		/// Members take implicit sequential values from 0, and codes travel as single bytes, so
		/// inserting or reordering a member shifts every later value; for example
		/// ID_EVENT_SYSRESET_10 is 5 and ID_EVENT_FIRMWARE_CHECKSUM_ERROR is 34.
		/// </summary>
		public enum IDLP_EVENT_CODE
		{
			ID_EVENT_NONE = 0,
			ID_EVENT_INTRUS0_CLOSED_CIRCUIT,
			ID_EVENT_INTRUS1_CLOSED_CIRCUIT,
			ID_EVENT_INTRUS2_CLOSED_CIRCUIT,
			ID_EVENT_INTRUS3_CLOSED_CIRCUIT,
			ID_EVENT_SYSRESET_10,            
			ID_EVENT_SYSRESET_01,            
			ID_EVENT_WDRESET,                
			ID_EVENT_INTERNAL_RESET_POWERUP, 
			ID_EVENT_INTRUS0_OPEN_CIRCUIT,
			ID_EVENT_INTRUS1_OPEN_CIRCUIT,
			ID_EVENT_INTRUS2_OPEN_CIRCUIT,
			ID_EVENT_INTRUS3_OPEN_CIRCUIT,
			ID_EVENT_INTRUS4_OPEN_CIRCUIT,
			ID_EVENT_INTRUS5_OPEN_CIRCUIT,
			ID_EVENT_INTRUS4_CLOSED_CIRCUIT,
			ID_EVENT_INTRUS5_CLOSED_CIRCUIT,
			ID_EVENT_OLDTIME,
			ID_EVENT_NEWTIME,
			ID_EVENT_INTERNALRESET_WDT,      
			ID_EVENT_INTERNALRESET_MCLR,     
			ID_EVENT_DIAGENABLED,
			ID_EVENT_BATT1TOOLOW,
			ID_EVENT_BATT1CORRECT,
			ID_EVENT_BATT2TOOLOW,
			ID_EVENT_BATT2CORRECT,
			ID_EVENT_BATT3TOOLOW,
			ID_EVENT_BATT3CORRECT,
			ID_EVENT_IDLPRESETNOEE,
			ID_EVENT_INTRUS6_OPEN_CIRCUIT,
			ID_EVENT_INTRUS7_OPEN_CIRCUIT,
			ID_EVENT_INTRUS6_CLOSED_CIRCUIT,
			ID_EVENT_INTRUS7_CLOSED_CIRCUIT,
			ID_EVENT_INTERNALRESET_BOR,      
			ID_EVENT_FIRMWARE_CHECKSUM_ERROR,
            
			/// <summary>
			/// This is an alias carrying the same value, 34, as ID_EVENT_FIRMWARE_CHECKSUM_ERROR
			/// rather than a new code, so a switch cannot list both.
			/// </summary>
			MAX_ID_EVENT = ID_EVENT_FIRMWARE_CHECKSUM_ERROR, // must be last
		}

		/// <summary>
		/// Each read calls dpci_core_open again; a nonnegative result counts as an Advantech board,
		/// while a negative result or any exception, such as the native library failing to load,
		/// yields false.
		/// </summary>
		public static bool isAdvantechBoard
		{
			get
			{
				try
				{
					return com.telbeno.hardware.port.AdvantechPortWrapper.dpci_core_open() >= 0;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Converts a DateTime to IDLPEvent.
		/// </summary>
		/// <returns>The to IDLP event.</returns>
		/// <param name="dt">Datetime object.</param>
		public static IDLPEvent convertToIDLPEvent(DateTime dt)
		{
			// Years 2000 through 2255 map to 0 through 255, and Convert.ToByte throws
			// OverflowException outside that range, whereas the other fields are already within
			// byte range. Milliseconds are dropped, and the event code is set to
			// ID_EVENT_INTRUS0_CLOSED_CIRCUIT (1) whatever the input.
			return new IDLPEvent
			{
				day = (byte) dt.Day,
				hour = (byte) dt.Hour,
				min = (byte) dt.Minute,
				month = (byte) dt.Month,
				sec = (byte) dt.Second,
				year = Convert.ToByte(dt.Year-2000),
				eventcode = (byte) HardwareUtils.IDLP_EVENT_CODE.ID_EVENT_INTRUS0_CLOSED_CIRCUIT
			};
		}

		/// <summary>
		/// Converts a IDLPEvent to DateTime.
		/// </summary>
		/// <returns>The to date time.</returns>
		/// <param name="idlpEvent">Idlp event.</param>
		public static DateTime convertToDateTime(IDLPEvent idlpEvent)
		{
			// Adds the 2000 offset back and returns a DateTime of unspecified kind; a record with
			// an impossible date, such as an all-zero struct with month 0 and day 0, makes the
			// constructor throw ArgumentOutOfRangeException.
			return new DateTime(idlpEvent.year+2000,idlpEvent.month,idlpEvent.day,idlpEvent.hour,idlpEvent.min,idlpEvent.sec);
		}

		/// <summary>
		/// Gets the name of the idlp event.
		/// </summary>
		/// <returns>The idlp event name.</returns>
		/// <param name="eventcode">Eventcode.</param>
		public static string getIDLPEventName(int eventcode)
		{
			// Casting an int to the enum does no range check, so values outside the enum reach the
			// default branch, as do defined codes that have no case here, such as 21 and 34.
			IDLP_EVENT_CODE code = (IDLP_EVENT_CODE) eventcode;
			switch (code) 
			{
				case IDLP_EVENT_CODE.ID_EVENT_NONE:
				{
                    return "no event";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS0_CLOSED_CIRCUIT:
				{
					return "intrusion line#0 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS1_CLOSED_CIRCUIT:
				{
                    return "intrusion line#1 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS2_CLOSED_CIRCUIT:
				{
                    return "intrusion line#2 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS3_CLOSED_CIRCUIT:
				{
                    return "intrusion line#3 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_SYSRESET_10:
				{
                    return "system-reset 1->0";
				}
				case IDLP_EVENT_CODE.ID_EVENT_SYSRESET_01:
				{
					return "system-reset 0->1";
				}
				case IDLP_EVENT_CODE.ID_EVENT_WDRESET:
				{
					return "watchdog reset host";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTERNAL_RESET_POWERUP:
				{
					return "IDLP internal reset: power up";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS0_OPEN_CIRCUIT:
				{
                    return "intrusion line#0 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS1_OPEN_CIRCUIT:
				{
                    return "intrusion line#1 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS2_OPEN_CIRCUIT:
				{
                    return "intrusion line#2 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS3_OPEN_CIRCUIT:
				{
                    return "intrusion line#3 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS4_OPEN_CIRCUIT:
				{
                    return "intrusion line#4 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS5_OPEN_CIRCUIT:
				{
                    return "intrusion line#5 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS6_OPEN_CIRCUIT:
				{
                    return "intrusion line#6 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS7_OPEN_CIRCUIT:
				{
                    return "intrusion line#7 o/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS4_CLOSED_CIRCUIT:
				{
                    return "intrusion line#4 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS5_CLOSED_CIRCUIT:
				{
                    return "intrusion line#5 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS6_CLOSED_CIRCUIT:
				{
                    return "intrusion line#6 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTRUS7_CLOSED_CIRCUIT:
				{
                    return "intrusion line#7 c/c";
				}
				case IDLP_EVENT_CODE.ID_EVENT_OLDTIME:
				{
                    return "current date & time";
				}
				case IDLP_EVENT_CODE.ID_EVENT_NEWTIME:
				{
                    return "new date & time";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTERNALRESET_WDT:
				{
					return "IDLP internal reset: WDT";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTERNALRESET_MCLR:
				{
					return "IDLP internal reset: MCLR";
				}
				case IDLP_EVENT_CODE.ID_EVENT_IDLPRESETNOEE:
				{
					return "IDLP internal reset: no log EEPROM";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT1TOOLOW:
				{
                    return "Battery 1 too low";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT2TOOLOW:
				{
                    return "Battery 2 too low";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT3TOOLOW:
				{
                    return "Battery 3 too low";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT1CORRECT:
				{
                    return "Battery 1 correct";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT2CORRECT:
				{
                    return "Battery 2 correct";
				}
				case IDLP_EVENT_CODE.ID_EVENT_BATT3CORRECT:
				{
                    return "Battery 3 correct";
				}
				case IDLP_EVENT_CODE.ID_EVENT_INTERNALRESET_BOR:
				{
				    return "IDLP internal reset: BOR";
				}
                default:
                {
                    // Formats the original integer rather than the enum, so 99 returns "unknown
                    // event code #99".
                    return "unknown event code #" + eventcode.ToString();
                }
            }
        }
	}

	/// <summary>
	/// Explicit layout pins each one-byte field to offsets 0 through 6 in the listed order, so the
	/// struct can be marshalled to or from a raw record with the event code first.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct IDLPEvent 
	{
		[FieldOffset(0)]
		public byte eventcode;				// event code
		[FieldOffset(1)]
		public byte year;					// event timestamp: year, offset from 2000
		[FieldOffset(2)]
		public byte month;					// event timestamp: month
		[FieldOffset(3)]
		public byte day;					// event timestamp: day
		[FieldOffset(4)]
		public byte hour;					// event timestamp: hour
		[FieldOffset(5)]
		public byte min;					// event timestamp: min
		[FieldOffset(6)]
		public byte sec;					// event timestamp: sec
		public override string ToString()
        {
            // Prints the date as year/month/day with no zero padding, so hour 9, minute 5 and
            // second 0 appear as "9:5:0", and the year is shown as the full value after adding
            // 2000.
            return string.Format("{0}: {1}/{2}/{3} - {4}:{5}:{6}",HardwareUtils.getIDLPEventName(eventcode),year+2000,month,day,hour,min,sec);
        }
	}

	/// <summary>
	/// Each public method crosses into libdpci on every call with no caching, so a missing library
	/// surfaces as an exception to the caller instead of being caught as in isAdvantechBoard.
	/// </summary>
	public static class AdvantechEnvironmentInfo
	{
		/// <summary>
		/// Both entry points return ANSI strings owned by the native library, which are copied into managed strings.
		/// </summary>
		[DllImport("libdpci.dll", EntryPoint = "dpci_api_version_string", CharSet = CharSet.Ansi)]
		private static extern IntPtr dpci_api_version_string_native();

		[DllImport("libdpci.dll", EntryPoint = "dpci_drv_version_string", CharSet = CharSet.Ansi)]
		private static extern IntPtr dpci_drv_version_string_native();

		/// <summary>
		/// PtrToStringAnsi reads up to the first null byte, and a null pointer from the native side
		/// gives a null string.
		/// </summary>
		public static string dpci_api_version_string()
		{
			return Marshal.PtrToStringAnsi(dpci_api_version_string_native());
		}

		public static string dpci_drv_version_string()
		{
			return Marshal.PtrToStringAnsi(dpci_drv_version_string_native());
		}

		/// <summary>
		/// Forwards to the wrapper above without further processing, so callers get the same string
		/// or null.
		/// </summary>
		public static string getAPIVersion()
		{
			return dpci_api_version_string();
		}

		public static string getDriverVersion()
		{
			return dpci_drv_version_string();
		}
	}
}
