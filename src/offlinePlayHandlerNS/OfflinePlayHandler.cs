/*
 * Serves dummy game plays for offline play. A coroutine loads one JSON ticket asset through
 * Addressables for each wager amount of the active game and caches it by denomination. Later,
 * GetRandomDummyTicket picks the asset for the current paytable's denomination and returns one
 * random play from it. As a side effect it stores that play's form ID and ticket ID. The coroutine
 * must finish before tickets are requested, or the lookup returns null.
 */
using com.telbeno.common.log;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace offlinePlayHandlerNS
{
    public class OfflinePlayHandler
    {
        protected static readonly ILog logger = LoggerFactory.getLogger(typeof(LocalTicketController));
        /// <summary>
        /// Maps a wager denomination to the ticket asset loaded for it. The assets are released
        /// through Addressables before each reload.
        /// </summary>
        private readonly Dictionary<int, TextAsset> cachedDummyTickets = new Dictionary<int, TextAsset>();
        private static OfflinePlayHandler instance;
        /// <summary>
        /// Created on first access and shared from then on.
        /// </summary>
        public static OfflinePlayHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new OfflinePlayHandler();
                }
                return instance;
            }
        }

        public string Game_Form_ID { get; private set; }
        public string Ticket_ID { get; private set; }

        private AbstractGameController gameController => Singleton<AbstractGameController>.Instance;

        /// <summary>
        /// Releases and clears every previously cached asset first, so a new game's wagers do not
        /// mix with the old ones. The ContainsKey check skips a wager amount that appears twice in
        /// the list.
        /// </summary>
        public IEnumerator CacheAllDummyTickets()
        {
            int[] wagers = Singleton<AbstractGameController>.Instance.WagerAmounts;
            string gameTag = PulltabsPlayer.Instance.ActiveGameData.GameTag;

            if (cachedDummyTickets.Count > 0)
            {
                foreach (TextAsset cachedDummyTicket in cachedDummyTickets.Values)
                {
                    Addressables.Release(cachedDummyTicket);
                }
                cachedDummyTickets.Clear();
            }

            foreach (int denomination in wagers)
            {
                if (!cachedDummyTickets.ContainsKey(denomination))
                {
                    // For example, game tag "X" and denomination 25 give
                    // "Assets/_HackData/Tickets/X/DummyTicket25.json".
                    string dummy_ticket_file = $"Assets/_HackData/Tickets/{gameTag}/DummyTicket{denomination}.json";
                    AsyncOperationHandle<TextAsset> handle = Addressables.LoadAssetAsync<TextAsset>(dummy_ticket_file);

                    // Yielding the handle suspends the coroutine until this load completes, so the
                    // assets load one after another.
                    yield return handle;

                    // A missing result is only logged. That denomination then has no entry, and
                    // GetRandomDummyTicket returns null for it.
                    if (handle.Result != null)
                    {
                        cachedDummyTickets.Add(denomination, handle.Result);
                        logger.PLAYER_DEBUG(LogCategory.OFFLINEPLAYHANDLER, $"DummyTicket loaded for denomination: {denomination}");
                    }
                    else
                    {
                        logger.PLAYER_DEBUG(LogCategory.OFFLINEPLAYHANDLER, $"DummyTicket not found for denomination: {denomination}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is cached for the current denomination. Otherwise it returns a
        /// random play from the cached asset as a JSON string.
        /// </summary>
        public string GetRandomDummyTicket()
        {
            int currentDenomination = gameController.CurrentPaytable.Denomination;

            if (cachedDummyTickets.TryGetValue(currentDenomination, out TextAsset textAsset) && textAsset != null)
            {
                return GetRandomGamePlay(textAsset.text);
            }
            else
            {
                logger.PLAYER_DEBUG(LogCategory.OFFLINEPLAYHANDLER, $"DummyTicket not loaded for denomination: {currentDenomination}");
                return null;
            }
        }

        private string GetRandomGamePlay(string json)
        {
            JsonNode node = JsonNode.Parse(json);

            // Each null-conditional step returns null when answer, its first element or plays is
            // missing, so a malformed file ends in the error branch below instead of throwing.
            JsonArray plays = node["answer"]?[0]?["plays"]?.AsArray();
            if (plays == null || plays.Count == 0)
            {
                logger.PLAYER_ERROR(LogCategory.OFFLINEPLAYHANDLER, "No dummy plays found");
                return null;
            }
            // Unity's integer Random.Range excludes its maximum, so with 4 plays the index is 0 to
            // 3.
            int randomIndex = Random.Range(0, plays.Count);
            JsonNode randomPlay = plays[randomIndex];

            // ToJsonString keeps the JSON form, so a string ID is stored with its surrounding
            // quotes.
            Game_Form_ID = node["answer"]?[0]?["form"]?.ToJsonString();
            // No null checks here, so every play needs a ticket object that has an id.
            Ticket_ID = randomPlay["ticket"]["id"].ToJsonString();

            return randomPlay.ToJsonString();
        }


    }
}
