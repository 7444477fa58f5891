using System;

namespace com.telbeno.common.log
{
    /// <summary>
    /// A class's logger, as LoggerFactory.getLogger returns it. The plain calls write to the
    /// cabinet log, the PLAYER_ calls to the player log, and BOTH_DEBUG to both.
    /// </summary>
    public interface ILog
    {
        void initialize(Type clazzType);

        void INFO(Enum category, params object[] data);
        void WARNING(Enum category, params object[] data);
        void ERROR(Enum category, params object[] data);
        void DEBUG(Enum category, params object[] data);
        void EXCEPTION(Enum category, Exception e, params object[] data);

        void PLAYER_INFO(Enum category, params object[] data);
        void PLAYER_WARNING(Enum category, params object[] data);
        void PLAYER_ERROR(Enum category, params object[] data);
        void PLAYER_DEBUG(Enum category, params object[] data);
        void PLAYER_EXCEPTION(Enum category, Exception e, params object[] data);

        void BOTH_DEBUG(Enum category, params object[] data);
    }
}
