using System.Collections.Generic;
using com.telbeno.cabinet.fsm;
using Program.Tests.Cabinet;
using UnityEngine;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Game
{
    /// <summary>
    /// The game side of the start beside the fixture's cabinet: GameTerminal on a GameObject as the
    /// player creates it, with no scene values (no screens, cameras or lobby UI), run for a few frames.
    /// </summary>
    public static class GameSide
    {
        public static GameTerminal Terminal { get; private set; }
        /// <summary>Exceptions the player loop logged while the terminal started, with their stacks.</summary>
        public static readonly List<string> StartErrors = new List<string>();
        public static GameState? StateAfterStart { get; private set; }

        public static GameTerminal Start()
        {
            if (Terminal != null) return Terminal;
            CabinetFixture.Start();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) lock (StartErrors) StartErrors.Add(message + "\n" + stack); };
            Application.logMessageReceivedThreaded += log;
            var go = new GameObject("GameTerminal");
            go.SetActive(false);
            Terminal = go.AddComponent<GameTerminal>();
            go.SetActive(true);
            CabinetFixture.RunUntil(() => Cab.gameFSM.transform.parent == go.transform && Cab.gameFSM.getCurrentState() != null);
            for (int i = 0; i < 3; i++) PlayerLoopDriver.Step();
            Application.logMessageReceivedThreaded -= log;
            StateAfterStart = Cab.gameFSM.getCurrentState()?.getState();
            // Parked in the state that needs no screens, so the cabinet's frames run whole.
            Idle();
            return Terminal;
        }

        public static void Idle()
        {
            Cab.gameFSM.transition(GameState.INVALID);
            Cab.gameModel.lobbyRequested = false;
        }
    }
}
