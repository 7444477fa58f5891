// Stand-in for the Unity player's part, no more: creates the start objects on GameObjects, as the
// first scene would (with the serialized field values Data/Scene/<Type>.json gives them), runs the
// player loop frame after frame, turns keys typed on standard input into Input key presses, and on
// end of input (or Application.Quit) calls OnApplicationQuit. With --checksum <folder> it writes the
// install's checksum file instead, as the build process does.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>The start objects, by type name, in the order the first scene creates them.</summary>
        static readonly string[] startObjects = { "com.telbeno.cabinet.CabinetMain", "GameTerminal" };

        static readonly ConcurrentQueue<char> typed = new ConcurrentQueue<char>();
        static volatile bool inputEnded;

        public static int Main(string[] args)
        {
            // The build's last step (Player.csproj): the install's checksum file over the given folder.
            if (args.Length == 2 && args[0] == "--checksum")
            {
                com.telbeno.common.utils.HashUtils.createChecksumFile(args[1], null);
                return 0;
            }
            var assembly = System.Reflection.Assembly.Load("Assembly-CSharp");
            foreach (var name in startObjects)
            {
                var type = assembly.GetType(name);
                if (type == null) continue;
                // The scene's serialized values reach the object before its Awake, as in Unity.
                var go = new GameObject(type.Name);
                go.SetActive(false);
                var component = go.AddComponent(type);
                string values = System.IO.Path.Combine(Application.dataPath, "Scene", type.Name + ".json");
                if (System.IO.File.Exists(values))
                    Newtonsoft.Json.JsonConvert.PopulateObject(System.IO.File.ReadAllText(values), component);
                go.SetActive(true);
            }

            new Thread(ReadInput) { IsBackground = true }.Start();

            KeyCode held = KeyCode.None;
            while (!PlayerLoopDriver.hasQuit)
            {
                if (held != KeyCode.None)
                {
                    Input.ReleaseKey(held);
                    held = KeyCode.None;
                }
                else if (typed.TryDequeue(out var c) && (held = ToKey(c)) != KeyCode.None)
                {
                    Input.PressKey(held);
                }
                else if (inputEnded && typed.IsEmpty)
                {
                    PlayerLoopDriver.Quit();
                    break;
                }
                PlayerLoopDriver.Step();
                Thread.Sleep((int)(PlayerLoopDriver.frameStep * 1000));
            }
            return 0;
        }

        static void ReadInput()
        {
            int c;
            while ((c = Console.In.Read()) >= 0)
                typed.Enqueue((char)c);
            inputEnded = true;
        }

        static KeyCode ToKey(char c)
        {
            switch (c)
            {
                case '\n': return KeyCode.Return;
                case ' ': return KeyCode.Space;
                case '\b': return KeyCode.Backspace;
            }
            if (char.IsDigit(c) || char.IsLetter(c))
            {
                var key = (KeyCode)char.ToLowerInvariant(c);
                return Enum.IsDefined(typeof(KeyCode), key) ? key : KeyCode.None;
            }
            return KeyCode.None;
        }
    }
}
