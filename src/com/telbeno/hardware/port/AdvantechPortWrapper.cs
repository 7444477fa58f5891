using System;
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.port
{
    /// <summary>
    /// INTERACTING WITH ADVANTECH CARD
    /// </summary>
    public class AdvantechPortWrapper
    {
        /* 
         * dpci_core_open initializes and configures the PIO driver. Applications must call dpci_core_open 
         * before making any other calls to the PIO driver.
         * NOTE: This function may be called several times. Each time it is called it will make sure the driver 
         * is running. Each call will reset all the configuration settings and terminate any running operation.
         */
        [DllImport("libdpci.dll")]
        public static extern int dpci_core_open();

        /*
         * Description     : read_port function read the digital input value from the port specified by "port_no"
         * Parameter   
         *      port_no         : port number
         *      pvalue          : digital input value
         * Return          : success/failure code
         */
        [DllImport("libdpci.dll")]
        public static unsafe extern int dpci_io_read_port(int port_no, byte* pvalue);

        /* 
         * Description      : dpci_io_numiports returns the number of available PIO input ports on the PIO device
         * Parameter
         *      irq_capable     : irq capable
         * Return           : the number of input ports
         */
        [DllImport("libdpci.dll")]
        public static extern int dpci_io_numiports(int irq_capable);

        /*
         * Description      : dpci_io_numoports returns the number of available output ports on the PIO device
         * Return           : number of available output ports
         */
        [DllImport("libdpci.dll")]
        public static extern int dpci_io_numoports();

        /*
         * Description      : write_port function write the digital output value to the port specified by "port_no"
         * Parameter   
         *      port_no         : port number
         *      value           : value to be written
         * Return           : success/failure code
         */
        [DllImport("libdpci.dll")]
        public static extern int dpci_io_write_port(int port_no, byte value);

        /*
         * Description      : dpci_id_intrusionstatus returns the value of the IO expansion card intrusion ports
         * Return           : a bitmask of states of the Intrusion pin on each of the IO expansion card ports
         */
        [DllImport("libdpci.dll")]
        public static extern int dpci_id_intrusionstatus();


        /// <summary>
        /// Any negative return is treated as a read failure.
        /// </summary>
        public static unsafe byte readByte(int port)
        {
            byte data = 0;
            if (dpci_io_read_port(port, &data) < 0)
            {
                throw new Exception("problem reading port " + port);
            }

            return data;
        }

        public static void writeByte(int port, byte b)
        {
            // Only -1 is treated as a failure; other negative codes pass silently.
            if (dpci_io_write_port(port, b) == -1)
            {
                throw new Exception("failing to write byte to port " + port);
            }
        }

        /// <summary>
        /// Port i is read into entry i. The old current state moves to previousState first, so
        /// callers can compare the two to detect a change.
        /// </summary>
        public static unsafe void updateInputPortsState(PortInfo[] inputPorts)
        {
            byte result=0;
            for (int i = 0; i < inputPorts.Length; i++)
            {
                dpci_io_read_port(i, &result);
                inputPorts[i].previousState = inputPorts[i].currentState;
                inputPorts[i].currentState = result;
            }
        }

       
        
    }
}
