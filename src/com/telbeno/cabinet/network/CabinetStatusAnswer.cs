/*
 * Captures the cabinet's device status from a CabinetHAL into flat properties: printer and
 * bill-validator text, door flags, battery flags and a timestamp. fillData reads every device
 * through the hal on each call.
 */
using System;
using com.telbeno.common.battery;
using com.telbeno.common.io;
using com.telbeno.common.model;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet.network {
    public class CabinetStatusAnswer : Jsonable {
        public string printer_status { get; set; }
        public string bv_status { get; set; }
        public int main_door_status { get; set; }
        public int belly_door_status { get; set; }
        public int drop_door_status { get; set; }
        public int cashbox_door_status { get; set; }
        public int logic_door_status { get; set; }
        public int battery_1_low { get; set; }
        public int battery_2_low { get; set; }
        public long create_timestamp { get; set; }

        public void fillData(CabinetHAL hal, bool updateTimestamp = true)
        {
            TicketPrinterStatus printerStatus = hal.ticketprinter.status();
            // Empty string means no soft or hard error; otherwise the property holds the status
            // enum's name.
            printer_status = TicketPrinterStatusUtils.isSoftOrHardError(printerStatus) ? printerStatus.ToString() : "";

            BillAcceptorStatus bvStatus = hal.billacceptor.status();
            bv_status = BillAcceptorStatusUtils.isError(bvStatus) ? bvStatus.ToString() : "";

            main_door_status = hal.doors.isOpen(DoorType.MAIN) ? 1 : 0;
            logic_door_status = hal.doors.isOpen(DoorType.LOGIC) ? 1 : 0;
            cashbox_door_status = hal.doors.isOpen(DoorType.CASHBOX) ? 1 : 0;
            belly_door_status = hal.doors.isOpen(DoorType.BELLY) ? 1 : 0;

            // Not read from hardware; it is always 0 here, meaning not reported as open.
            drop_door_status = 0;

            // Battery indexes 0 and 1 feed battery_1_low and battery_2_low; 1 means LOW, any other
            // status gives 0.
            battery_1_low = hal.battery.getBatteryStatus(0) == com.telbeno.common.battery.BatteryStatus.LOW ? 1 : 0;
            battery_2_low = hal.battery.getBatteryStatus(1) == com.telbeno.common.battery.BatteryStatus.LOW ? 1 : 0;
            
            // Passing false leaves create_timestamp at its previous value, which is 0 on a new
            // object.
            if (updateTimestamp)
            {
                create_timestamp = new System.DateTimeOffset(hal.clock.getCurrentDatetime()).ToUnixTimeMilliseconds();
            }
        }
    }
}
