/*
 * Reads event, voucher and game-recall logs held by Cabinet.ramManager, sorts them by date and
 * returns pages of them by limit and offset, and loads the hardware configuration JSON for a
 * chosen profile. CabinetEventLog builds each page by sorting first and then copying at most limit
 * entries starting at offset. It also turns voucher records into synthetic EventLog rows so they
 * can be listed like other logs. CabinetHAL turns a profile name into a file under streaming
 * assets and hands it to the base loader. It then publishes the loader's halDefault into
 * Cabinet.model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using UnityEngine;
using UnityEngine.SceneManagement;
using com.telbeno.cabinet.context;
using com.telbeno.common.log;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.utils;
using com.telbeno.common.model;
using com.telbeno.common.io;
using com.telbeno.common.hal;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.thread;
using com.telbeno.hardware;
using System.Linq.Expressions;

namespace com.telbeno.cabinet
{
    public class CabinetEventLog
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetEventLog));
        /// <summary>
        /// Root folder for per-game recall data; each game gets its own subfolder named by its
        /// Guid, as built by getGameRecallDirectory.
        /// </summary>
        public static readonly String gameRecallDirectory = Path.Combine(Application.persistentDataPath, "gamerecall");

        public CabinetEventLog()
        {
            // CreateDirectory has no effect when the folder already exists, so building this class
            // more than once does not fail here.
            Directory.CreateDirectory(gameRecallDirectory);
        }

        public int eventLogsCountForType(EventLog.LogType type)
        {
            return Cabinet.ramManager.listEventLogs(type).Count();
        }

        /// <summary>
        /// Returns the newest log of the given type whose code matches and whose message contains
        /// text, or null when none match; string.Contains compares ordinal and case-sensitive.
        /// </summary>
        public EventLog getLastEventTypeContaining(EventLog.LogType logType, EventLog.LogCode code, String text)
        {
            return Cabinet.ramManager.listEventLogs(logType)
                .Where(x => x.code == code && x.message.Contains(text))
                .OrderByDescending(x => x.loggedDate)
                .FirstOrDefault();
        }

        public EventLog[] getEventLogs(EventLog.LogType type, int limit, int offset, bool asc = false)
        {
            List<EventLog> logs = Cabinet.ramManager.listEventLogs(type);
            List<EventLog> ordered = null;

            if (asc)
            {
                ordered = logs.OrderBy(x => x.loggedDate).ToList();
            }
            else
            {
                ordered = logs.OrderByDescending(x => x.loggedDate).ToList();
            }

            // Page size is the smaller of what remains after offset and limit; e.g. 25 logs,
            // offset 20, limit 10 gives 5 entries, indexes 20 to 24. If offset is past the end the
            // count is negative, the loop does not run and an empty array is returned.
            int numLogsToSend = Math.Min(ordered.Count - offset, limit);

            List<EventLog> logsToSend = new List<EventLog>();
            for (int n = 0; n < numLogsToSend; n++)
            {
                logsToSend.Add(ordered[offset + n]);
            }

            return logsToSend.ToArray();
        }

        /// <summary>
        /// Pages an array the caller has already put in order; no sorting happens here, and the
        /// same offset and limit arithmetic as above applies.
        /// </summary>
        public EventLog[] getEventLogs(EventLog[] fullOrderedLogs, int limit, int offset, bool asc = false)
        {
            List<EventLog> ordered = fullOrderedLogs.ToList();

            int numLogsToSend = Math.Min(ordered.Count - offset, limit);

            List<EventLog> logsToSend = new List<EventLog>();
            for (int n = 0; n < numLogsToSend; n++)
            {
                logsToSend.Add(ordered[offset + n]);
            }

            return logsToSend.ToArray();
        }

        public static string getGameRecallDirectory(Guid guid)
        {
            return Path.Combine(gameRecallDirectory, guid.ToString());
        }

        public int gameRecallLogCount()
        {
            return Cabinet.ramManager.listPlayLogs().Count;
        }

        public GameRecallLog[] getGameRecallLogs(int limit, int offset)
        {
            List<GameRecallLog> logs = Cabinet.ramManager.listPlayLogs();

            // Comparing y against x reverses the usual order, so the list is sorted in place
            // newest beginGamePlay first before paging.
            logs.Sort((x, y) => DateTime.Compare(y.beginGamePlay, x.beginGamePlay));

            int numLogsToSend = Math.Min(logs.Count - offset, limit);

            List<GameRecallLog> logsToSend = new List<GameRecallLog>();
            for (int n = 0; n < numLogsToSend; n++)
            {
                logsToSend.Add(logs[offset + n]);
            }

            return logsToSend.ToArray();
        }

        public static void addSecureStorageError(SecureStorageError error)
        {
            logger.ERROR(LogCategory.DATA, "ERROR LOG: ", error);
        }

        /// <summary>
        /// Converts voucher records into EventLog rows numbered from 1 in newest-first order of
        /// their original timestamp. A reprinted voucher is dated by its reprint time and labelled
        /// DUPLICATE, so row dates need not follow the order the ids were given in.
        /// </summary>
        public EventLog[] listVoucherAuditLogs()
        {
            List<TicketInfo> voucherLogs = Cabinet.ramManager.listVoucherLogs()
                .OrderByDescending(x => x.timestamp)
                .ToList();
            List<EventLog> eventLogs = new List<EventLog>();

            int i = 1;
            foreach (TicketInfo v in voucherLogs)
            {
                EventLog eventLog = new EventLog();
                eventLog.id_log = i++;
                eventLog.type = EventLog.LogType.VOUCHER;
                if (v.reprint)
                {
                    eventLog.loggedDate = v.reprintTimestamp;
                    eventLog.message = $"VOUCHER DUPLICATE {v.barcode}: ({MoneyUtils.centsToDollarString(v.amountInCents).ToUpper()})";
                }
                else
                {
                    eventLog.loggedDate = v.timestamp;
                    eventLog.message = $"VOUCHER {v.barcode}: ({MoneyUtils.centsToDollarString(v.amountInCents).ToUpper()})";
                }
                eventLogs.Add(eventLog);
            }
            return eventLogs.ToArray();
        }
    }

    public class CabinetHAL : SimpleCabinetHAL
    {
        public bool isHardwareInitialized = false;

        public List<string> initialize(IOEventManager eventManager, string profile, HALOverride halOverride, params string[] filter)
        {
            return loadJSONFromStreamingAssets(eventManager, profile, halOverride, filter);
        }

        /// <summary>
        /// Builds the HAL JSON path: a null profile gives profiles/hal.json, profile "x" gives
        /// profiles/hal_x.json, both under the streaming assets path.
        /// </summary>
        public static String halConfigFile(string profile)
        {
            return Application.streamingAssetsPath + "/profiles/hal" + (profile != null ? "_" + profile : "") + ".json";
        }

        /// <summary>
        /// The profile is resolved to a file name before delegating, and halDefault is copied into
        /// the model only after the base loader returns, so the model sees the default for the
        /// profile just loaded.
        /// </summary>
        protected override List<String> loadJSONFromStreamingAssets(IOEventManager eventManager, string profile, HALOverride halOverride, string[] filter = null)
        {
            string jsonFilename = halConfigFile(profile);
            List<String> deviceIdentifiers = base.loadJSONFromStreamingAssets(eventManager, jsonFilename, halOverride, filter);
            Cabinet.model.halDefault.Value = halDefault;
            return deviceIdentifiers;
        }
    }
}
