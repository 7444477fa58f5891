/*
 * Describes the lobby ordering and the business day. Lobby entries store icon and mode as strings,
 * and properties excluded from JSON map those strings to enums.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace com.telbeno.cabinet.network {
    public class LobbyEntry {
        public enum IconType : int { NEW, POPULAR, UPDATED, UPDATED_MW, UPDATED_MBW, UPDATED_CF };
        public enum Mode : int { LOW, HIGH, BOTH };
        public string title;
        public int order;
        public string icon;
        public string mode;

        /// <summary>
        /// Exact, case-sensitive match on the stored string; any other value, including null, gives
        /// null rather than throwing.
        /// </summary>
        [JsonIgnore]
        public IconType? iconType  {
            get {
                return icon switch {
                    "NEW" => IconType.NEW,
                    "POPULAR" => IconType.POPULAR,
                    "UPDATED" => IconType.UPDATED,
                    "UPDATED_MW" => IconType.UPDATED_MW,
                    "UPDATED_MBW" => IconType.UPDATED_MBW,
                    "UPDATED_CF" => IconType.UPDATED_CF,
                    _ => null
                };
            }
        }

        /// <summary>
        /// Same mapping for mode: "HIGH" gives Mode.HIGH, while "high" or null gives null.
        /// </summary>
        [JsonIgnore]
        public Mode? iconMode  {
            get {
                return mode switch {
                    "LOW" => Mode.LOW,
                    "HIGH" => Mode.HIGH,
                    "BOTH" => Mode.BOTH,
                    _ => null
                };
            }
        }
    }

    public class LobbyInformationAnswer {
        public LobbyEntry[] lobby_ordering;
        public BusinessDay business_day;

        /// <summary>
        /// Linear search by exact title that returns the first match, or null if none matches; it
        /// throws if lobby_ordering is null.
        /// </summary>
        public LobbyEntry getGameByTitle(string title)
        {
            foreach (LobbyEntry entry in lobby_ordering)
            {
                if (entry.title == title) return entry;
            }
            
            return null;
        }

    }
}
