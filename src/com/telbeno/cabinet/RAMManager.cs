/*
 * Wraps one storage object shared by an AuditLog and the supplied meter API. initialize must run
 * first: it hands the storage to a new AuditLog and to the meter API, bumps CHECKSUM_REBOOT_COUNT,
 * and then sets the initialized flag. The other members forward to one of those two objects.
 */
using com.telbeno.cabinet.log;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.model;
using com.telbeno.common.storage;
using System.Collections.Generic;

namespace com.telbeno.cabinet {
    /// <summary>
    /// Front for secure storage: meters go to the meter API; events, plays, auth errors, vouchers
    /// and invalid checksums go to the audit log.
    /// </summary>
    public class RAMManager {
        private static readonly ILog logger = LoggerFactory.getLogger (typeof (RAMManager));

        private IStorage storage;
        /// <summary>
        /// Exposes the same meter API instance that the forwarding meter methods use.
        /// </summary>
        public IMeterAPI Meters => _meterAPI;
        private IMeterAPI _meterAPI;

        AuditLog auditLog;

        bool initialized = false;

        /// <summary>
        /// Each call counts one reboot on CHECKSUM_REBOOT_COUNT. The flag is set last, so
        /// auditLogEvent drops events until every step here has run. Other members have no such
        /// guard and need initialize to have been called.
        /// </summary>
        public void initialize (IStorage storage, IMeterAPI meterAPI) {
            this.storage = storage;
            _meterAPI = meterAPI;
            auditLog = new AuditLog ();
            auditLog.initialize (this.storage);
            meterAPI.initialize (this.storage);
            _meterAPI.incrementMeterValue (SecureStorageKey.CHECKSUM_REBOOT_COUNT,1);
            initialized = true;
        }

		public void incrementMeterValue(SecureStorageKey meter, long increment = 1)
		{
			_meterAPI.incrementMeterValue(meter, increment);
		}

        public long getMeterValue(SecureStorageKey meter)
        {
			return _meterAPI.getMeterValue(meter);
        }

        public void setGameMeter(string game, string gameId, SecureStorageKey meter, long value)
        {
            _meterAPI.setGameMeter(game, gameId, meter, value);
        }

        public long getGameMeter(string game, string gameId, SecureStorageKey meter)
        {
            return _meterAPI.getGameMeter(game, gameId, meter);
        }

        public void clearMeters () {
            _meterAPI.clear();
        }

        /// <summary>
        /// Events logged before initialize has completed are dropped rather than failing.
        /// </summary>
        public void auditLogEvent (EventLog log) {
            if (!initialized) return;
            auditLog.auditLogEvent(log);
        }

        public List<EventLog> listEventLogs (EventLog.LogType logType) {
            return auditLog.listEventLogs(logType);
        }

        public void auditLogPlay(GameRecallLog log)
        {
            auditLog.auditLogPlay(log);
        }

        public List<GameRecallLog> listPlayLogs()
        {
            return auditLog.listPlayLogs();
        }

        public void auditLogAuthError(string reason) {
            auditLog.auditLogAuthError(reason);
        }

        public void auditLogVoucher(TicketInfo ticket)
        {
            auditLog.auditLogVoucher(ticket);
        }

        public List<TicketInfo> listVoucherLogs()
        {
            return auditLog.listVoucherLogs();
        }

        public void auditLogInvalidChecksum(InvalidChecksumError error)
        {
            auditLog.auditLogInvalidChecksum(error);
        }

        /// <summary>
        /// Only meters are reset; audit log entries stay in storage.
        /// </summary>
        public void clear () {
            logger.DEBUG (LogCategory.RAM, "RESETING RAM");
            this.clearMeters();
        }
    }
}
