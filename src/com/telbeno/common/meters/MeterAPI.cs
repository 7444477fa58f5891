/*
 * Declares the meter service and the key set that it and the storage layer share. IMeterAPI is
 * handed an IStorage at initialize, then reads, sets and increments long meters by key. It also
 * keeps per-game meters addressed by a game and gameId pair and reports which games have meters.
 * SecureStorageKey values group by numeric range, from storage metadata and identity settings
 * through bill, printer, door, game and audit-log counters to test keys.
 */
using System.Collections.Generic;
using com.telbeno.common.io;
using com.telbeno.common.model;
using com.telbeno.common.storage;
using com.telbeno.common.log;

namespace com.telbeno.common.meters {
    public interface IMeterAPI
    {
        void setMeterValue(SecureStorageKey meter, long value);
        long getMeterValue(SecureStorageKey meter);
        void incrementMeterValue(SecureStorageKey meter, long value);
        void initialize(IStorage storage);
        void setGameMeter(string game, string gameId, SecureStorageKey meter, long value);
        long getGameMeter(string game, string gameId, SecureStorageKey meter);
        /// <summary>
        /// Its shape, one string to a list of strings, matches the game and gameId pair that the
        /// per-game methods take.
        /// </summary>
        Dictionary<string, List<string>> getGames();
        void increaseGameMeter(string game, string gameId, SecureStorageKey meter, long value);
        bool hasGameMeter(string game, string gameId);
        void dropRequested();
        void clear();
        void dispose();
    }

    /// <summary>
    /// Every member carries an explicit number and members are grouped in blocks of a hundred, so a
    /// new key takes an unused number inside its group's block. The enum's default value, 0, is
    /// STORAGE_COUNT.
    /// </summary>
    public enum SecureStorageKey
    {
        STORAGE_COUNT = 0,
        STORAGE_VERSION = 1,

        POWER_ON = 10,
        CREDITS = 11,
        HARDDISK_MANUFACTURER_SERIAL = 12,
        CHECKSUM_REBOOT_COUNT = 13,
        COINS = 14,

        APP_NAME = 100,
        VERSION = 101,
        SERIAL = 102,
        ALIAS = 103,
        SECURITY_KEY = 104,
        SERVER = 105,
        NEXT_VOUCHER_TOKEN = 106,
        NEXT_JACKPOT_TOKEN = 107,
        PENDING_SESSION = 108,
        LAST_TICKET_PRINTED = 109,
        LAST_DROP_TIME = 110,
        TICKET_CONFIRMED_IN_SERVER = 111,
        LAST_PLAY_SUMMARY = 112,
        BUNDLES_URL = 113,
        DEPLOY = 114,
        BILL_STACKED_NOT_CONFIRMED_IN_SERVER = 115,
        LAST_BILL_STACKED = 116,
        BUNDLES_URL_SENT_BY_SERVER = 117,
        LAST_DROP_TICKET_PRINTED = 118,
        LAST_JACKPOT_TICKET_PRINTED = 119,
        LAST_CASHOUT_TICKET_PRINTED = 120,
        JACKPOT_TICKET_CONFIRMED_IN_SERVER = 121,
        CASHOUT_TICKET_CONFIRMED_IN_SERVER = 122,
        PENDING_SESSION_POST_TICKET_CONFIRMATION = 123,
        LAST_VOUCHER_STACKED = 124,
        CURRENT_BILL_STATE = 125,
        CURRENT_SITE_CONFIG = 126,
        PENDING_JACKPOT_TICKET_PRINT = 127,

        PIX_TERMINAL_ID = 128,
        PIX_HARDWARE_ID = 129,

        /// <summary>
        /// Bill denomination keys line up across four blocks at offsets of 100: the 500 bill is
        /// BV_DROP_COUNT_500 = 202, BV_DROP_VALUE_500 = 302, BV_TOTAL_COUNT_500 = 402 and
        /// BV_TOTAL_VALUE_500 = 502. Keep that alignment when adding one.
        /// </summary>
        BV_DROP_COUNT_100 = 200,
        BV_DROP_COUNT_200 = 201,
        BV_DROP_COUNT_500 = 202,
        BV_DROP_COUNT_1000 = 203,
        BV_DROP_COUNT_2000 = 204,
        BV_DROP_COUNT_5000 = 205,
        BV_DROP_COUNT_10000 = 206,
        BV_DROP_COUNT_TOTAL = 207,
        BV_DROP_COUNT_DROP_TOTAL = 208,

        /// <summary>
        /// The count of drops sits at 209 here but at 409 in the totals block, where 408 holds the
        /// bills-dropped total.
        /// </summary>
        BV_DROP_COUNT_DROPS = 209,

        BV_DROP_VALUE_100 = 300,
        BV_DROP_VALUE_200 = 301,
        BV_DROP_VALUE_500 = 302,
        BV_DROP_VALUE_1000 = 303,
        BV_DROP_VALUE_2000 = 304,
        BV_DROP_VALUE_5000 = 305,
        BV_DROP_VALUE_10000 = 306,
        BV_DROP_VALUE_TOTAL = 307,
        BV_DROP_VALUE_DROP_TOTAL = 308,
        BV_DROP_JAMS = 309,
        BV_DROP_ERRORS = 310,
        BV_DROP_REJECTIONS = 311,

        BV_DROP_COUNT_VOUCHER_IN = 312,
        BV_DROP_VALUE_VOUCHER_IN = 313,

        BV_TOTAL_COUNT_100 = 400,
        BV_TOTAL_COUNT_200 = 401,
        BV_TOTAL_COUNT_500 = 402,
        BV_TOTAL_COUNT_1000 = 403,
        BV_TOTAL_COUNT_2000 = 404,
        BV_TOTAL_COUNT_5000 = 405,
        BV_TOTAL_COUNT_10000 = 406,
        BV_TOTAL_COUNT_TOTAL = 407,
        BV_TOTAL_COUNT_BILLS_DROPPED_TOTAL = 408,
        BV_TOTAL_COUNT_DROPS = 409,

        BV_TOTAL_VALUE_100 = 500,
        BV_TOTAL_VALUE_200 = 501,
        BV_TOTAL_VALUE_500 = 502,
        BV_TOTAL_VALUE_1000 = 503,
        BV_TOTAL_VALUE_2000 = 504,
        BV_TOTAL_VALUE_5000 = 505,
        BV_TOTAL_VALUE_10000 = 506,
        BV_TOTAL_VALUE_TOTAL = 507,
        BV_TOTAL_VALUE_DROP_TOTAL = 508,
        BV_TOTAL_JAMS = 509,
        BV_TOTAL_ERRORS = 510,
        BV_TOTAL_REJECTIONS = 511,

        BV_TOTAL_COUNT_VOUCHER_IN = 512,
        BV_TOTAL_VALUE_VOUCHER_IN = 513,

        /// <summary>
        /// Printer keys pair drop and total by an offset of 3: count 600 and 603, value 601 and
        /// 604, errors 602 and 605.
        /// </summary>
        PRINTER_DROP_COUNT = 600,

        PRINTER_DROP_VALUE = 601,
        PRINTER_DROP_ERRORS = 602,

        PRINTER_TOTAL_COUNT = 603,
        PRINTER_TOTAL_VALUE = 604,
        PRINTER_TOTAL_ERRORS = 605,

        /// <summary>
        /// Each door has its open key on an even number and its closed key on the next odd one.
        /// </summary>
        DOOR_MAIN_OPEN = 700,
        DOOR_MAIN_CLOSED = 701,
        DOOR_LOGIC_OPEN = 702,
        DOOR_LOGIC_CLOSED = 703,
        DOOR_BELLY_OPEN = 704,
        DOOR_BELLY_CLOSED = 705,
        DOOR_CASHBOX_OPEN = 706,
        DOOR_CASHBOX_CLOSED = 707,

        PREVIOUS_DROP_BV_DROP_VALUE_TOTAL = 750,
        PREVIOUS_DROP_BV_DROP_COUNT_TOTAL = 751,
        PREVIOUS_PRINTER_DROP_COUNT = 752,
        PREVIOUS_PRINTER_DROP_VALUE = 753,

        GAME_MASTER_COUNT_PLAYED = 800,
        GAME_MASTER_COUNT_WON = 801,
        GAME_MASTER_VALUE_PLAYED = 802,
        GAME_MASTER_VALUE_WON = 803,
        GAME_MASTER_COUNT_PLAYED_SINCE_DROP = 804,
        GAME_MASTER_COUNT_WON_SINCE_DROP = 805,
        GAME_MASTER_VALUE_PLAYED_SINCE_DROP = 806,
        GAME_MASTER_VALUE_WON_SINCE_DROP = 807,

        /// <summary>
        /// This block matches the master block up to 903. The extra GAME_METER_WAGER at 904 shifts
        /// the since-drop keys to 905 through 908, against 804 through 807 for the master.
        /// </summary>
        GAME_METER_COUNT_PLAYED = 900,
        GAME_METER_COUNT_WON = 901,
        GAME_METER_VALUE_PLAYED = 902,
        GAME_METER_VALUE_WON = 903,
        GAME_METER_WAGER = 904,
        GAME_METER_COUNT_PLAYED_SINCE_DROP = 905,
        GAME_METER_COUNT_WON_SINCE_DROP = 906,
        GAME_METER_VALUE_PLAYED_SINCE_DROP = 907,
        GAME_METER_VALUE_WON_SINCE_DROP = 908,

        AUDITLOG_EVENTS = 1000,
        AUDITLOG_PLAYS = 1001,
        AUDITLOG_AUTH_ERRORS = 1002,
        AUDITLOG_VOUCHERS = 1003,
        AUDITLOG_INVALIDCHECKSUM = 1004,
        AUDITLOG_EVENTS_SECURITY = 1005,
        AUDITLOG_EVENTS_CASH = 1006,
        AUDITLOG_EVENTS_BILL_VALIDATOR = 1007,
        AUDITLOG_EVENTS_TICKET_PRINTER = 1008,
        AUDITLOG_EVENTS_VOUCHER = 1009,
        AUDITLOG_EVENTS_HARDWARE = 1010,

        TEST_1 = 2000,
        TEST_2 = 2001,
        TEST_3 = 2002,
        /// <summary>
        /// NULL is an ordinary member numbered 2003, not the default value.
        /// </summary>
        NULL = 2003
    }

}
