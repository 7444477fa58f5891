/*
 * Updates persistent meters through Cabinet.ramManager.Meters. Machine-wide master meters are
 * keyed by SecureStorageKey; per-game meters also use the game and gameId of
 * Cabinet.model.currentPlay. Play accounting goes through one method and door open/close counts
 * through the other. LogHelper calls the door method before it writes the door's audit record.
 */
using com.telbeno.common.meters;
using com.telbeno.common.io;
using com.telbeno.common.model;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.io;
using com.telbeno.cabinet.log;

namespace com.telbeno.cabinet
{
    public static class MetersHelper
    {
        /// <summary>
        /// Call only once currentPlay is set, since the game meters are keyed by it. Count and
        /// value meters are added to, but GAME_METER_WAGER is overwritten with the latest bet. Win
        /// meters move only for a positive win. Bet 100 with won 0 adds 1 and 100 to the played
        /// meters, sets the wager to 100 and leaves the won meters untouched.
        /// </summary>
        public static void incrementConsumeTicket(int betAmount, int wonAmount)
        {
            var metersManager = Cabinet.ramManager.Meters;

            metersManager.incrementMeterValue(SecureStorageKey.GAME_MASTER_COUNT_PLAYED, 1);
            metersManager.incrementMeterValue(SecureStorageKey.GAME_MASTER_VALUE_PLAYED, betAmount);

            string game = Cabinet.model.currentPlay.game;

            string gameId = Cabinet.model.currentPlay.gameId;

            metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_METER_COUNT_PLAYED, 1);
            metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_METER_VALUE_PLAYED, betAmount);
            metersManager.setGameMeter(game, gameId, SecureStorageKey.GAME_METER_WAGER, betAmount);

            if (wonAmount > 0)
            {
                metersManager.incrementMeterValue(SecureStorageKey.GAME_MASTER_COUNT_WON, 1);
                metersManager.incrementMeterValue(SecureStorageKey.GAME_MASTER_VALUE_WON, wonAmount);

                metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_METER_COUNT_WON, 1);
                metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_METER_VALUE_WON, wonAmount);
            }
        }

        /// <summary>
        /// Each call adds 1 to the one meter chosen by door and direction. A door type outside the
        /// four cases changes nothing.
        /// </summary>
        public static void incrementDoorsMeter(DoorType door, bool open)
        {
            var metersManager = Cabinet.ramManager.Meters;

            if (open)
            {
                switch (door)
                {
                    case DoorType.MAIN:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_MAIN_OPEN, 1);
                        break;
                    case DoorType.LOGIC:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_LOGIC_OPEN, 1);
                        break;
                    case DoorType.CASHBOX:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_CASHBOX_OPEN, 1);
                        break;
                    case DoorType.BELLY:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_BELLY_OPEN, 1);
                        break;
                }
            }
            else
            {
                switch (door)
                {
                    case DoorType.MAIN:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_MAIN_CLOSED, 1);
                        break;
                    case DoorType.LOGIC:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_LOGIC_CLOSED, 1);
                        break;
                    case DoorType.CASHBOX:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_CASHBOX_CLOSED, 1);
                        break;
                    case DoorType.BELLY:
                        metersManager.incrementMeterValue(SecureStorageKey.DOOR_BELLY_CLOSED, 1);
                        break;
                }
            }
        }

        public enum BV_ERROR
        {
            JAM,
            REJECTION,
            GENERIC
        }
    }
}
