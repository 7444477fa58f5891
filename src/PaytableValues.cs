/*
 * Builds a slot game's paytable view from the JSON inside a GameDefinition. The constructor reads
 * the payout, denomination, version and opened time. It then groups the prize list's flare tickets
 * into a base set plus one set per bonus key, turns the logic paytable into PaytableElement
 * entries with winner counts, reads the wild multiplier, and builds a Logic for the main game and
 * for each bonus definition. All parsing happens in that one constructor; the query methods
 * afterwards only read the stored arrays. The class and its nested types are serializable, so
 * Unity can keep the parsed values.
 */
using com.telbeno.cabinet.network;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.Json;
using UnityEngine;
using SlotsGame.SharedResources;
using Random = UnityEngine.Random;

[Serializable]
public class PaytableValues
{
    [SerializeField] private string id;
    [SerializeField] private float payout;
    [SerializeField] private int denomination;
    [SerializeField] private string serialNumber;
    [SerializeField] private FlareValues flareValues;
    /// <summary>
    /// Holds the formatted opened date so it can be serialized. OpenedTime falls back to it when
    /// openedTimeRaw is unset.
    /// </summary>
    [SerializeField] private string openedTimeSerialized;
    /// <summary>
    /// Has one entry per distinct non-empty bonus key, in the sorted order GetFlareKeys returns.
    /// GetHighestPrizeForBonus(SymbolType) relies on that order to find a feature by position.
    /// </summary>
    [SerializeField] private FlareValues[] bonusFlareValues;
    [SerializeField] private PaytableElement[] elements;
    [SerializeField] private float wildMultiplier;
    [SerializeField, ReadOnly] private Logic mainLogic;
    [SerializeField, ReadOnly] private Logic[] bonusesLogic;

    /// <summary>
    /// This field is neither public nor marked SerializeField, so Unity does not store it. It stays
    /// default(DateTime), year 1, on an instance built by the empty constructor or restored from
    /// serialized data.
    /// </summary>
    private DateTime openedTimeRaw;

    public PaytableElement[] Elements
    {
        get
        {
            return elements;
        }
    }
    public float Payout { get => payout; }
    public float WildMultiplier { get => wildMultiplier; }
    public int Denomination { get => denomination; }
    public string SerialNumber { get => serialNumber; }
    public string FormId { get => id; }
    public FlareValues Flares { get => flareValues; }
    public FlareValues[] BonusFlares { get => bonusFlareValues; }
    public Logic MainLogic { get => mainLogic; }
    public Logic[] BonusesLogic { get => bonusesLogic; }
    /// <summary>
    /// Counts every ticket of the base game plus those of all bonus features, so both flareValues
    /// and bonusFlareValues must be set.
    /// </summary>
    public int TotalFlareTickets { get => flareValues.TotalTickets + bonusFlareValues.Sum(b => b.TotalTickets); }
    public FlareTicketValues[] TotalFlareTicketValues
    {
        get
        {
            // Base tickets are copied into new objects. The merge below adds to amount in place,
            // and without the copy it would change flareValues itself.
            List<FlareTicketValues> totalValues = new List<FlareTicketValues>();
            for (int i = 0; i < flareValues.ticketValues.Length; i++)
            {
                totalValues.Add(new FlareTicketValues { amount = flareValues.ticketValues[i].amount, value = flareValues.ticketValues[i].value });
            }
            for (int b = 0; b < bonusFlareValues.Length; b++)
            {
                for (int c = 0; c < bonusFlareValues[b].ticketValues.Length; c++)
                {
                    var ticket = bonusFlareValues[b].ticketValues[c];
                    // A bonus ticket whose value is already listed adds its amount to that entry.
                    // For example, base {value 100, amount 5} and bonus {100, 2} merge into {100,
                    // 7}, while a bonus {500, 1} is added as its own entry and sorts first.
                    var totalValue = totalValues.FirstOrDefault(t => t.value == ticket.value);
                    if (totalValue != null)
                        totalValue.amount += ticket.amount;
                    else
                        totalValues.Add(new FlareTicketValues { amount = ticket.amount, value = ticket.value });
                }
            }
            return totalValues.OrderByDescending(t => t.value).ToArray();
        }
    }
    public string OpenedTime
    {
        get
        {
            // Year 1 means openedTimeRaw still holds default(DateTime), so the stored string is
            // returned instead of a freshly formatted date.
            if (openedTimeRaw.Year == 1)
                return openedTimeSerialized;
            return openedTimeRaw.ToString("MM/dd/yyyy");
        }
    }

    /// <summary>
    /// Keeps only the prize list entries whose "bonus" field equals featureKey; an absent field
    /// counts as the empty key used for the base game. Matching entries are merged by their value
    /// text. For example, prizes {value "50", qt "3"} and {value "50", qt "2"} become one ticket of
    /// value 50 and amount 5. The result is sorted by value, highest first.
    /// </summary>
    private FlareValues ParseFlares(JsonArray input, string featureKey)
    {
        JsonArray prizeList = input;
        Dictionary<string, FlareTicketValues> _values = new Dictionary<string, FlareTicketValues>();
        for (int i = 0; i < prizeList.Count; i++)
        {
            JsonObject prize = prizeList[i].AsObject();
            string bonusKey = prize.ContainsKey("bonus") ? prize["bonus"].ToString() : string.Empty;
            if (bonusKey != featureKey)
                continue;

            string qt = prize["qt"].ToString();
            string value = prize["value"].ToString();
            if (!_values.ContainsKey(value))
            {
                // Both qt and value must be integer text, because int.Parse throws on anything
                // else.
                _values[value] = new FlareTicketValues { value = int.Parse(value), amount = int.Parse(qt) };

                // Gameplay is read only from the first prize of a given value; later prizes with
                // that value only add to amount. gameplay stays null when that first prize has no
                // "gameplay" object.
                if (prize.ContainsKey("gameplay"))
                {
                    JsonObject gameplay = prize["gameplay"].AsObject();
                    _values[value].gameplay = new FlareTicketValues.Gameplay();
                    if (gameplay.ContainsKey("anticipation"))
                    {
                        // bool.Parse accepts only "true" or "false", ignoring case.
                        bool anticipation = bool.Parse(gameplay["anticipation"].ToString());
                        _values[value].gameplay.anticipation = anticipation;
                    }
                }
            }
            else
            {
                _values[value].amount += int.Parse(qt);
            }
        }

        List<FlareTicketValues> result = new List<FlareTicketValues>();
        foreach (KeyValuePair<string, FlareTicketValues> entry in _values)
        {
            result.Add(entry.Value);
        }

        return new FlareValues { ticketValues = result.OrderByDescending(t => t.value).ToArray(), featureKey = featureKey };
    }

    /// <summary>
    /// Returns each distinct non-empty bonus key once. Features without a bonus key belong to the
    /// base set and are not listed.
    /// </summary>
    private string[] GetFlareKeys(JsonArray input)
    {
        JsonArray prizeList = input;
        List<string> keys = new List<string>();
        for (int i = 0; i < prizeList.Count; i++)
        {
            JsonObject prize = prizeList[i].AsObject();
            string bonusKey = prize.ContainsKey("bonus") ? prize["bonus"].ToString() : string.Empty;
            if (!string.IsNullOrEmpty(bonusKey) && !keys.Contains(bonusKey))
            {
                keys.Add(bonusKey);
            }
        }
        // Sorting makes the bonus feature order independent of the order in which prizes appear in
        // the list.
        keys.Sort();
        return keys.ToArray();
    }

    /// <summary>
    /// Turns each logic paytable prize with non-zero pays into a PaytableElement and counts the
    /// prize list tickets that win it. A prize list item counts toward entry i when its "matches"
    /// array contains i. Here i is the position in logicPaytable, counting the skipped entries too,
    /// so match indexes keep pointing at the right prize even though zero-pay prizes are dropped.
    /// </summary>
    private PaytableElement[] ParsePaytableElements(JsonArray logicPaytable, JsonNode inputPrizeList)
    {
        JsonArray prizeList = inputPrizeList.AsArray();
        string[] symbols = Enum.GetNames(typeof(SymbolType));
        List<PaytableElement> prizes = new List<PaytableElement>();

        for (int i = 0; i < logicPaytable.Count; i++)
        {
            var prize = logicPaytable[i];

            // get the amount
            int amount = (int)prize["pays"];
            // Prizes that pay nothing produce no element.
            if (amount == 0)
                continue;

            // parse the symbol to the enumerator
            var sequence = prize["sequence"].AsArray();
            if (sequence.Count == 0)
                continue;

            // Only the first name in the sequence decides the symbol, and it must equal a
            // SymbolType name exactly, including case. Otherwise the prize is logged and skipped.
            string symbol_name = sequence[0].ToString();
            if (!symbols.Contains(symbol_name))
            {
                Debug.Log("Failed to parse " + symbol_name + " to symbol");
                continue;
            }

            // get the number of required symbols for this prize
            int requiredSymbols = 0;
            // Counts the entries equal to the first name. For example, three copies of one name
            // followed by a different name gives 3.
            for (int j = 0; j < sequence.Count; j++)
            {
                if (sequence[j].ToString() == symbol_name)
                    requiredSymbols++;
            }

            // get the winners of this prize
            Enum.TryParse(symbol_name, out SymbolType symbol);
            // The TryParse above cannot fail, because symbol_name was already checked against the
            // enum names.
            int winners = 0;
            int wildWinners = 0;
            for (int j = 0; j < prizeList.Count; j++)
            {
                var item = prizeList[j];
                var matches = item["matches"];
                var multiplier = item["multiplier"];
                // qt is read before the matches check, so every prize list item needs a numeric
                // qt, even one without matches.
                int qt = (int)item["qt"];
                if (matches == null)
                    continue;

                int[] matchIndexes = JsonSerializer.Deserialize<int[]>(matches);
                if (matchIndexes == null || matchIndexes.Length == 0)
                {
                    continue;
                }
                for (int k = 0; k < matchIndexes.Length; k++)
                {
                    if (matchIndexes[k] == i)
                    {
                        // Items that carry a "multiplier" count as wild wins, the rest as plain
                        // wins. An item whose matches list contains i twice adds its qt twice.
                        if(multiplier != null)
                        {
                            wildWinners += qt;
                        }
                        else
                        {
                            winners += qt;
                        }
                    }
                }
            }

            // The name reads pays as hundredths. For example, pays 250 shows as $2.5, using the
            // current culture's number format.
            prizes.Add(new PaytableElement { type = symbol, prize = amount, requiredSymbols = requiredSymbols, winners = winners, wildWinners = wildWinners, name = string.Format("{0} x{1} - ${2}", symbol, requiredSymbols, amount * 0.01f) });
        }

        return prizes.ToArray();
    }

    #region Parsing

    /// <summary>
    /// Parses everything from gameInfo in a fixed order. input_def must contain "version", "payout"
    /// and "prizelist", and logic_def must contain paytable.prizes, or the chained lookups fail.
    /// </summary>
    public PaytableValues(GameDefinition gameInfo)
    {
        id = gameInfo.game_id;
        // opened_time is Unix milliseconds, read as UTC and converted to local time. This line
        // must run before the next one, which formats the date through OpenedTime.
        openedTimeRaw = DateTimeOffset.FromUnixTimeMilliseconds(gameInfo.opened_time).DateTime.ToLocalTime(); ;
        openedTimeSerialized = OpenedTime;
        denomination = gameInfo.wager;
        serialNumber = gameInfo.input_def["version"].ToString();

        // parse prizes
        float parsedPayout;
        // If TryGetValue fails, parsedPayout stays 0, so payout becomes 0.
        gameInfo.input_def["payout"].AsValue().TryGetValue(out parsedPayout);
        payout = parsedPayout;

        JsonArray prizelist = gameInfo.input_def["prizelist"].AsArray();
        // The empty key selects prizes that have no bonus field, which form the base game's
        // flares.
        flareValues = ParseFlares(prizelist, string.Empty);
        string[] featureFlareKeys = GetFlareKeys(prizelist);
        // Creates one FlareValues per sorted bonus key, so bonusFlareValues index i always holds
        // the feature named featureFlareKeys[i].
        bonusFlareValues = new FlareValues[featureFlareKeys.Length];
        for (int i = 0; i < bonusFlareValues.Length; i++)
        {
            bonusFlareValues[i] = ParseFlares(prizelist, featureFlareKeys[i]);
        }

        // parse elements
        JsonArray logicPaytable = gameInfo.logic_def.AsObject()["paytable"].AsObject()["prizes"].AsArray();
        // The prize list is passed in again so each element can count its winners.
        elements = ParsePaytableElements(logicPaytable, prizelist);

        // parse wild multiplier
        wildMultiplier = 0.0f;

        var objLogic = gameInfo.logic_def.AsObject();
        var substitutionNode = objLogic.ContainsKey("substitution") ? objLogic["substitution"] : null;
        if (substitutionNode != null)
        {
            // Only the first substitution entry's multiplier is read. If the text does not parse,
            // TryParse sets wildMultiplier to 0.
            float.TryParse(substitutionNode[0]["multiplier"].ToString(), out wildMultiplier);
        }


        // parse logic
        mainLogic = new Logic(gameInfo.logic_def);

        // Creates one Logic per bonus definition, kept in bonusDefinitions order.
        int bonusesCount = gameInfo.bonusDefinitions.Count;
        bonusesLogic = new Logic[bonusesCount];
        for (int i = 0; i < bonusesCount; i++)
        {
            bonusesLogic[i] = new Logic(gameInfo.bonusDefinitions[i].logic_def);
        }
    }

    /// <summary>
    /// Leaves every field at its default, so the arrays stay null until something fills the
    /// serialized fields; OpenedTime then returns openedTimeSerialized.
    /// </summary>
    public PaytableValues()
    {

    }

    #endregion

    #region User Functions

    /// <summary>
    /// Returns null when no element of the given type matches. With maxRequiredSymbols, the element
    /// needing the most symbols wins, and ties go to the later element because of &gt;=. Otherwise
    /// requiredSymbols (3 by default) must match exactly, and the last matching element is
    /// returned.
    /// </summary>
    public PaytableElement GetPaytableElement(SymbolType type, bool maxRequiredSymbols = false, int requiredSymbols = 3)
    {
        PaytableElement result = null;

        // find the element with the higher number of required symbols
        if (maxRequiredSymbols)
        {
            int higher = -1;
            for (int i = 0; i < elements.Length; i++)
            {
                var element = elements[i];
                if (element.type == type && element.RequiredSymbols >= higher)
                {
                    result = element;
                    higher = element.RequiredSymbols;
                }
            }
            return result;
        }

        // find the element exactly with the given required symbols
        for (int i = 0; i < elements.Length; i++)
        {
            var element = elements[i];
            if (element.type == type && element.RequiredSymbols == requiredSymbols)
                result = element;
        }

        return result;
    }

    /// <summary>
    /// GetHighestPrizeForBonus returns -1 when there are no bonus features, so any paytable prize
    /// of 0 or more is returned in that case.
    /// </summary>
    public int GetHighestPrizeValue()
    {
        var highestNonBonus = GetHighestPrizeForNonBonus();
        var highestBonus = GetHighestPrizeForBonus();
        return highestNonBonus.prize > highestBonus ? highestNonBonus.prize : highestBonus;
    }

    /// <summary>
    /// Needs at least one element, because it starts from elements[0]. When prizes are equal, the
    /// later element is kept.
    /// </summary>
    public PaytableElement GetHighestPrizeForNonBonus()
    {
        var highestPrize = elements[0];
        for (int i = 1; i < elements.Length; i++)
        {
            var element = elements[i];
            if (element.prize >= highestPrize.prize)
            {
                highestPrize = element;
            }
        }
        return highestPrize;
    }

    public int GetHighestPrizeForBonus()
    {
        // -1 marks a game with no bonus features. Features whose ticket lists are all empty give 0
        // instead.
        if (bonusFlareValues.Length == 0)
            return -1;
        int highestValue = 0;
        for (int i = 0; i < bonusFlareValues.Length; i++)
        {
            var bonusValues = bonusFlareValues[i];

            if (bonusValues.ticketValues.Length > 0)
            {
                for (int j = 0; j < bonusValues.ticketValues.Length; j++)
                {
                    var ticket = bonusValues.ticketValues[j];
                    if (ticket.value >= highestValue)
                    {
                        highestValue = ticket.value;
                    }
                }
            }
        }
        return highestValue;
    }

    /// <summary>
    /// SymbolType.bonus searches every feature. bonus1 to bonus4 select indexes 0 to 3 of
    /// bonusFlareValues, which follow the sorted key order, and any other type keeps index 0. An
    /// index past the last feature matches nothing, so 0 is returned, as it is when there are no
    /// features.
    /// </summary>
    public int GetHighestPrizeForBonus(SymbolType bonusType)
    {
        int highestValue = 0;
        if (bonusFlareValues.Length == 0)
            return highestValue;
        int targetIndex = 0;
        switch (bonusType)
        {
            case SymbolType.bonus:
                targetIndex = -1;
                break;
            case SymbolType.bonus1:
                targetIndex = 0;
                break;
            case SymbolType.bonus2:
                targetIndex = 1;
                break;
            case SymbolType.bonus3:
                targetIndex = 2;
                break;
            case SymbolType.bonus4:
                targetIndex = 3;
                break;
        }
        for (int i = 0; i < bonusFlareValues.Length; i++)
        {
            var bonusValues = bonusFlareValues[i];

            if (targetIndex == -1 || targetIndex == i)
            {
                for (int j = 0; j < bonusValues.ticketValues.Length; j++)
                {
                    var ticket = bonusValues.ticketValues[j];
                    if (ticket.value >= highestValue)
                    {
                        highestValue = ticket.value;
                    }
                }
            }
        }
        return highestValue;
    }

    /// <summary>
    /// Gets the (amount) number of strongest prizes using linq ordering, highest first
    /// </summary>
    public PaytableElement[] GetHighestPrizingUsingLinQ(int amount)
    {
        // Clamping makes a negative amount return an empty array. OrderByDescending is stable, so
        // equal prizes keep their paytable order.
        return elements.OrderByDescending(p => p.prize).Take(Mathf.Clamp(amount, 0, elements.Length)).ToArray();
    }

    /// <summary>
    /// Pools the tickets of all bonus features without merging them, so one value can appear once
    /// per feature, unlike in TotalFlareTicketValues.
    /// </summary>
    public FlareTicketValues[] GetHighestBonusPrizingUsingLinQ(int amount)
    {
        List<FlareTicketValues> allTickets = new List<FlareTicketValues>();
        for (int i = 0; i < bonusFlareValues.Length; i++)
        {
            allTickets.AddRange(bonusFlareValues[i].ticketValues);
        }
        return allTickets.OrderByDescending(f => f.value).Take(Mathf.Clamp(amount, 0, allTickets.Count)).ToArray();
    }

    /// <summary>
    /// Returns null when the paytable has no element of that type.
    /// </summary>
    public PaytableElement GetHighestPrizeUsingLinQ(SymbolType type)
    {
        return elements
            .Where(p => p.type == type)
            .OrderByDescending(p => p.prize)
            .FirstOrDefault();
    }

    /// <summary>
    /// Finds the feature whose key equals the SymbolType name using ordinal, case-sensitive string
    /// equality, so a key that differs only in case is not found and null is returned.
    /// </summary>
    public FlareTicketValues GetHighestBonusPrizeUsingLinQ(SymbolType type)
    {
        var bonusValues = bonusFlareValues.FirstOrDefault(f => f.featureKey == SymbolTypeMapper.GetNameFromType(type));
        if (bonusValues != null)
        {
            return bonusValues.ticketValues.OrderByDescending(f => f.value).FirstOrDefault();
        }
        return null;
    }

    /// <summary>
    /// Returns null, not an empty array, when no feature carries the type's name.
    /// </summary>
    public FlareTicketValues[] GetHighestBonusPrizeUsingLinQ(SymbolType type, int amount)
    {
        var bonusValues = bonusFlareValues.FirstOrDefault(f => f.featureKey == SymbolTypeMapper.GetNameFromType(type));
        if (bonusValues != null)
        {
            return bonusValues.ticketValues.OrderByDescending(f => f.value).Take(Mathf.Clamp(amount, 0, bonusValues.ticketValues.Length)).ToArray();
        }
        return null;
    }

    /// <summary>
    /// Returns (0, 0) when there is no matching feature or the feature has no tickets, since
    /// FirstOrDefault then yields null.
    /// </summary>
    public (int value, int amout) GetHighestBonusPrizeValuesUsingLinQ(SymbolType type)
    {
        var highestTicket = GetHighestBonusPrizeUsingLinQ(type);
        if (highestTicket != null)
            return (highestTicket.value, highestTicket.amount);
        return (0, 0);
    }
    #endregion

    #region Classes

    /// <summary>
    /// Flare tickets of one feature, grouped by value
    /// </summary>
    [Serializable]
    public class FlareValues
    {
        /// <summary>
        /// Empty for the base game; otherwise holds the prize list's "bonus" value.
        /// </summary>
        public string featureKey;
        public FlareTicketValues[] ticketValues;

        /// <summary>
        /// Sums amount over all ticket values, so merged entries count every ticket they stand for.
        /// </summary>
        public int TotalTickets
        {
            get
            {
                int count = 0;
                for (int i = 0; i < ticketValues.Length; i++)
                {
                    count += ticketValues[i].amount;
                }
                return count;
            }
        }
    }
    /// <summary>
    /// Each FlareTicketValues is one prize value together with how many tickets carry it.
    /// </summary>
    [Serializable]
    public class FlareTicketValues
    {
        [ReadOnly]
        public int amount; // times on the flare appearing on all chips
        [ReadOnly]
        public int value; // amount of credits for this flare
        [ReadOnly]
        public Gameplay gameplay;
        [Serializable]
        public class Gameplay
        {
            public bool anticipation;
        }
    }
    /// <summary>
    /// Parsed view of one logic definition. Every list is created even when its JSON section is
    /// missing, so the lists are empty rather than null.
    /// </summary>
    [Serializable]
    public struct Logic
    {
        [Serializable]
        public struct LineMatchPattern
        {
            [field: SerializeField, ReadOnly]
            public List<Vector2Int> coordsList { get; private set; }
            public LineMatchPattern(List<Vector2Int> coordsList)
            {
                this.coordsList = coordsList;
            }
        }
        [Serializable]
        public struct Symbols
        {
            [field: SerializeField, ReadOnly]
            public List<string> symbolsList { get; private set; }
            public Symbols(List<string> symbolsList)
            {
                this.symbolsList = symbolsList;
            }
        }
        [Serializable]
        public struct Group
        {
            [field: SerializeField, ReadOnly]
            public string key { get; private set; }
            [field: SerializeField, ReadOnly]
            public List<string> values { get; private set; }
            public Group(string key, List<string> values)
            {
                this.key = key;
                this.values = values;
            }
        }

        [field: SerializeField, ReadOnly]
        public Symbols symbols { get; private set; }
        [field: SerializeField, ReadOnly]
        public List<Group> groups { get; private set; }
        [field: SerializeField, ReadOnly]
        public List<LineMatchPattern> lineMatchPatterns { get; private set; }

        public Logic(JsonNode logic)
        {
            // symbols
            var symbolsData = logic["symbols"] as JsonArray;
            List<string> symbols = new List<string>();
            // A missing or non-array "symbols" section yields an empty symbol list.
            if (symbolsData != null)
            {
                foreach (var item in symbolsData)
                {
                    symbols.Add(item.ToString());
                }
            }
            this.symbols = new Symbols(symbols);

            // group
            var groupsData = logic["groups"] as JsonObject;
            // Each property of the "groups" object becomes one Group, named by the property's key.
            groups = new List<Group>();
            if (groupsData != null)
            {
                var groupKey = string.Empty;
                foreach (var item in groupsData)
                {
                    List<string> groupValues = new List<string>();
                    groupKey = item.Key;
                    // Each group's value must be a JSON array, because AsArray throws otherwise.
                    var arrValues = item.Value.AsArray();
                    foreach (var arrItem in arrValues)
                    {
                        groupValues.Add(arrItem.ToString());
                    }
                    groups.Add(new Group(groupKey, groupValues));
                }
            }

            // match pattern
            var linesMatchPattern = logic["match_pattern"];
            // Each match pattern entry is an array of coordinate pairs describing one line.
            lineMatchPatterns = new List<LineMatchPattern>();
            if (linesMatchPattern != null)
            {
                var linePatternArray = linesMatchPattern.AsArray();
                foreach (var linePattern in linePatternArray)
                {
                    // The struct copy shares the same list reference, so coordinates added through
                    // lineMatchPattern fill the list that is stored below.
                    LineMatchPattern lineMatchPattern = new LineMatchPattern(new List<Vector2Int>());
                    var pointsArr = linePattern.AsArray();
                    foreach (var points in pointsArr)
                    {
                        int[] coords = JsonSerializer.Deserialize<int[]>(points);
                        // Coordinates arrive as 1-based pairs and are stored 0-based; for example,
                        // [1, 3] becomes (0, 2). Each pair needs at least two numbers.
                        lineMatchPattern.coordsList.Add(new Vector2Int(coords[0] - 1, coords[1] - 1));
                    }
                    lineMatchPatterns.Add(lineMatchPattern);
                }
            }
        }
    }
    #endregion
}
