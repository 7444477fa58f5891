/*
 * Builds an editor-visible summary of a game definition received over the network. The constructor
 * reads the id, opened time, wager, version and payout. It then groups the input prize list into
 * ticket counts per win value, once for prizes without a bonus key and once for each distinct
 * bonus key. Next it counts, for each paying line of the logic paytable, the winners of input
 * prizes that reference that line by index, splitting plain from multiplied winners. Results live
 * in serialized fields so Unity keeps them, and every query method reads only those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using com.telbeno.cabinet.network;
using SlotsGame.SharedResources;

/// <summary>
///     A helper class for viewing game data easily in the Unity Editor.
/// Parses a game definition into flare ticket values for the base game and each bonus feature,
/// and into paytable elements with their winner counts.
/// </summary>
[Serializable]
public class PaytableSplitValues
{
    /// <summary>
    /// Ticket totals for one feature; an empty featureKey means the base game, any other key is a
    /// bonus feature.
    /// </summary>
    [Serializable]
    public class SplitFlareValues
    {
        public string featureKey;
        public SplitTicketValues[] ticketValues;
        /// <summary>
        /// Sums amount over every entry; e.g. {3 × 500} and {10 × 100} give 13.
        /// </summary>
        public int TotalTickets
        {
            get
            {
                int total = 0;
                for(int i =0;i< ticketValues.Length;i++)
                {
                    total += ticketValues[i].amount;
                }
                return total;
            }
        }
    }

    [Serializable]
    public class SplitTicketValues
    {
        /// <summary>
        /// amount is how many tickets pay value; within one feature each value appears once,
        /// because ParseFlares merges equal values.
        /// </summary>
        public int amount;
        public int value;
    }

    [SerializeField] private string id;
    [SerializeField] private float payout;
    [SerializeField] private int denomination;
    [SerializeField] private string serialNumber;
    [SerializeField] private SplitFlareValues splitFlareValues;
    [SerializeField] private string openedTimeSerialized;
    [SerializeField] private SplitFlareValues[] bonusFlareValues;
    [SerializeField] private PaytableElement[] elements;
    [SerializeField] private float wildMultiplier;

    /// <summary>
    /// Has no SerializeField, so after Unity restores the object it holds the default DateTime
    /// (year 1). OpenedTime detects this and falls back to openedTimeSerialized.
    /// </summary>
    private DateTime openedTimeRaw;

    public PaytableElement[] Elements { get { return elements; } }
    public float Payout { get { return payout; } }
    public float WildMultiplier { get { return wildMultiplier; } }
    public int Denomination { get { return denomination; } }
    public string SerialNumber { get { return serialNumber; } }
    public string FormId { get { return id; } }
    public SplitFlareValues Flares { get { return splitFlareValues; } }
    public SplitFlareValues[] BonusFlares { get { return bonusFlareValues; } }

    /// <summary>
    /// Adds the base feature's ticket count to every bonus feature's count.
    /// </summary>
    public int TotalFlareTickets
    {
        get
        {
            int tickets = splitFlareValues.TotalTickets;
            for (int i = 0; i < bonusFlareValues.Length; i++)
            {
                tickets += bonusFlareValues[i].TotalTickets;
            }
            return tickets;
        }
    }

    /// <summary>
    /// Merges base and bonus tickets by value into new objects, so adding bonus amounts never
    /// changes splitFlareValues. E.g. base {5 × 100} with bonus {2 × 100, 1 × 1000} gives {1 ×
    /// 1000, 7 × 100}.
    /// </summary>
    public SplitTicketValues[] TotalSplitTicketValues
    {
        get
        {
            List<SplitTicketValues> values = new List<SplitTicketValues>();
            for (int i = 0; i < splitFlareValues.ticketValues.Length; i++)
            {
                values.Add(new SplitTicketValues()
                {
                    amount = splitFlareValues.ticketValues[i].amount,
                    value = splitFlareValues.ticketValues[i].value
                });
            }

            for (int i = 0; i < bonusFlareValues.Length; i++)
            {
                for (int j = 0; j < bonusFlareValues[i].ticketValues.Length; j++)
                {
                    SplitTicketValues ticket = bonusFlareValues[i].ticketValues[j];
                    SplitTicketValues match = values.FirstOrDefault(t => t.value == ticket.value);
                    if (match != null)
                        match.amount += ticket.amount;
                    else
                        values.Add(new SplitTicketValues() { amount=ticket.amount, value=ticket.value });
                }
            }
            return values.OrderByDescending(t=>t.value).ToArray();
        }
    }

    public string OpenedTime
    {
        get
        {
            // Year 1 is what a DateTime holds when it was never set.
            if (openedTimeRaw.Year == 1) //invalid year fallback
            {
                return openedTimeSerialized;
            }
            else
            {
                return openedTimeRaw.ToString("MM/dd/yyyy");
            }
        }
    }

    public PaytableSplitValues(com.telbeno.cabinet.network.GameDefinition gameInfo)
    {
        id = gameInfo.game_id;
        // opened_time is read as Unix milliseconds and shown in the machine's local time.
        openedTimeRaw = DateTimeOffset.FromUnixTimeMilliseconds(gameInfo.opened_time).DateTime.ToLocalTime();
        // Must run after openedTimeRaw is set, so the formatted date is stored in a field that
        // survives Unity serialization.
        openedTimeSerialized = OpenedTime;
        denomination = gameInfo.wager;
        serialNumber = gameInfo.input_def["version"].ToString();
        // If the value can't be read as a float, payout is left at 0.
        gameInfo.input_def["payout"].AsValue().TryGetValue(out payout);

        JsonArray prizeList = gameInfo.input_def["prizelist"].AsArray();

        // The empty key matches prizes that have no "bonus" field or an empty one.
        splitFlareValues = ParseFlares(prizeList, ""); //default feature parsing

        // Every non-empty bonus key gets its own SplitFlareValues, in sorted key order.
        string[] flareKeys = GetFlareKeys(prizeList);
        bonusFlareValues = new SplitFlareValues[flareKeys.Length];
        for (int i = 0; i < bonusFlareValues.Length; i++) //special features parse
        {
            bonusFlareValues[i] = ParseFlares(prizeList, flareKeys[i]);
        }

        // The "matches" arrays of input prizes refer to positions in this array.
        JsonArray logicPaytable = gameInfo.logic_def["paytable"]["prizes"].AsArray();
        elements = ParsePaytableElements(logicPaytable, prizeList);

        wildMultiplier = 0;
        JsonObject node = gameInfo.logic_def.AsObject();
        // Substitution is optional; only the first entry's multiplier is read, and a value that
        // fails to parse leaves wildMultiplier at 0.
        JsonNode substitution = node.ContainsKey("substitution") ? node["substitution"] : null;
        if (substitution != null)
        {
            float.TryParse(substitution[0]["multiplier"].ToString(), out wildMultiplier);
        }
    }

    /// <summary>
    /// Each prize whose bonus key equals featureKey adds its qt to every win value it lists. E.g. a
    /// prize with qt 4 and win_amounts [100,200] plus one with qt 2 and value 100 give {4 × 200, 6
    /// × 100}.
    /// </summary>
    private SplitFlareValues ParseFlares(JsonArray input, string featureKey)
    {
        JsonArray array = input;
        Dictionary<string, SplitTicketValues> flareValues = new Dictionary<string, SplitTicketValues>();
        for (int i = 0; i < array.Count; i++)
        {
            JsonObject prize = array[i].AsObject();
            string bonusKey = prize.ContainsKey("bonus") ? prize["bonus"].ToString() : "";
            if (bonusKey != featureKey)
                continue;

            string flareQuantity = prize["qt"].ToString();
            string prizeValue = prize["value"].ToString();
            
            // Prizes with win_amounts use that list; otherwise their single value becomes a
            // one-item list.
            List<int> ticketValues = prize.ContainsKey("win_amounts") ? JsonSerializer.Deserialize<List<int>>(prize["win_amounts"]) : CreateIntList(prizeValue);
            for (int j = 0; j < ticketValues.Count; j++)
            {
                // Keyed by the value's text, so equal values from different prizes accumulate into
                // one entry.
                string key = ticketValues[j].ToString();
                if (!flareValues.ContainsKey(key))
                    flareValues[key] = new SplitTicketValues() { value = ticketValues[j], amount = int.Parse(flareQuantity) };
                else
                    flareValues[key].amount += int.Parse(flareQuantity);
            }
        }

        List<SplitTicketValues> ticketList = new List<SplitTicketValues>();
        foreach (KeyValuePair<string, SplitTicketValues> kvp in flareValues)
        {
            ticketList.Add(kvp.Value);
        }
        
        // Sorted by value, highest first.
        return new SplitFlareValues()
        {
            ticketValues = ticketList.OrderByDescending(t => t.value).ToArray(), featureKey = featureKey
        };
    }
    
    private List<int> CreateIntList(string initialValue)
    {
        return new List<int>(){int.Parse(initialValue)};
    }

    /// <summary>
    /// Expects a List&lt;object&gt;; each item is converted through its string form, so "7" and 7
    /// both become 7.
    /// </summary>
    public int[] ParseIntArray(object serialized)
    {
        List<object> asList = (List<object>)serialized;
        int[] winRoutes = new int[asList.Count];
        for (int j = 0;j< asList.Count;j++)
        {
            winRoutes[j] = int.Parse(asList[j].ToString());
        }
        return winRoutes;
    }

    /// <summary>
    /// Collects distinct, non-empty bonus keys and sorts them, so feature order does not depend on
    /// prize order.
    /// </summary>
    private string[] GetFlareKeys(JsonArray input)
    {
        JsonArray array = input;
        List<string> keys = new List<string>();
        for (int i = 0; i < array.Count; i++)
        {
            JsonObject prize = array[i].AsObject();
            string bonusKey = prize.ContainsKey("bonus") ? prize["bonus"].ToString() : "";
            if (!string.IsNullOrEmpty(bonusKey) && !keys.Contains(bonusKey))
                keys.Add(bonusKey);
        }
        keys.Sort();
        return keys.ToArray();
    }

    /// <summary>
    /// Builds one PaytableElement per usable logic paytable line, counting the winners of input
    /// prizes that reference that line.
    /// </summary>
    private PaytableElement[] ParsePaytableElements(JsonArray logicPaytable, JsonNode inputPrizeList)
    {
        JsonArray prizeArray = inputPrizeList.AsArray();
        string[] symbolTypes = Enum.GetNames(typeof(SymbolType));

        List<PaytableElement> results = new List<PaytableElement>();

        for (int i = 0; i < logicPaytable.Count; i++)
        {
            JsonObject element = logicPaytable[i].AsObject();

            //Eval payout amount:
            int pays = (int)element["pays"];
            // Lines paying nothing are skipped. Matching below still uses i, the line's position
            // in logicPaytable, not its position in results.
            if (pays == 0)
                continue;

            //Eval symbol sequence
            JsonArray sequence = element["sequence"].AsArray();
            if (sequence.Count == 0)
                continue;

            // The first symbol names the element; it must be a SymbolType name, otherwise the line
            // is logged and skipped.
            string sequenceSymbol = sequence[0].ToString();
            if (!symbolTypes.Contains(sequenceSymbol))
            {
                Debug.Log("Failed to parse " + sequenceSymbol + " to symbol");
                continue;
            }

            // Counts every position equal to the first symbol; e.g. [X, X, Y, X] gives 3.
            int requiredSymbols = 0;
            for (int j = 0; j < sequence.Count; j++)
            {
                if (sequence[j].ToString() == sequenceSymbol)
                {
                    requiredSymbols++;
                }
            }

            Enum.TryParse<SymbolType>(sequenceSymbol, out SymbolType type);

            int totalWinners = 0;
            int totalWildWinners = 0;

            // Every input prize is checked; its "matches" array lists logic paytable indices it
            // wins on.
            for (int j=0;j< prizeArray.Count; j++)
            {
                JsonNode prizeEntry = prizeArray[j];

                JsonNode matches = prizeEntry["matches"];
                JsonNode multiplier = prizeEntry["multiplier"];
                int winnerQuantity = (int)prizeEntry["qt"];

                if (matches == null)
                    continue;

                int[] matchesList = JsonSerializer.Deserialize<int[]>(matches);
                if (matchesList == null || matchesList.Length == 0)
                    continue;

                for (int k=0;k< matchesList.Length; k++)
                {
                    // If the same index appears twice in one matches array, that prize's qt is
                    // added twice.
                    if (matchesList[k]==i)
                    {
                        // Any prize carrying a multiplier counts toward wildWinners instead of
                        // winners.
                        if(multiplier!=null)
                        {
                            totalWildWinners += winnerQuantity;
                            continue;
                        }
                        totalWinners += winnerQuantity;
                    }
                }
            }

            // Pays are shown as dollars at 0.01 per unit; e.g. a three-symbol line paying 250 gets
            // the name "<type> x3 - $2.5".
            results.Add(new PaytableElement() { type= type, prize=pays, requiredSymbols=requiredSymbols, winners=totalWinners,wildWinners= totalWildWinners, name= string.Format("{0} x{1} - ${2}",type,requiredSymbols,pays*0.01f)});
        }
        return results.ToArray();
    }

    /// <summary>
    /// Leaves every field unset; the query methods depend on Unity deserialization to fill them.
    /// </summary>
    public PaytableSplitValues() { }

    /// <summary>
    /// With maxRequiredSymbols the element of that type with the largest RequiredSymbols wins;
    /// otherwise the count must match exactly. Returns null when nothing fits.
    /// </summary>
    public PaytableElement GetPaytableElement(SymbolType type, bool maxRequiredSymbols = false, int requiredSymbols = 3)
    {
        if (maxRequiredSymbols)
        {
            return elements.Where(e => e.type == type).OrderByDescending(e => e.RequiredSymbols).FirstOrDefault();
        }
        return elements.FirstOrDefault(e => e.type == type && e.RequiredSymbols == requiredSymbols);
    }

    /// <summary>
    /// amount is clamped to 0..elements.Length, so a negative request returns an empty array and an
    /// oversized one returns every element.
    /// </summary>
    public PaytableElement[] GetHighestPrizing(int amount)
    {
        return elements.OrderByDescending(p => p.prize).Take(Mathf.Clamp(amount,0,elements.Length)).ToArray();
    }

    /// <summary>
    /// Returns null when no element has that symbol type.
    /// </summary>
    public PaytableElement GetHighestPrize(SymbolType type)
    {
        return elements.Where(p => p.type == type).OrderByDescending(p => p.prize).FirstOrDefault();
    }

    /// <summary>
    /// Finds the bonus feature whose key equals the symbol type's name and returns its
    /// highest-value ticket entry.
    /// </summary>
    public PaytableSplitValues.SplitTicketValues GetHighestBonusPrize(SymbolType type)
    {
        return bonusFlareValues.FirstOrDefault(f=>f.featureKey == type.ToString()).ticketValues.OrderByDescending(f=>f.value).FirstOrDefault();
    }
}
