/*
 * Models one event log entry: a category, a coded event, a timestamp, a message and a sent flag.
 * Codes are turned into display text, and back, through a static array indexed by the code's
 * integer value.
 */
using System;

namespace com.telbeno.cabinet.log
{

public class EventLog
{
	public enum LogType { SECURITY, CASH, BILL_VALIDATOR, TICKET_PRINTER, VOUCHER, HARDWARE, NUMBER_OF_LOG_TYPES, INVALID = UInt16.MaxValue, UNKNOWN = UInt16.MaxValue, HISTORICAL = 65536};

	public enum LogCode { DOOR_OPEN = 0, DOOR_CLOSED, LOGIN, LOGOUT, STACKER_OPEN, STACKER_CLOSED,
		TIME_CHANGED, APP_START,
		CASH_IN, BILL_VALIDATOR_ERROR, CASH_OUT, BILL_REJECTED_BY_TIMEOUT, BILL_VALIDATOR,
		PRINTER_TILT, TICKET_PRINTER, VOUCHER_PRINTED,
		BATTERY_LOW, BATTERY_CORRECT, TIMER_CHANGED, RESET, OVER_UNDER_TEMPERATURE, HARDWARE_MISC,
		INVALID = UInt16.MaxValue };

	/// <summary>
	/// The order must match LogCode, because entry n is the text for the code whose value is n. For
	/// example, index 7 is APP_START, which reads "Application Start".
	/// </summary>
	static string[] logCodeString = { "door open", "door closed", "login", "logout", "stacker open", "stacker closed",
		"time changed", "Application Start",
		"cash in", "bill validator tilt", "cash out", "bill rejected by timeout", "bill validator",
		"printer tilt", "ticket printer", "voucher printed",
		"battery low", "battery correct", "timer changed", "reset", "over/under temperature", "hardware misc." };

	public long id_log; // the masterlog key for this log
	public LogType type;
	public LogCode code;

	public DateTime loggedDate;
	public string message;
    public bool sent;

    public static LogCode getCode(string codeString) {
		// The match is exact and case-sensitive, so "Door Open" is not found and gives INVALID.
		int index = Array.IndexOf(logCodeString, codeString);

		if(index == -1) {
			return LogCode.INVALID;
		}

		// The array position is the code value, so "logout" at index 3 returns LOGOUT.
		return (LogCode) index;
	}

    public string getCodeString() {
    	// Only codes that have an array entry, DOOR_OPEN through HARDWARE_MISC, can be turned into
    	// text this way.
    	return logCodeString[(int) code];
    }

	public string getSimpleLineLog() {
		return id_log + ": " + loggedDate.ToString() + " - " + message;
	}
}

}
