/*
 * Bridges a mock battery to the hardware simulator. On initialize, when the cabinet's battery is
 * exactly a MockBattery, it sends each battery's status to the simulator as OK or LOW. A
 * battery_status command then updates the mock and dispatches BATTERY_STATUS_CHANGED. Any other
 * command, or one arriving when no mock battery was found, goes to the base class.
 */
using com.telbeno.common.battery;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.cabinet.game_simulator {
    public class CabinetEventSimulator : EventSimulator {
        MockBattery bat;

        public override void initialize(IOEventManager eventManager, object config) {
            base.initialize(eventManager, config);

            if (Cabinet.HAL.battery.GetType() == typeof(MockBattery)) {
                bat = Cabinet.HAL.battery as MockBattery;
                for (int i = 0; i < bat.getBatteryCount(); i++) {
                    HardwareSimulatorBridge.instance.sendCommand(deviceName, "set_battery_status", i.ToString(), bat.getBatteryStatus(i) == com.telbeno.common.battery.BatteryStatus.CORRECT ? "OK" : "LOW");
                }
            }
        }
        
        protected override void onReceiveCommand(string[] command) {
            if (command[0] == "battery_status" && null != bat) {
                BatteryStatusChangeEvent evt = new BatteryStatusChangeEvent();
                // Example: {battery_status, 1, true} sets battery 1 to CORRECT; a malformed number
                // or boolean makes Convert throw.
                evt.batteryNumber = System.Convert.ToInt32(command[1]);
                evt.status = System.Convert.ToBoolean(command[2]) ? com.telbeno.common.model.BatteryStatus.CORRECT : com.telbeno.common.model.BatteryStatus.LOW;
                bat.setStatus(evt.batteryNumber, evt.status);

                Cabinet.ioEvents.dispatch(IOEventType.BATTERY_STATUS_CHANGED, evt);
            }
            else {
                base.onReceiveCommand(command);
            }
        }
    }
}
