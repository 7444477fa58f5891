/*
 * ScriptableObject asset holding a game's server identity, expectation settings, name aliases,
 * symbol visuals and two paytable sets, one from the server and one of local samples, each kept in
 * plain and split form. UpdateValues and UpdateLocalValues rebuild those arrays from game
 * definitions, sorted by denomination. Lookups pass the arrays through the controller singleton's
 * filtering, then select an entry by wager index or by denomination. Alias lookups fall back to a
 * fixed default or to the queried name.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using SlotsGame.Utility;
using UnityEngine;
using com.telbeno.cabinet.network;

namespace SlotsGame.SharedResources
{
    [CreateAssetMenu(fileName = "GameData", menuName = "Data/Game Server Data")]
    public class GameServerData : ScriptableObject
    {
        /// <summary>
        /// Serializable name-to-alias pair, used for bonus names, gameplay bonus custom names and
        /// raw substitution names.
        /// </summary>
        [System.Serializable]
        public class BonusNameAlias
        {
            public string name;
            public string alias;
        }

        /// <summary>
        /// Links a symbol type to a display name and sprite; GetSymbolPresets finds these by type.
        /// </summary>
        [System.Serializable]
        public class SymbolVisualPreset
        {
            public string name;
            public SymbolType type;
            public Sprite sprite;
        }

        /// <summary>
        /// These expectation settings are only read here through the public properties below.
        /// </summary>
        [Header("Expectation")] [SerializeField]
        private bool useScatterExpectation;
        [SerializeField]
        private bool topSymbolsExpectation;
        [SerializeField]
        private ExpectationDefinition[] expectationDefinitions;
        [Header("Server Inputs")]
        [SerializeField]
        private string gameName;
        [SerializeField]
        private string gameTag;
        [SerializeField]
        private int gameCode;

        [Header("Naming/Alias")]
        [SerializeField]
        private BonusNameAlias[] bonusNames;
        [SerializeField]
        private BonusNameAlias[] gamePlayBonusCustomNames;
        [SerializeField]
        private BonusNameAlias[] rawSubstitutionNames;

        [Header("Paytables")]
        [SerializeField]
        private PaytableValues[] paytables;
        [SerializeField]
        private PaytableValues[] localSamples;

        [Header("SplitPaytables")]
        [SerializeField]
        private PaytableSplitValues[] paytablesSplit;
        [SerializeField]
        private PaytableSplitValues[] localSamplesSplit;

        [Header("Symbol References")]
        [SerializeField]
        private SymbolVisualPreset[] symbolPresets;

        [Header("Editor")]
        [SerializeField]
        private GameServerData paytableCloneSource;

        [Header("Misc")]
        [SerializeField]
        private string beautifulGameName;

        public PaytableValues[] PaytablesRaw => paytables;
        public PaytableValues[] LocalSampleRaw => localSamples;
        public PaytableSplitValues[] paytablesSplitRaw => paytablesSplit;
        public PaytableSplitValues[] localSamplesSplitRaw => localSamplesSplit;

        /// <summary>
        /// Falls back to gameName when the display name is null or empty.
        /// </summary>
        public string BeautifulGameName => string.IsNullOrEmpty(beautifulGameName) ? gameName : beautifulGameName;
        public string GameName => gameName;
        public string GameTag => gameTag;
        public int GameCode => gameCode;

        public BonusNameAlias[] BonusNames => bonusNames;
        public BonusNameAlias[] RawSubstitutionNames => rawSubstitutionNames;
        public SymbolVisualPreset[] SymbolPresets => symbolPresets;
        public bool UseScatter => useScatterExpectation;
        public bool TopSymbolsExpectation => topSymbolsExpectation;
        public ExpectationDefinition[] ExpectationDefinitions => expectationDefinitions;
        /// <summary>
        /// Reads serverEnabled, which is declared at the end of the class and defaults to true.
        /// </summary>
        public bool ServerEnabled => serverEnabled;

        #region Paytables Management

        /// <summary>
        /// Find the paytables from the C# driver and assigns the selected values from it
        /// from the game server data as the main
        /// </summary>
        public void UpdateValues(GameDefinition[] gameDefinitions)
        {
            // Both the plain and split arrays are replaced, not merged, so an empty definitions
            // array leaves them empty.
            paytables = new PaytableValues[gameDefinitions.Length];
            for (int i = 0; i < gameDefinitions.Length; i++)
            {
                paytables[i] = new PaytableValues(gameDefinitions[i]);
            }

            // Sorted ascending by Denomination, so the lowest denomination comes first, and the
            // index-based lookups below see this order after filtering.
            paytables = paytables.OrderBy(p => p.Denomination).ToArray();

            paytablesSplit = new PaytableSplitValues[gameDefinitions.Length];
            for (int i = 0; i < gameDefinitions.Length; i++)
            {
                paytablesSplit[i] = new PaytableSplitValues(gameDefinitions[i]);
            }

            paytablesSplit = paytablesSplit.OrderBy(p => p.Denomination).ToArray();
        }

        /// <summary>
        /// Same rebuild as UpdateValues, but it fills only the local sample arrays and leaves the
        /// server ones untouched.
        /// </summary>
        public void UpdateLocalValues(GameDefinition[] gameDefinitions)
        {
            localSamples = new PaytableValues[gameDefinitions.Length];
            for (int i = 0; i < gameDefinitions.Length; i++)
            {
                localSamples[i] = new PaytableValues(gameDefinitions[i]);
            }

            localSamples = localSamples.OrderBy(p => p.Denomination).ToArray();

            localSamplesSplit = new PaytableSplitValues[gameDefinitions.Length];
            for (int i = 0; i < gameDefinitions.Length; i++)
            {
                localSamplesSplit[i] = new PaytableSplitValues(gameDefinitions[i]);
            }

            localSamplesSplit = localSamplesSplit.OrderBy(p => p.Denomination).ToArray();
        }

        public int ServerPaytablesCount => paytables.Length;
        public int LocalSamplesPlaytablesCount => localSamples.Length;

        /// <summary>
        /// If the local parameter is false, will find the paytable from the ones provided by the server definitions
        /// </summary>
        public PaytableValues[] GetPaytables(bool local)
        {
            // The controller singleton receives the chosen array and decides the filtering, and
            // its result is returned unchanged.
            return Singleton<AbstractGameController>.Instance.GetFilteredPaytables(local, local ? localSamples : paytables);
        }

        /// <summary>
        /// If the local parameter is false, will find the paytable split from the ones provided by the server definitions
        /// </summary>
        public PaytableSplitValues[] GetPaytableSplits(bool local)
        {
            return Singleton<AbstractGameController>.Instance.GetFilteredPaytableSplits(local, local ? localSamplesSplit : paytablesSplit);
        }

        PaytableValues GetPaytable(int wager)
        {
            // Uses local samples when no controller instance exists or when the controller selects
            // LocalSamples.
            var inLocalMode = (!AbstractGameController.Instance || AbstractGameController.Instance.SelectedInputMode == InputMode.LocalSamples);

            var paytableSource = GetPaytables(inLocalMode);
            // Returns the first entry whose Denomination equals the wager; otherwise it returns
            // the first entry, or a new default PaytableValues when the list is empty. For
            // example, denominations [1,5,25] with wager 10 return the entry for 1.
            for (int i = 0; i < paytableSource.Length; i++)
            {
                if (paytableSource[i].Denomination == wager)
                {
                    return paytableSource[i];
                }
            }

            if (paytableSource.Length == 0)
            {
                return new PaytableValues();
            }

            return paytableSource[0];
        }

        public PaytableSplitValues GetCurrentPaytableSplit()
        {
            // Unlike GetPaytable, this dereferences the controller instance directly, so a
            // controller must exist.
            var paytableSource = GetPaytableSplits(AbstractGameController.Instance.SelectedInputMode == InputMode.LocalSamples);
            if (paytableSource == null || paytableSource.Length == 0)
            {
                return null;
            }

            int index = AbstractGameController.Instance.WagerIndex;
            // The wager index is clamped into the filtered list. For example, index 4 with three
            // entries returns the last entry, and -1 returns the first.
            index = Mathf.Clamp(index, 0, paytableSource.Length - 1);

            return paytableSource[index];
        }

        public PaytableValues GetCurrentPaytable()
        {
            // Same selection as GetCurrentPaytableSplit, applied to the plain paytables.
            PaytableValues[] paytableSource = GetPaytables(AbstractGameController.Instance.SelectedInputMode == InputMode.LocalSamples);
            // Null or empty returns null. The index is then clamped to the filtered list.
            if (paytableSource == null || paytableSource.Length == 0) return null;

            int index = AbstractGameController.Instance.WagerIndex;
            index = Mathf.Clamp(index, 0, paytableSource.Length - 1);

            return paytableSource[index];
        }
        #endregion

        public SymbolVisualPreset GetSymbolPresets(SymbolType type)
        {
            // Linear search in which the first preset with a matching type wins. Returns null when
            // none match.
            for (int i = 0; i < symbolPresets.Length; i++)
            {
                 if (symbolPresets[i].type == type)
                {
                    return symbolPresets[i];
                }
            }
            return null;
        }

        public void UpdateBonusNames(List<(string name, string alias)> nameAlias)
        {
            // Replaces the whole alias array in list order. Duplicate names are kept, and lookups
            // return the first match.
            bonusNames = new BonusNameAlias[nameAlias.Count];
            for (int i = 0; i < nameAlias.Count; i++)
            {
                bonusNames[i] = new BonusNameAlias();
                bonusNames[i].name = nameAlias[i].name;
                bonusNames[i].alias = nameAlias[i].alias;
            }
        }

        /// <summary>
        /// Without an argument it looks up "base". Returns the first matching alias, or "Main Game"
        /// when the array is null or nothing matches.
        /// </summary>
        public string GetFeatureAlias(string name = "base")
        {
            if (bonusNames != null)
            {
                for (int i = 0; i < bonusNames.Length; i++)
                {
                    if (bonusNames[i].name == name)
                        return bonusNames[i].alias;
                }
            }

            return "Main Game";
        }

        /// <summary>
        /// Unlike GetFeatureAlias, it falls back to the queried name itself rather than a fixed
        /// text.
        /// </summary>
        public string GetGameplayBonusCustomAlias(string name)
        {
            if (gamePlayBonusCustomNames != null)
            {
                for (int i = 0; i < gamePlayBonusCustomNames.Length; i++)
                {
                    if (gamePlayBonusCustomNames[i].name == name)
                        return gamePlayBonusCustomNames[i].alias;
                }
            }

            return name;
        }

        /// <summary>
        /// Backs ServerEnabled; new assets start with true.
        /// </summary>
        [SerializeField]
        private bool serverEnabled = true;
    }
}
