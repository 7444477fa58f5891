/*
 * Static registry through which cabinet code reaches its shared services: persistence, hardware,
 * models, state machines, event managers, network and status. Most are created when the class is
 * first used. FSM, gameFSM, network, networkPoll and networkCallbacks have no initializer, so they
 * stay null until assigned.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.persistence;

namespace com.telbeno.cabinet
{
    public class Cabinet
    {
        public static IPersister persister = new RegistryPersister();
        public static CabinetHAL HAL = new CabinetHAL();
        public static RAMManager ramManager = new RAMManager();
        public static CabinetModel model = new CabinetModel();
        public static GameModel gameModel = new GameModel();
        public static HardwareControl hardwareControl = new HardwareControl();
        public static CabinetFSM FSM;
        public static GameFSM gameFSM;
        public static GameEventManager gameEvents = new GameEventManager();
        public static IOEventManager ioEvents = new CabinetIOEventManager();
        public static CabinetNetwork network;
        public static CabinetLongPoll networkPoll;
        public static CabinetNetworkCallbacks networkCallbacks;
        public static CabinetEventLog        eventLogs   = new CabinetEventLog();
        public static CabinetStatus status = new CabinetStatus();
    }
}
