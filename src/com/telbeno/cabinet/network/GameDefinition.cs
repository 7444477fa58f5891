/*
 * Data holder for one game's definition; the input, logic and bonus logic definitions stay as raw
 * JsonNode trees rather than typed fields.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace com.telbeno.cabinet.network {
    public class GameDefinition {
        public class BonusDefinition
        {
            public string bonusName;
            public JsonNode logic_def;
        }

        public string game_id;
        public string title;
        public int wager;
        public long opened_time;
        public int id_game_instance;
        public JsonNode input_def;
        public JsonNode logic_def;
        /// <summary>
        /// Initialized empty, so a new instance never holds null here until something assigns it.
        /// </summary>
        public List<BonusDefinition> bonusDefinitions = new List<BonusDefinition>();
        public long last_deck_added_time;
    }
}
