/*
 * Holds per-game settings and play state: game definitions, registry-backed volume and privacy
 * settings, the current play ticket, and lobby and demo flags. Credits are not stored here;
 * credit_meter and updateCredits forward to Cabinet.model.
 */
using System.Linq;
using UnityEngine;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using com.telbeno.cabinet.network;
using static com.telbeno.cabinet.io.Persistence;

namespace com.telbeno.cabinet.model
{
    public class GameModel : Jsonable
    {
        readonly ILog logger = LoggerFactory.getLogger(typeof(GameModel));

        public GameDefinition[] gamesDefinitions;

        int _credits = 0;

        public int credit_meter
        {
            get
            {
                return Cabinet.model.credit_meter;
            }
            set
            {
                Cabinet.model.updateCredits(value);
            }
        }

        public PersistedInRegistryFloat masterVolume = new PersistedInRegistryFloat("Master Volume", 0.5f);
        public PersistedInRegistryFloat playerVolume = new PersistedInRegistryFloat("Player Volume", 1f);
        public PersistedInRegistryBool privateMode = new PersistedInRegistryBool("Private Mode", false);
        public int demoModeCredits = 0;

        public PlayTicketData currentPlay;
        public bool lobbyRequested = false;
        public bool demoMode = false;

        /// <summary>
        /// First throws InvalidOperationException when no definition has this game_id, so the id
        /// must be present in gamesDefinitions.
        /// </summary>
        public int wager(string gameId)
        {
            return gamesDefinitions.First<GameDefinition>(gd => gd.game_id == gameId).wager;
        }

        public void updateCredits(int credits)
        {
            Cabinet.model.updateCredits(credits);
        }

        /// <summary>
        /// Clears only lobbyRequested; demoMode, demoModeCredits and currentPlay keep their values.
        /// </summary>
        public void resetGameVars()
        {
            lobbyRequested = false;
        }

        public com.telbeno.cabinet.fsm.GameState stateOperatorWasEnabled;
    }
}
