using UnityEngine;

namespace Lobby
{
    /// <summary>
    /// The games the lobby knows, in display order.
    /// </summary>
    [CreateAssetMenu(fileName = "LobbySettings", menuName = "Data/Lobby/Settings")]
    public class LobbySettings : ScriptableObject
    {
        public LobbyGameData[] Games = new LobbyGameData[0];
    }
}
