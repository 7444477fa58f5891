/*
 * Keeps bounded audit trails in secure storage: events split by log type, plays, authentication
 * errors, vouchers and invalid-checksum errors. Each record is written with setCircular under a
 * group name, a key and a per-category limit; auth errors are stored as raw text and the rest as
 * JSON. The list methods read back with the same group, key and limit, then deserialize.
 * initialize must run first, because every other method uses the storage it sets. Events are also
 * scheduled for network sending.
 */
using System;
using System.Collections.Generic;
using com.telbeno.cabinet.log;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.model;
using com.telbeno.common.storage;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet
{
    public class AuditLog
    {
        private readonly static ILog logger = LoggerFactory.getLogger(typeof(AuditLog));

        /// <summary>
        /// Set by initialize; until then every audit call has no storage to use.
        /// </summary>
        private IStorage storage;

        /// <summary>
        /// Each limit is passed on both write and read of its category, so the two agree on size.
        /// </summary>
        private int AUDITLOG_EVENTS_LIMIT = 100;
        private int AUDITLOG_PLAYS_LIMIT = 25;
        private int AUDITLOG_AUTH_ERRORS_LIMIT = 25;
        private int AUDITLOG_VOUCHERS_LIMIT = 25;
        private int AUDITLOG_INVALIDCHECKSUM_LIMIT = 10;

        internal void initialize(IStorage storage)
        {
            logger.DEBUG(LogCategory.AUDIT, "INITIALIZING AUDITLOG");
            this.storage = storage;
        }

        /// <summary>
        /// Storage is written before the network send is scheduled, so the local record comes
        /// first.
        /// </summary>
        public void auditLogEvent(EventLog log)
        {
            //auditlog storage
            storage.setCircular("AUDIT/EVENT",
                                eventsStorageKeyFor(log.type),
                                JsonUtils.toJson(log),
                                AUDITLOG_EVENTS_LIMIT);

            //network eventlog storage
            EventLogSender.instance.scheduleToSend(log);
        }
        /// <summary>
        /// Six types have their own key. Any other type falls back to the shared AUDITLOG_EVENTS
        /// key, so listEventLogs returns those types together.
        /// </summary>
        private SecureStorageKey eventsStorageKeyFor(EventLog.LogType type)
        {
            switch (type)
            {
                case EventLog.LogType.CASH              : return SecureStorageKey.AUDITLOG_EVENTS_CASH            ;
                case EventLog.LogType.BILL_VALIDATOR    : return SecureStorageKey.AUDITLOG_EVENTS_BILL_VALIDATOR  ;
                case EventLog.LogType.SECURITY          : return SecureStorageKey.AUDITLOG_EVENTS_SECURITY        ;
                case EventLog.LogType.TICKET_PRINTER    : return SecureStorageKey.AUDITLOG_EVENTS_TICKET_PRINTER  ;
                case EventLog.LogType.VOUCHER           : return SecureStorageKey.AUDITLOG_EVENTS_VOUCHER         ;
                case EventLog.LogType.HARDWARE          : return SecureStorageKey.AUDITLOG_EVENTS_HARDWARE        ;
                default                                 : return SecureStorageKey.AUDITLOG_EVENTS;
            }
        }
        public List<EventLog> listEventLogs(EventLog.LogType type)
        {
            // Reads use the same key mapping as writes, so each type is listed from the bucket it
            // was written to.
            var circularList = storage.getAllCircular("AUDIT/EVENT", eventsStorageKeyFor(type), AUDITLOG_EVENTS_LIMIT);
            return toObjectList<EventLog>(circularList);
        }

        public void auditLogPlay(GameRecallLog log)
        {
            storage.setCircular("AUDIT/PLAY",
                                SecureStorageKey.AUDITLOG_PLAYS,
                                JsonUtils.toJson(log),
                                AUDITLOG_PLAYS_LIMIT);
        }

        public List<GameRecallLog> listPlayLogs()
        {
            var circularList = storage.getAllCircular("AUDIT/PLAY", SecureStorageKey.AUDITLOG_PLAYS, AUDITLOG_PLAYS_LIMIT);
            return toObjectList<GameRecallLog>(circularList);
        }

        /// <summary>
        /// Entries that fail to deserialize are logged and skipped, so the result can be shorter
        /// than the stored array. An empty array gives an empty list.
        /// </summary>
        private List<T> toObjectList<T>(string[] data)
        {
            List<T> list = new List<T>();
            foreach (var item in data)
            {
                try
                {
                    list.Add(JsonUtils.fromJson<T>(item));
                }
                catch (Exception)
                {
                    logger.ERROR(LogCategory.AUDIT, "Failed to parse event: " + item);
                }
            }

            return list;
        }

        public void auditLogAuthError(string reason)
        {
            // The reason is stored as plain text, not JSON; no list method here reads it back.
            storage.setCircular("AUDIT/AUTH",
                                SecureStorageKey.AUDITLOG_AUTH_ERRORS,
                                reason,
                                AUDITLOG_AUTH_ERRORS_LIMIT);
        }

        public void auditLogVoucher(TicketInfo ticket)
        {
            storage.setCircular("AUDIT/VOUCHER",
                                SecureStorageKey.AUDITLOG_VOUCHERS,
                                JsonUtils.toJson(ticket),
                                AUDITLOG_VOUCHERS_LIMIT);
        }

        public List<TicketInfo> listVoucherLogs()
        {
            var circularList = storage.getAllCircular("AUDIT/VOUCHER", SecureStorageKey.AUDITLOG_VOUCHERS, AUDITLOG_VOUCHERS_LIMIT);
            return toObjectList<TicketInfo>(circularList);
        }

        public void auditLogInvalidChecksum(InvalidChecksumError error)
        {
            // Uses the smallest limit of all categories, 10.
            storage.setCircular("AUDIT/INVALIDCHECKSUM",
                                SecureStorageKey.AUDITLOG_INVALIDCHECKSUM,
                                JsonUtils.toJson(error),
                                AUDITLOG_INVALIDCHECKSUM_LIMIT);
        }

        internal void clear()
        {
            logger.DEBUG(LogCategory.AUDIT, "CLEARING AUDITLOG STORAGE");
            // Clears the storage object passed to initialize as a whole.
            storage.clear();
        }
    }
}
