/*
 * Stores long-valued meters through IStorage: common meters under the COMMON path and per-game
 * meters under GAME/{game}/{gameId}. initialize must run first to set the storage. Writing a game
 * meter also records the game and id in an in-memory cache. hasGameMeter consults only that cache,
 * while getGames lists games and ids from storage instead.
 */
using System.Collections.Generic;
using com.telbeno.common.meters;
using com.telbeno.common.storage;

namespace com.telbeno.common.meters {
    public class CommonMeter : IMeterAPI {
        private IStorage storage;
        public const string COMMON_METERS = "COMMON";
        public const string GAMES_METERS = "GAME";
        /// <summary>
        /// Holds only games written through this instance since it was created, so games stored by
        /// earlier runs are absent until written again.
        /// </summary>
        private Dictionary<string, List<string>> currentGames = new Dictionary<string, List<string>>();

        public void initialize(IStorage storage) {
            this.storage = storage;
        }
        public void setMeterValue(SecureStorageKey meter, long value) {
            storage.set(COMMON_METERS, meter, value);
        }
        public long getMeterValue(SecureStorageKey meter) {
            return storage.get<long>(COMMON_METERS, meter);
        }
        public void incrementMeterValue(SecureStorageKey meter, long value) {
            storage.increment(COMMON_METERS, meter, value);
        }
        public long getGameMeter(string game, string gameId, SecureStorageKey meter) {
            // For game g and id 7 the storage path is GAME/g/7.
            return storage.get<long>(GAMES_METERS + "/" + game + "/" + gameId, meter);
        }
        public bool hasGameMeter(string game, string gameId) {
            return currentGames.ContainsKey(game) && currentGames[game].Contains(gameId);
        }
        public void setGameMeter(string game, string gameId, SecureStorageKey meter, long value) {
            storage.set(GAMES_METERS + "/" + game + "/" + gameId, meter, value);
            addGameToCacheIfdoesNotExist(game, gameId);
        }
        public void increaseGameMeter(string game, string gameId, SecureStorageKey meter, long value) {
            storage.increment(GAMES_METERS + "/" + game + "/" + gameId, meter, value);
            addGameToCacheIfdoesNotExist(game, gameId);
        }
        /// <summary>
        /// Skips pairs already cached, so an id is listed at most once under its game.
        /// </summary>
        private void addGameToCacheIfdoesNotExist(string game, string gameId) {
            if (!hasGameMeter(game, gameId)) {
                if (currentGames.ContainsKey(game)) {
                    currentGames[game].Add(gameId);
                } else {
                    currentGames[game] = new List<string>() {
                        gameId
                    };
                }
            }
        }
        //too heavy cpu and IO usage, do not use in runtime
        public Dictionary<string, List<string>> getGames() {
           // A game whose listing yields no ids gets no entry, since entries are created only
           // inside the inner loop.
           var games = new Dictionary<string, List<string>>();
           foreach (var game in storage.list(GAMES_METERS)) {
               foreach (var id in storage.list(GAMES_METERS + "/" + game)) {
                   if (!games.ContainsKey(game)) {
                       games[game] = new List<string>();
                   }
                   games[game].Add(id);
               }
           }

           return games;
        }

        public void clear() {
            
        }
        public void dispose() {
            
        }
        public void dropRequested() {
            
        }
    }
}
