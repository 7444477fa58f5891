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
        /// Amounts are added as given. currentPlay must be set, because game meters are keyed by
        /// its game and gameId. GAME_CURRENT_BET is overwritten, not summed. Win meters change only
        /// when wonAmount &gt; 0. For example, bet 100 and won 0 add one play and 100 to the bet
        /// totals, while the win counters stay put.
        /// </summary>
        public static void incrementConsumeTicket(int betAmount, int wonAmount)
        {
            var metersManager = Cabinet.ramManager.Meters;

            metersManager.incrementMeterValue(SecureStorageKey.TOTAL_NUMBER_OF_PLAYS, 1);
            metersManager.incrementMeterValue(SecureStorageKey.TOTAL_AMOUNT_BETTED, betAmount);

            string game = Cabinet.model.currentPlay.game;

            string gameId = Cabinet.model.currentPlay.gameId;

            metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_NUMBER_OF_PLAYS, 1);
            metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_TOTAL_AMOUNT_BETTED, betAmount);
            metersManager.setGameMeter(game, gameId, SecureStorageKey.GAME_CURRENT_BET, betAmount);

            if (wonAmount > 0)
            {
                metersManager.incrementMeterValue(SecureStorageKey.NUMBER_OF_PLAYS_WON, 1);
                metersManager.incrementMeterValue(SecureStorageKey.TOTAL_AMOUNT_WON, wonAmount);

                metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_NUMBER_OF_PLAYS_WON, 1);
                metersManager.increaseGameMeter(game, gameId, SecureStorageKey.GAME_TOTAL_AMOUNT_WON, wonAmount);
            }
        }

        /// <summary>
        /// Opening and closing are counted on separate meters, so for each door the opened count
        /// minus the closed count shows whether the door was left open. Door types outside the four
        /// cases change no meter.
        /// </summary>
        public static void incrementDoorsMeter(DoorType door, bool open)
        {
            var metersManager = Cabinet.ramManager.Meters;

            if (open)
            {
                switch (door)
                {
                    case DoorType.MAIN:
                        metersManager.incrementMeterValue(SecureStorageKey.MAIN_DOOR_OPENED_NUM, 1);
                        break;
                    case DoorType.LOGIC:
                        metersManager.incrementMeterValue(SecureStorageKey.LOGIC_DOOR_OPENED_NUM, 1);
                        break;
                    case DoorType.CASHBOX:
                        metersManager.incrementMeterValue(SecureStorageKey.CASHBOX_DOOR_OPENED_NUM, 1);
                        break;
                    case DoorType.BELLY:
                        metersManager.incrementMeterValue(SecureStorageKey.BELLY_DOOR_OPENED_NUM, 1);
                        break;
                }
            }
            else
            {
                switch (door)
                {
                    case DoorType.MAIN:
                        metersManager.incrementMeterValue(SecureStorageKey.MAIN_DOOR_CLOSED_NUM, 1);
                        break;
                    case DoorType.LOGIC:
                        metersManager.incrementMeterValue(SecureStorageKey.LOGIC_DOOR_CLOSED_NUM, 1);
                        break;
                    case DoorType.CASHBOX:
                        metersManager.incrementMeterValue(SecureStorageKey.CASHBOX_DOOR_CLOSED_NUM, 1);
                        break;
                    case DoorType.BELLY:
                        metersManager.incrementMeterValue(SecureStorageKey.BELLY_DOOR_CLOSED_NUM, 1);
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
