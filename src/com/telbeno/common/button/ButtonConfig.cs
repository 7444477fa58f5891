/*
 * Describes the JSON-serialized button and lamp layout, plus per-button state kept at runtime.
 * Each ButtonInfo carries its configured strings. The JsonIgnore members either turn those strings
 * into enums or hold press and lamp state that is not written back with the config.
 */
using System;
using com.telbeno.common.model;
using System.Text.Json.Serialization;

namespace com.telbeno.common.button
{
    public class ButtonConfig
    {
        public ButtonInfo[] buttons;
        public LampInfo[] lamps;
    }

    public class ButtonInfo
    {
        public Int32 port;
        public Int32 bit;
        public String name;
        public String action;
        public String type;
        public bool invert;
        public Char key;

        /// <summary>
        /// Maps the action string to ButtonAction by exact, case-sensitive match; any other text,
        /// null included, gives NONE. The setter writes the same names back, so "MENU" and
        /// ButtonAction.MENU round-trip. Setting NONE or an unlisted value stores "NONE".
        /// </summary>
        [JsonIgnore]
        public ButtonAction buttonAction
        {
            get
            {
                switch (action)
                {
                    case "CASHOUT": { return ButtonAction.CASHOUT; }
                    case "SELECT": { return ButtonAction.SELECT; }
                    case "PLAY": { return ButtonAction.PLAY; }
                    case "OPERATOR": { return ButtonAction.OPERATOR; }
                    case "WAGER_CHANGE": { return ButtonAction.WAGER_CHANGE; }
                    case "MENU": { return ButtonAction.MENU; }
                    case "GAMEINFO": { return ButtonAction.GAMEINFO; }
                    default: { return ButtonAction.NONE; }
                }
            }

            set
            {
                switch (value)
                {
                    case ButtonAction.CASHOUT: { action = "CASHOUT"; return; }
                    case ButtonAction.SELECT: { action = "SELECT"; return; }
                    case ButtonAction.PLAY: { action = "PLAY"; return; }
                    case ButtonAction.OPERATOR: { action = "OPERATOR"; return; }
                    case ButtonAction.WAGER_CHANGE: { action = "WAGER_CHANGE"; return; }
                    case ButtonAction.MENU: { action = "MENU"; return; }
                    case ButtonAction.GAMEINFO: { action = "GAMEINFO"; return; }
                    default: { action = "NONE"; return; }
                }
            }
        }
        /// <summary>
        /// Only the exact string "KEY" gives KEY; a missing or any other type counts as a plain
        /// BUTTON.
        /// </summary>
        [JsonIgnore]
        public ButtonType buttonType
        {
            get
            {
                if (type == "KEY")
                {
                    return ButtonType.KEY;
                }
                return ButtonType.BUTTON;
            }
        }

        /// <summary>
        /// This is runtime press and lamp state, excluded from JSON so it is not saved as
        /// configuration.
        /// </summary>
        [JsonIgnore]
        public bool isPressed;

        [JsonIgnore]
        public LampMode lampMode;

        [JsonIgnore]
        public bool lampEnabled;

        [JsonIgnore]
        public bool lampOn;

    }

    public class LampInfo
    {
        public Int32 port;
        public Int32 bit;
        public String name;
        
    }
}
