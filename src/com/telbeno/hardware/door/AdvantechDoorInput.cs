/*
 * Supplies BaseDoorInput with the intrusion bits read from libdpci. Convert.ToByte throws
 * OverflowException if the native value is outside 0 to 255.
 */
using System;
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.door
{
    public class AdvantechDoorInput : BaseDoorInput
    {
        [DllImport("libdpci.dll", EntryPoint = "dpci_id_intrusionstatus")]
        private static extern int dpci_id_intrusionstatus();

        public override byte readIntrusionPorts()
        {
            return Convert.ToByte(dpci_id_intrusionstatus());
        }
    }
}
