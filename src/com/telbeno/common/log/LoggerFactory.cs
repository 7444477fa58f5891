/*
 * Creates a HydraLogger for a type and keeps the log directory and current file names that
 * HydraLogger sets when it opens files.
 */
using System;
using com.telbeno.common.log;
namespace com.telbeno.common.log
{
    public class LoggerFactory
    {
        public static string logDirectory;
        public static string currentLogFileName;
        public static string currentPlayerLogFilename;

        public static ILog getLogger(Type clazzType)
        {
            ILog logger = new HydraLogger();
            logger.initialize(clazzType);
            return logger;
        }

        public static void stopLogging()
        {
        }
    }

}
