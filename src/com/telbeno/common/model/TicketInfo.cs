/*
 * Describes a ticket to print, either through structured fields or as raw text lines with a type.
 */
using System;

namespace com.telbeno.common.model
{
    public class TicketInfo
    {
        public TicketType type;
        public TicketLayout layout;
        public int ticketNumber;
        public string location;
        public string address;
        public string machineAlias;
        public string charity;
        public string machineSerial;
        public long barcode;
        public int amountInCents;
        public DateTime timestamp;
        public bool reprint;
        public DateTime reprintTimestamp;
        public string voidAfter;

        public string[] lines;

        public TicketInfo()
        {
        }

        /// <summary>
        /// machineAlias comes before location in the parameters, though the fields are declared the
        /// other way round. lines, reprint and reprintTimestamp keep their defaults.
        /// </summary>
        public TicketInfo(TicketType type, TicketLayout layout, int ticketNumber, string machineAlias,
            string location, string address, string charity, string machineSerial, string voidAfter, long barcode,
            int _amountInCents,
            DateTime timestamp)
        {
            this.type = type;
            this.layout = layout;
            this.ticketNumber = ticketNumber;
            this.machineAlias = machineAlias;
            this.location = location;
            this.address = address;
            this.charity = charity;
            this.machineSerial = machineSerial;
            this.voidAfter = voidAfter;
            this.barcode = barcode;
            this.amountInCents = _amountInCents;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Sets only the type and lines; every structured field keeps its default.
        /// </summary>
        public TicketInfo(TicketType type, params string[] lines)
        {
            this.type = type;
            this.lines = lines;
        }
    }
}
