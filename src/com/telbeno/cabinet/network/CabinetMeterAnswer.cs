/*
 * Builds a snapshot of cabinet meters by reading each value from an IMeterAPI into the door and
 * game-total objects, which field initializers create empty. fillMeters must run before the fields
 * are used, since until then they hold defaults. It reads fixed door and master game keys, then
 * walks meterAPI.getGames() twice: once to size the per-game array and once to fill it in the same
 * order. Last it records the power-on meter and a creation time from the cabinet clock.
 */
using com.telbeno.common.meters;
using com.telbeno.common.utils;
using System.Collections.Generic;

namespace com.telbeno.cabinet.network
{
    public class CabinetMeterAnswer : Jsonable
    {
        public DoorMeter door = new DoorMeter();
        public GameMasterMeter gamesTotal = new GameMasterMeter();

        public long create_timestamp;
        public long poweron;
        public string reason;

        /// <summary>
        /// Each call overwrites every field and replaces gameMeters with a new array, so it can be
        /// repeated to take a fresh snapshot.
        /// </summary>
        public void fillMeters(IMeterAPI meterAPI)
        {
            door.bellyDoorClosed = meterAPI.getMeterValue(SecureStorageKey.DOOR_BELLY_CLOSED);
            door.mainDoorClosed = meterAPI.getMeterValue(SecureStorageKey.DOOR_MAIN_CLOSED);
            door.logicDoorClosed = meterAPI.getMeterValue(SecureStorageKey.DOOR_LOGIC_CLOSED);
            door.CashboxDoorClosed = meterAPI.getMeterValue(SecureStorageKey.DOOR_CASHBOX_CLOSED);

            //doors opened
            door.bellyDoorOpen = meterAPI.getMeterValue(SecureStorageKey.DOOR_BELLY_OPEN);
            door.mainDoorOpen = meterAPI.getMeterValue(SecureStorageKey.DOOR_MAIN_OPEN);
            door.logicDoorOpen = meterAPI.getMeterValue(SecureStorageKey.DOOR_LOGIC_OPEN);
            door.CashboxDoorOpen = meterAPI.getMeterValue(SecureStorageKey.DOOR_CASHBOX_OPEN);

            //Games
            gamesTotal.countGamesPlayed = meterAPI.getMeterValue(SecureStorageKey.GAME_MASTER_COUNT_PLAYED);
            gamesTotal.valueGamesPlayed = meterAPI.getMeterValue(SecureStorageKey.GAME_MASTER_VALUE_PLAYED);
            gamesTotal.countGamesWon    = meterAPI.getMeterValue(SecureStorageKey.GAME_MASTER_COUNT_WON);
            gamesTotal.valueGamesWon    = meterAPI.getMeterValue(SecureStorageKey.GAME_MASTER_VALUE_WON);

            //For game meters
            Dictionary<string, List<string>> gamesMeters = meterAPI.getGames();
            // The first pass counts ids across all games so the array is sized exactly; games A
            // with ids [1,2] and B with [3] give 3 slots.
            int meterCount = 0;
            foreach (KeyValuePair<string, List<string>> games in gamesMeters)
            {
                meterCount += games.Value.Count;
            }

            gamesTotal.gameMeters = new GameMeter[meterCount];
            // The second pass iterates the same unmodified dictionary in the same order, and
            // meterIndex runs from 0 to meterCount-1, so A/1, A/2 and B/3 land at 0, 1 and 2.
            int meterIndex = 0;
            foreach (KeyValuePair<string, List<string>> games in gamesMeters)
            {
                string gameName = games.Key;
                foreach (string gameId in games.Value)
                {
                    GameMeter gameMeter = new GameMeter()
                    {
                        countGamesPlayed = meterAPI.getGameMeter(gameName, gameId, SecureStorageKey.GAME_METER_COUNT_PLAYED),
                        valueGamesPlayed = meterAPI.getGameMeter(gameName, gameId, SecureStorageKey.GAME_METER_VALUE_PLAYED),
                        countGamesWon    = meterAPI.getGameMeter(gameName, gameId, SecureStorageKey.GAME_METER_COUNT_WON),
                        valueGamesWon    = meterAPI.getGameMeter(gameName, gameId, SecureStorageKey.GAME_METER_VALUE_WON),
                        gameName         = gameName,
                        game_id          = gameId
                    };

                    gamesTotal.gameMeters[meterIndex] = gameMeter;
                    meterIndex++;
                }
            }

            //Poweron time
            poweron = meterAPI.getMeterValue(SecureStorageKey.POWER_ON);
            // Milliseconds since the Unix epoch, taken from the static Cabinet.HAL clock rather
            // than from meterAPI.
            create_timestamp = new System.DateTimeOffset(Cabinet.HAL.clock.getCurrentDatetime()).ToUnixTimeMilliseconds();
        }
    }
}
