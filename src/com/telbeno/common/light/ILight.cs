/*
 * Sends frames of GRB byte arrays to lights and switches them on or off.
 */
using com.telbeno.common.hal;

namespace com.telbeno.common.light {

    public interface ILight : HALInterface {

        int getSchema();
        

        void writeFrame(ref byte[][] grbValues);

        void setEnabled(bool enabled);
    }

}
