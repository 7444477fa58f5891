using System;
using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// One game of the lobby: its title, the scenes that make it up (the first is the main scene),
    /// the loader scene shown meanwhile, and its demo videos by icon mode.
    /// </summary>
    [CreateAssetMenu(fileName = "LobbyGameData", menuName = "Data/Lobby/Game Data")]
    public class LobbyGameData : ScriptableObject
    {
        [Serializable]
        public class LobbyGameVideo
        {
            public string mode;
            public string path;
        }

        public string gameTitle;
        /// <summary>The game's tag, the name its GameServerData goes by; tells two entries apart.</summary>
        public string gameTag;
        public GameObject loadingScreenPrefab;
        public float startDelay;
        public float endDelay;
        public LobbyGameVideo[] videos;

        [SerializeField] private string[] scenesToLoad = new string[0];
        [SerializeField] private string loaderSceneName;
        [SerializeField] private string lobbyVideoPath;
        /// <summary>
        /// The oldest application version the game is offered at; empty offers it at every version.
        /// </summary>
        [SerializeField] private string availableAtVersion;

        public string[] ScenesToLoad => scenesToLoad;
        public string LoaderSceneName => loaderSceneName;
        public string LobbyVideoPath => lobbyVideoPath;

        public bool AvailableAtVersion
        {
            get
            {
                if (string.IsNullOrEmpty(availableAtVersion))
                {
                    return true;
                }
                return Version.TryParse(Application.version, out Version current)
                    && Version.TryParse(availableAtVersion, out Version required)
                    && current >= required;
            }
        }

        /// <summary>
        /// The path of the demo video for the icon mode (e.g. "LOW", "HIGH"), or the lobby video
        /// when the game has none for that mode.
        /// </summary>
        public string getVideoPath(string mode)
        {
            if (videos != null)
            {
                foreach (LobbyGameVideo video in videos)
                {
                    if (video != null && string.Equals(video.mode, mode, StringComparison.OrdinalIgnoreCase))
                    {
                        return video.path;
                    }
                }
            }
            return lobbyVideoPath;
        }
    }
}
