/*
 * Notification payloads built from JSON, keeping their kind as plain strings. Properties marked
 * JsonIgnore turn those strings into enums and are left out of the JSON themselves. Names are
 * matched exactly and case-sensitively, and anything unknown maps to null. Software commands can
 * also be set from an enum, which writes the matching string back. An extension method turns a
 * terminal-disable code into reason text, and a disable notification carries the serial number,
 * the enabled value, the code and a reason.
 */
using com.telbeno.cabinet.model;
using System.Text.Json.Serialization;

namespace com.telbeno.cabinet.network
{
public class GenericNotification {
    public string name;
    public string[] titles;

    /// <summary>
    /// Each known name maps to the enum member spelled the same way. Any other string gives null,
    /// including null itself and a different case such as "start_drop".
    /// </summary>
    [JsonIgnore] public GenericNotificationType? nameEnum {
        get {
            switch (name) {
                case "START_DROP":
                    return GenericNotificationType.START_DROP;
                case "COMPLETE_DROP":
                    return GenericNotificationType.COMPLETE_DROP;
                case "FORCE_LOGOUT":
                    return GenericNotificationType.FORCE_LOGOUT;
                case "SITE_OPEN":
                    return GenericNotificationType.SITE_OPEN;
                case "SITE_CLOSED":
                    return GenericNotificationType.SITE_CLOSED;
                case "PLAYER_SESSION_CHANGE":
                    return GenericNotificationType.PLAYER_SESSION_CHANGE;
                case "GET_LOBBY_INFO":
                    return GenericNotificationType.GET_LOBBY_INFO;
                case "QUARTER_OPENING":
                    return GenericNotificationType.QUARTER_OPENING;
                default:
                    return null;
            }
        }
    }
}

public class RequestSoftwareCommandNotification {
    public int id_pos;
    public int id_gaming_device_installation;
    public string command;
    public string data1;

    /// <summary>
    /// The getter and setter are inverses for the twelve listed commands. For example, reading
    /// "RESET_PRINTER" gives TerminalCommand.RESET_PRINTER, and setting that value writes back
    /// "RESET_PRINTER".
    /// </summary>
    [JsonIgnore] public TerminalCommand? commandEnum {
        get {
            // A null command gives null, the same result as an unknown string.
            if (command == null) return null;
            switch (command) {
                case "START":
                    return TerminalCommand.START;
                case "STOP":
                    return TerminalCommand.STOP;
                case "RESTART":
                    return TerminalCommand.RESTART;
                case "REPRINT_LAST_TICKET":
                    return TerminalCommand.REPRINT_LAST_TICKET;
                case "RESET_PRINTER":
                    return TerminalCommand.RESET_PRINTER;
                case "RESET_BILLACCEPTOR":
                    return TerminalCommand.RESET_BILLACCEPTOR;
                case "REBOOT_OS":
                    return TerminalCommand.REBOOT_OS;
                case "UPLOAD_DEBUG_LOGS":
                    return TerminalCommand.UPLOAD_DEBUG_LOGS;
                case "TAKE_METER_SNAPSHOT":
                    return TerminalCommand.TAKE_METER_SNAPSHOT;
                case "KILL_CONNECTION":
                    return TerminalCommand.KILL_CONNECTION;
                case "GAME_PLAY_RESULTS":
                    return TerminalCommand.GAME_PLAY_RESULTS;
                case "SCREEN_SNAPSHOT":
                    return TerminalCommand.SCREEN_SNAPSHOT;
                default:
                    return null;
            }
        }
        set {
            // Setting null leaves command unchanged instead of clearing it. An enum value without
            // a case below also leaves it unchanged.
            if (value == null) return;
            switch (value.Value) {
                case TerminalCommand.START:
                    command = "START";
                    break;
                case TerminalCommand.STOP:
                    command = "STOP";
                    break;
                case TerminalCommand.RESTART:
                    command = "RESTART";
                    break;
                case TerminalCommand.REPRINT_LAST_TICKET:
                    command = "REPRINT_LAST_TICKET";
                    break;
                case TerminalCommand.RESET_PRINTER:
                    command = "RESET_PRINTER";
                    break;
                case TerminalCommand.RESET_BILLACCEPTOR:
                    command = "RESET_BILLACCEPTOR";
                    break;
                case TerminalCommand.REBOOT_OS:
                    command = "REBOOT_OS";
                    break;
                case TerminalCommand.UPLOAD_DEBUG_LOGS:
                    command = "UPLOAD_DEBUG_LOGS";
                    break;
                case TerminalCommand.TAKE_METER_SNAPSHOT:
                    command = "TAKE_METER_SNAPSHOT";
                    break;
                case TerminalCommand.KILL_CONNECTION:
                    command = "KILL_CONNECTION";
                    break;
                case TerminalCommand.GAME_PLAY_RESULTS:
                    command = "GAME_PLAY_RESULTS";
                    break;
                case TerminalCommand.SCREEN_SNAPSHOT:
                    command = "SCREEN_SNAPSHOT";
                    break;
            }
        }
    }
}

public static class Extension
{
    /// <summary>
    /// Gives reason text for the three known disable codes. Any other value yields "INVALID".
    /// </summary>
    public static string AsReasonString(this TerminalDisabledCode code) {
        switch (code) {
            case TerminalDisabledCode.MANUAL:
                return "Disabled manually";
            case TerminalDisabledCode.DROP:
                return "Performing drop";
            case TerminalDisabledCode.SYSTEM:
                return "Disabled by Server";
            default:
                return "INVALID";
        }
    }
}

public class TerminalDisableNotification {
    public string serial_number;
    /// <summary>
    /// This is an int, not a bool, so any meaning given to its values is decided by whoever reads
    /// it.
    /// </summary>
    public int enabled;
    public TerminalDisabledCode disable_code;
    public string disable_reason;
}

}
