/*
 * App-wide helpers: picking a random enum value, reading command-line arguments and running an
 * action on the main thread's synchronization context captured at startup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace com.telbeno.utils
{
    public static class AppUtils
    {
        private static System.Random rand = new System.Random();
        public static T getRandomEnumValue<T>()
        {
            var values = Enum.GetValues(typeof(T));
            // Next's upper bound is exclusive, so every declared value can be chosen.
            return (T)(values.GetValue(rand.Next(0,values.Length)));
        }

        public static string getCommandLineArgumentValue(string arg) 
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++) {
                // Returns the token after the first match that has one; null when the argument is
                // absent or only appears last.
                if (args[i] == arg && i < args.Length - 1)
                    return args[i + 1];
            }
            return null;
        }

        public static bool checkCommandLineArgumentPresence(string arg) {
            return Environment.GetCommandLineArgs().Contains(arg);
        }

        private static SynchronizationContext capturedMainContext;

        [RuntimeInitializeOnLoadMethod]
        private static void captureMainContext()
        {
            capturedMainContext = SynchronizationContext.Current;
        }

        public static void ExecuteInMainContext(Action action)
        {
            var mainThreadContext = capturedMainContext ?? SynchronizationContext.Current;
            if (mainThreadContext != null) 
            {
                // Send blocks the caller until the action has run on the captured context; with no
                // context the action goes to the thread pool and this method returns at once.
                mainThreadContext.Send(_ => 
                {
                    action();
                }, null);
            } 
            else
            {
                Task.Factory.StartNew(action);
            }
        }
    }
}
