// The stand-in's own driver of the player loop (not a Unity type): runs frames, MonoBehaviour messages, coroutines, Invokes and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoopDriver
    {
        class PendingInvoke
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
            public float repeatRate;
            public int frame;
        }

        // Game time each frame adds (before Time.timeScale), so runs are repeatable.
        public static float frameStep = 1f / 60f;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<Object> destroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool quitRequested;
        static bool initialized;

        // Raised once a frame, after Update and the coroutines, before LateUpdate: other stand-ins (tweens, Spine) run on it.
        public static event Action frameUpdate;

        // Raised once a frame after LateUpdate, where Unity renders, before the end-of-frame coroutines: the render pipeline stand-in runs on it.
        internal static event Action render;

        // True once Quit has run (after Application.Quit, at the end of that frame).
        public static bool hasQuit { get; private set; }

        // One frame: time advances, Start, FixedUpdate as due, Update, Invokes, coroutines, frameUpdate, LateUpdate, render,
        // end-of-frame coroutines, then the destruction asked for; a quit asked for ends the frame.
        public static void Step()
        {
            if (hasQuit) return;
            if (!initialized)
            {
                initialized = true;
                RunInitializeOnLoadMethods();
            }
            Time.Advance(frameStep);
            Input.NextFrame();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (SendMessage(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
            }
            while (Time.fixedTimeAccumulated + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTimeAccumulated += Time.fixedDeltaTime;
                ForEachBehaviour("FixedUpdate");
                RunCoroutines(c => c.waitingFor is WaitForFixedUpdate);
            }
            ForEachBehaviour("Update");
            RunInvokes();
            RunCoroutines(IsReady);
            if (frameUpdate != null)
                foreach (Action handler in frameUpdate.GetInvocationList())
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            ForEachBehaviour("LateUpdate");
            render?.Invoke();
            RunCoroutines(c => c.waitingFor is WaitForEndOfFrame);
            // Objects passed to Destroy are torn down only here, after rendering and the
            // end-of-frame coroutines; Unity destroys them after the current Update loop and
            // before rendering.
            Object[] doomed = destroys.ToArray();
            destroys.Clear();
            foreach (Object d in doomed)
                if (d) d.DestroyNow();
            if (quitRequested) Quit();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !hasQuit; i++) Step();
        }

        // The end of the player: OnApplicationQuit on every live script, Application.quitting, then every object is destroyed.
        public static void Quit()
        {
            if (hasQuit) return;
            hasQuit = true;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b) SendMessage(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            DestroyAll();
        }

        // For tests: every object is destroyed, time starts again from zero and the player may run again.
        public static void Reset()
        {
            DestroyAll();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            behaviours.Clear();
            quitRequested = false;
            initialized = false;
            hasQuit = false;
            Time.Restart();
        }

        // The static methods marked [RuntimeInitializeOnLoadMethod] in the assemblies built on this one.
        static void RunInitializeOnLoadMethods()
        {
            string self = typeof(PlayerLoopDriver).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == self)) continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Each marked static method runs here at the first Step, whatever load
                        // type its attribute names; Unity runs each at the point of loading that
                        // its RuntimeInitializeLoadType picks.
                        if (!method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) || method.ContainsGenericParameters) continue;
                        try
                        {
                            method.Invoke(null, null);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                    }
            }
        }

        static void DestroyAll()
        {
            Object[] all;
            lock (Object.live) all = Object.live.ToArray();
            foreach (GameObject g in all.OfType<GameObject>().Where(g => g.transform.parent == null))
                if (g) g.DestroyNow();
            foreach (Object o in all)
                if (o) o.DestroyNow();
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        internal static void Register(MonoBehaviour b)
        {
            behaviours.Add(b);
        }

        internal static void Unregister(MonoBehaviour b)
        {
            behaviours.Remove(b);
        }

        internal static void ScheduleDestroy(Object target)
        {
            destroys.Add(target);
        }

        static void ForEachBehaviour(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) SendMessage(b, message);
        }

        // A method of the type or its bases by name, public or not, as Unity finds its messages; the form without a parameter first.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                methods[(type, name)] = found;
                return found;
            }
        }

        // Calls a message on a script if it has it; an exception thrown is logged, as Unity does.
        internal static object SendMessage(MonoBehaviour target, string message, object value = null)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            invokes.Add(new PendingInvoke { owner = owner, methodName = methodName, time = Time.time + time, repeatRate = repeatRate, frame = Time.frameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (methodName == null || i.methodName == methodName));
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (i.time > Time.time || i.frame >= Time.frameCount || !invokes.Contains(i)) continue;
                if (i.repeatRate > 0f) i.time += i.repeatRate;
                else invokes.Remove(i);
                // A method name the owner lacks is passed over without a word here, whereas Unity
                // logs an error that the invoked method couldn't be called.
                if (i.owner) SendMessage(i.owner, i.methodName);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && which(c)) Stop(c);
        }

        static void Stop(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            if (c.child != null) Stop(c.child);
        }

        // Runs the coroutine to its next yield and notes what it waits for.
        static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.done) return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object current = c.routine.Current;
                c.waitingFor = current;
                c.yieldFrame = Time.frameCount;
                c.child = null;
                if (current is WaitForSeconds w)
                {
                    c.resumeAt = Time.time + w.seconds;
                }
                else if (current is Coroutine other)
                {
                    if (other.done) continue;
                    other.waiters.Add(c);
                }
                else if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    var child = new Coroutine { owner = c.owner, routine = nested };
                    coroutines.Add(child);
                    Advance(child);
                    if (child.done) continue;
                    c.child = child;
                    c.waitingFor = child;
                    child.waiters.Add(c);
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine waiter in c.waiters.ToArray())
                if (!waiter.done && waiter.waitingFor == c) Advance(waiter);
        }

        // Whether a coroutine waiting in the Update phase may go on this frame.
        static bool IsReady(Coroutine c)
        {
            if (c.yieldFrame >= Time.frameCount) return false;
            switch (c.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case WaitForEndOfFrame _: return false;
                case WaitForFixedUpdate _: return false;
                case Coroutine _: return false;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case YieldInstruction y: return !y.IsWaiting();
                default: return true;
            }
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    Stop(c);
                    continue;
                }
                bool isReady;
                try
                {
                    isReady = ready(c);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    continue;
                }
                if (isReady) Advance(c);
            }
        }
    }
}
