/*
 * Lets a tester rebuild the lobby's game list at runtime from the keyboard, to see how the lobby
 * lays out different numbers of games. Awake takes the game list from lobbySettings. Each frame,
 * Update checks the keys in a fixed order and runs only the first branch whose key went down. That
 * branch builds a new array and passes it to lobbyGamesHandler.SetupNewGameDataMocked. The array
 * starts at lobbyGames[0], and its size depends on the key pressed.
 */
using UnityEngine;

namespace Lobby
{
    public class MockedLobbyTester : MonoBehaviour
    {
        [SerializeField] private LobbyGamesHandler lobbyGamesHandler;
        [SerializeField] private LobbySettings lobbySettings;
        /// <summary>
        /// Replaced in Awake by lobbySettings.Games, so any value set in the inspector is not used
        /// at runtime.
        /// </summary>
        [SerializeField] private LobbyGameData[] lobbyGames;
        [Space]
        [SerializeField] private LobbyGameData[] mocked;
        
        private void Awake()
        {
            // Awake runs before the first Update, so every key branch below reads the list from
            // the settings asset.
            lobbyGames = lobbySettings.Games;
        }

        private void Update()
        {
            /* TESTA COM A QUANTIDADE REAL */
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // mocked gets an element-by-element copy of all games, while the call below hands
                // lobbyGames itself to the handler.
                mocked = new LobbyGameData[lobbyGames.Length];
                for (int i = 0; i < lobbyGames.Length; i++)
                {
                    mocked[i] = lobbyGames[i];
                }

                lobbyGamesHandler.SetupNewGameDataMocked(lobbyGames);
            }
            /* VARRE VARIOS GAMES */
            else if(Input.GetKeyDown(KeyCode.Alpha1))
            {
                // Empty list, to show the lobby with no games at all.
                mocked = new LobbyGameData[0];
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha2))
            {
                // Keys 2 to 7 send the first 1 to 6 games. Each key needs lobbyGames to hold at
                // least that many entries, or the indexing throws.
                mocked = new LobbyGameData[] { lobbyGames[0] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha3))
            {
                mocked = new LobbyGameData[] { lobbyGames[0], lobbyGames[1] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha4))
            {
                mocked = new LobbyGameData[] { lobbyGames[0], lobbyGames[1], lobbyGames[2] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha5))
            {
                mocked = new LobbyGameData[] { lobbyGames[0], lobbyGames[1], lobbyGames[2], lobbyGames[3] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha6))
            {
                mocked = new LobbyGameData[] { lobbyGames[0], lobbyGames[1], lobbyGames[2], lobbyGames[3], lobbyGames[4] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha7))
            {
                mocked = new LobbyGameData[] { lobbyGames[0], lobbyGames[1], lobbyGames[2], lobbyGames[3], lobbyGames[4], lobbyGames[5] };
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha8))
            {
                // Largest even count not above the total: 7 games gives 6, and 8 games gives 8.
                int quantity = lobbyGames.Length % 2 == 0 ? lobbyGames.Length : lobbyGames.Length - 1;
                
                mocked = new LobbyGameData[quantity];
                for (int i = 0; i < quantity; i++)
                {
                    mocked[i] = lobbyGames[i];
                }
                
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
            else if(Input.GetKeyDown(KeyCode.Alpha9))
            {
                // Largest odd count not above the total: 8 games gives 7, and 7 games gives 7.
                int quantity = lobbyGames.Length % 2 != 0 ? lobbyGames.Length : lobbyGames.Length - 1;
                
                mocked = new LobbyGameData[quantity];
                for (int i = 0; i < quantity; i++)
                {
                    mocked[i] = lobbyGames[i];
                }
                
                lobbyGamesHandler.SetupNewGameDataMocked(mocked);
            }
        }
    }
}
