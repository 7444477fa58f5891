/*
 * Bill acceptor contract: reports status and firmware versions, accepts, returns or holds an
 * escrowed bill, switches acceptance on or off and states barcode support.
 */
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;

namespace com.telbeno.common.billacceptor {

    public interface IBillAcceptor : HALSerialInterface {

        bool isEnabled { get; } 

        string getVersion();

        string getBootVersion();

        BillAcceptorStatus status();

        void acceptEscrow();
        void returnBill();

        void holdBill();

        void enable(bool value);
        
        bool isBarcodeSupported { get; }
    }

}
