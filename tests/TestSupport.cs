using System;
using System.IO;
using System.Reflection;
using com.telbeno.cabinet.context;
using com.telbeno.common.log;

namespace Program.Tests
{
    /// <summary>The shared set-up of the tests: one log folder for the whole run, fresh temporary folders.</summary>
    public static class TestSupport
    {
        static readonly object gate = new object();

        /// <summary>
        /// The folder HydraLogger writes to. It is configured once per process, as the cabinet does
        /// at its start: by the cabinet's start where a run holds the cabinet's tests (they run
        /// first), else here.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                lock (gate)
                {
                    if (LoggerFactory.logDirectory == null)
                        HydraLogger.configure(NewFolder(), "test");
                    return LoggerFactory.logDirectory;
                }
            }
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A game's component added to a GameObject is the framework type it stands for there. The
        /// object is inactive, as a scene object before its game loads, and destroyed after.
        /// </summary>
        public static void AssertGameObjectTakesAs(Type component, Type frameworkBase)
        {
            var go = new UnityEngine.GameObject(component.Name);
            go.SetActive(false);
            try
            {
                UnityEngine.Component added = go.AddComponent(component);
                Xunit.Assert.IsAssignableFrom(frameworkBase, added);
                Xunit.Assert.Same(added, go.GetComponent(frameworkBase));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        /// <summary>
        /// A game's reel, started 3 above its stop, spins to the stop and calls its caller back
        /// within a few frames.
        /// </summary>
        public static void AssertReelSettlesOnItsStop<TReel>(Action<TReel, Action> startSpinning) where TReel : UnityEngine.Component
        {
            var reel = new UnityEngine.GameObject("reel").AddComponent<TReel>();
            reel.transform.localPosition = new UnityEngine.Vector3(0, 3, 0);
            UnityEngine.PlayerLoopDriver.Step();

            bool completed = false;
            startSpinning(reel, () => completed = true);
            for (int frame = 0; frame < 10 && !completed; frame++) UnityEngine.PlayerLoopDriver.Step();

            Xunit.Assert.True(completed);
            Xunit.Assert.Equal(0f, reel.transform.localPosition.y);
            UnityEngine.Object.DestroyImmediate(reel.gameObject);
        }

        /// <summary>Waits up to the timeout for the condition, polling it.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs tap on a hardware control of the test's own, swapped into the game terminal in a
        /// round in play, with context entered as a bonus enters it once its transition in ends.
        /// Tells whether the context is still held afterwards.
        /// </summary>
        public static bool ContextHeldAfter(ControlContext context, Action tap)
        {
            var controlField = typeof(GameTerminal).GetField("_hardwareControl", BindingFlags.Instance | BindingFlags.NonPublic);
            var terminalControl = GameTerminal.Instance.hardwareControl;
            var control = new HardwareControl();
            control.contextEnter(ControlContext.PLAYING);
            control.contextEnter(context, _ => { });
            controlField.SetValue(GameTerminal.Instance, control);
            try
            {
                tap();
                return control.containsAny(context);
            }
            finally
            {
                controlField.SetValue(GameTerminal.Instance, terminalControl);
            }
        }
    }
}
