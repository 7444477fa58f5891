/*
 * Holds the lobby's game list and a wrap-around cursor that hands out an initial six-game window
 * and then two-game steps to either side for paged display. SetupNewGameData keeps only games
 * listed in the terminal's lobby ordering. It skips updates whose tags match the current list;
 * otherwise it stores the list, resets the cursor and raises onGamesListUpdated. GetInitialGames
 * fills the window from the cursor. GetNextGames and GetPreviousGames then shift it by two,
 * sharing currentPosition and directionPositive so each knows which edge the cursor sits beyond.
 */
using System.Collections.Generic;
using com.telbeno.common.log;
using UnityEngine;
using System;
using System.Linq;

namespace Lobby
{
    public class LobbyGamesHandler : MonoBehaviour
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(LobbyGamesHandler));
        /// <summary>
        /// Raised with the stored list itself, not a copy, whenever the list is replaced and the
        /// cursor reset.
        /// </summary>
        public Action<List<LobbyGameData>> onGamesListUpdated;

        /// <summary>
        /// Returns the live reference; SetupNewGameData swaps in a new list instead of changing
        /// this one.
        /// </summary>
        public List<LobbyGameData> GetCurrentGameData => games;

        public List<LobbyGameData> games = new List<LobbyGameData>();

        /// <summary>
        /// Index in games of the next game to hand out; wraps to 0 past the end and to Count - 1
        /// below 0.
        /// </summary>
        private int currentPosition = 0;
        /// <summary>
        /// True when currentPosition sits one past the right edge of the visible window, false when
        /// it sits one before the left edge.
        /// </summary>
        private bool directionPositive = true;

        private const int MAX_GAMES_DISPLAYED = 6;
        /// <summary>
        /// Games returned per paging step, matching the two entries the paginated container reads
        /// per move.
        /// </summary>
        private const int ALLOWED_GAMES_PER_PAGINATION = 2;

        /// <summary>
        /// Replaces the list without filtering or comparing, resets the cursor and always raises
        /// the event.
        /// </summary>
        public void SetupNewGameDataMocked(LobbyGameData[] newGamesData)
        {
            games = new List<LobbyGameData>(newGamesData);
            this.currentPosition = 0;
            directionPositive = true;
            onGamesListUpdated?.Invoke(games);
        }

        /// <summary>
        /// Atualiza os jogos do lobby, sem necessariamente atualizar as paginas visiveis
        /// </summary>
        /// <param name="newGamesData"></param>
        public void SetupNewGameData(LobbyGameData[] newGamesData)
        {
            List<LobbyGameData> receivedGames = new List<LobbyGameData>(newGamesData);

            List<LobbyGameData> filteredGames = new List<LobbyGameData>();

            // Games are kept in the order received when their gameTitle equals a title in
            // lobby_ordering; with lobbyInfo or its ordering null nothing is kept, so an empty
            // list is stored.
            if (GameTerminal.Instance.lobbyInfo != null && GameTerminal.Instance.lobbyInfo.lobby_ordering != null)
            {
                for(int i = 0; i < receivedGames.Count; i++)
                {
                    var matchFound = GameTerminal.Instance.lobbyInfo.lobby_ordering?.FirstOrDefault(g => g.title == receivedGames[i].gameTitle);
                    if(matchFound != null)
                    {
                        filteredGames.Add(receivedGames[i]);
                    }
                }
            }
            
            // Não muda os jogos se forem os mesmos
            if (filteredGames.Count == games.Count)
            {
                // Returns early only if every gameTag matches the current list at the same index;
                // with both lists empty the loop never runs, so the empty list is still stored and
                // the event raised.
                for (int i = 0; i < filteredGames.Count; i++)
                {
                    if (!filteredGames[i].gameTag.Equals(games[i].gameTag))
                    {
                        break; // Lobby precisa de update
                    }

                    //               Verifica se é o ultimo da lista
                    if (i >= filteredGames.Count - 1)
                    {
                        // Reached on the last index after all tags matched, leaving cursor and
                        // display untouched.
                        return;
                    }
                }
            }

            games = filteredGames;

            // A new list invalidates the old window, so the cursor restarts at the first game
            // facing right.
            this.currentPosition = 0;
            directionPositive = true;

            onGamesListUpdated?.Invoke(games);
        }

        public List<LobbyGameData> GetInitialGames()
        {
            // With six or fewer games the whole list is returned as is, null or empty included,
            // and the cursor is left alone.
            if (games == null || games.Count <= MAX_GAMES_DISPLAYED)
            {
                return games;
            }

            // Reads from the current cursor without resetting it; after SetupNewGameData that is
            // 0, so with 10 games this returns indexes 0–5 and leaves currentPosition at 6.
            directionPositive = true;

            List<LobbyGameData> returnList = new List<LobbyGameData>();

            while (returnList.Count < MAX_GAMES_DISPLAYED)
            {
                returnList.Add(games[currentPosition]);
                currentPosition++;
                if (currentPosition >= games.Count)
                {
                    currentPosition = 0;
                }
            }

            return returnList;
        }

        public List<LobbyGameData> GetNextGames()
        {
            if (games == null || games.Count == 0)
            {
                return null;
            }

            // Up to six games fit without paging, so the full list is returned unchanged.
            if (games.Count <= MAX_GAMES_DISPLAYED)
            {
                return games;
            }

            List<LobbyGameData> returnList = new List<LobbyGameData>();
            
            // After a previous step the cursor sits one before the left edge; seven advances
            // (window of six plus one) move it one past the right edge. With 10 games and window
            // 0–5 the cursor goes from 9 to 6.
            if (!directionPositive)
            {
                for(int i = MAX_GAMES_DISPLAYED; i >= 0; i--)
                {
                    currentPosition++;
                    if (currentPosition >= games.Count)
                    {
                        currentPosition = 0;
                    }
                }
            }

            // Takes two games moving right: cursor 6 yields games 6 and 7 and leaves the cursor at
            // 8, the window now being 2–7.
            while(returnList.Count < ALLOWED_GAMES_PER_PAGINATION)
            {
                returnList.Add(games[currentPosition]);
                currentPosition++;
                if (currentPosition >= games.Count)
                {
                    currentPosition = 0;
                }
            }

            directionPositive = true;

            return returnList;
        }

        public List<LobbyGameData> GetPreviousGames()
        {
            if (games == null || games.Count == 0)
            {
                return null;
            }

            if (games.Count <= MAX_GAMES_DISPLAYED)
            {
                return games;
            }

            List<LobbyGameData> returnList = new List<LobbyGameData>();

            // Seven steps back move the cursor from one past the right edge to one before the
            // left; window 2–7 takes it from 8 to 1.
            if (directionPositive)
            {
                for (int i = MAX_GAMES_DISPLAYED; i >= 0; i--)
                {
                    currentPosition--;
                    if (currentPosition < 0)
                    {
                        currentPosition = games.Count - 1;
                    }
                }
            }

            // Collects leftward, so from cursor 1 it takes games 1 and 0 and wraps the cursor to
            // 9.
            while (returnList.Count < ALLOWED_GAMES_PER_PAGINATION)
            {
                returnList.Add(games[currentPosition]);
                currentPosition--;
                if (currentPosition < 0)
                {
                    currentPosition = games.Count - 1;
                }
            }

            // Restores left-to-right order, giving games 0 then 1 in the example.
            returnList.Reverse();

            directionPositive = false;

            return returnList;
        }
    }
}
