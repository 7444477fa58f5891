/*
 * Controls the base game of this title. Start forces a shadow distance and unlimited skin weights,
 * which OnDestroy restores, and hooks ticket ids to on-screen text. CreateGridData scans each
 * ticket for the feeder symbols p11, p12 and p13 and counts them. It swaps some of them for a
 * paying symbol following CanSubstitue and records the rest as collectable cells. It then tops up
 * the ticket's bonus feeder to five together with the collector's count, flattens the symbols into
 * grid order and hands them to the slots. RevealInEnded sends a prize to the win display or into
 * the chosen bonus.
 */
using System;
using System.Collections.Generic;
using Games.RTR2._Scripts.Grid;
using Grid.OldModularGrid;
using Newtonsoft.Json.Linq;
using PassKit;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

namespace Games.RTR2._Scripts
{
    public class RTR_GameController : GameController
    {
        public const SymbolType PinkBag = (SymbolType) 20;
        public const SymbolType RedBag = (SymbolType) 21;
        public const SymbolType BlueBag = (SymbolType) 22;
        public const SymbolType GreenBag = (SymbolType) 23;

        public const string PinkBagName = "p20";
        public const string RedBagName = "p21";
        public const string BlueBagName = "p22";
        public const string GreenBagName = "p23";

        private const string TICKET = "BILHETE: ";


        /// <summary>
        /// Bonuses looked up by index in GetBonus.
        /// </summary>
        [SerializeField] private List<BonusBase> bonusList = new List<BonusBase>();


        private float defaultQualityShadowDistance;
        private float defaultUrpShadowDistance;

        /// <summary>
        /// Applied to both QualitySettings and the URP asset in Start.
        /// </summary>
        private const float targetShadowDistance = 10f;

        // Skin Weights Settings
        private UnityEngine.SkinWeights defaultSkinWeights;

        InputMode currentInputMode;

        [SerializeField] private RTR_BaseGameCharacterAnimController characterAnimController;
        [SerializeField] private RTR_FeederCollector collector;
        [SerializeField] private MainButtonBar mainButtonBar;
        [SerializeField] private BaseModularGridReveal gridReveal;


        /// <summary>
        /// Order matters: FindSubstitue and FindSubstituteInFirstThreeColumns return the first
        /// entry of this array that the scanned symbols lack.
        /// </summary>
        string[] payingSymbols =
        {
            SymbolType.p0.ToString(), SymbolType.p1.ToString(), SymbolType.p2.ToString(), SymbolType.p3.ToString(),
            SymbolType.p4.ToString(), SymbolType.p5.ToString(), SymbolType.p6.ToString(), SymbolType.p7.ToString()
        };

        /// <summary>
        /// Static events, so listeners can subscribe without a reference to the controller; they
        /// outlive this instance, so subscribers must detach themselves.
        /// </summary>
        public static Action OnServerTicketRecived;
        public static Action OnServerTicketFail;
        public static Action<InputMode> OnInputModeChanged;

        /// <summary>
        /// Per-symbol count of feeders on the current ticket, keyed by the three feeder names added
        /// in Start. CanSubstitue indexes it, so Start must run before any grid data is created.
        /// </summary>
        private Dictionary<string, int> newFeederCountData = new Dictionary<string, int>();

        [SerializeField] private TextMeshPro ticketIDTxt;
        /// <summary>
        /// Feeder counts for the ticket being built; they are reset at the top of CreateGridData
        /// and raised by UpdateFeederCounts.
        /// </summary>
        private int newDiamondCount;
        private int newTNTCount;
        private int newCoinBagCount;


        public int CurrentWager { get; private set; }

        /// <summary>
        /// Casts the active render pipeline asset; it must be a URP asset, or the shadow code
        /// fails.
        /// </summary>
        private UniversalRenderPipelineAsset urp =>
            (UniversalRenderPipelineAsset) GraphicsSettings.currentRenderPipeline;

        public List<BonusBase> BonusList => bonusList;

        protected override void Start()
        {
            newFeederCountData.Add(SymbolType.p11.ToString(), 0); //Diamond
            newFeederCountData.Add(SymbolType.p12.ToString(), 0); //TNT
            newFeederCountData.Add(SymbolType.p13.ToString(), 0); //ChasingBag

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            base.Start();

            this.OnInputModeChangedEvent += HandleInputChange;

            // The defaults are saved before new values are forced, so OnDestroy can put the
            // originals back.
            SaveDefaultShadowDistance();
            SetShadowDistanceValues(targetShadowDistance, targetShadowDistance);
            logger.BOTH_DEBUG(GameLogCategory.Gameplay,
                $"FENTEDOR - ShadowDistance forced to {targetShadowDistance}");

            // Save and set skinweights to highest level
            SaveDefaultSkinWeights();
            SetSkinWeights(SkinWeights.Unlimited);
            logger.BOTH_DEBUG(GameLogCategory.Gameplay, "FENTEDOR - 3D SkinWeights forced to UNLIMITED");

            // Subscribed through a lambda, so this handler cannot be removed in OnDestroy.
            grid.OnRevealSymbolsInStartedEvent += () => { Singleton<SoundManager>.Instance.PlaySingle("DFR2_reel_spin"); };

            GameTerminal.Instance.OnServerTicketIdRecieved += SetCurrentTicketId;
            GameTerminal.Instance.OnLocalTicketIdRecieved += SetCurrentLocalTicketId;
            GameTerminal.Instance.OnLocalServerTicketRecieved += SetLocalServerTicketId;
        }

        private void SetLocalServerTicketId(string ticketId)
        {
            ticketIDTxt.text = TICKET + ticketId;
        }

        private void SetCurrentTicketId()
        {
            var ticketJson = JObject.Parse(JObject.Parse(GameTerminal.Instance.currentTicket)["ticket"]?.ToString());
            var ticketID = ticketJson["id"]?.ToString();

            ticketIDTxt.text = TICKET + com.telbeno.cabinet.Cabinet.model.pixCurrentTicketID;
        }

        private void SetCurrentLocalTicketId()
        {
            ticketIDTxt.text = TICKET + GameTerminal.Instance.CurrentLocalTicketId;
        }

        /// <summary>
        /// Caches the mode and rebroadcasts it on the static OnInputModeChanged.
        /// </summary>
        private void HandleInputChange(InputMode mode)
        {
            currentInputMode = mode;
            OnInputModeChanged?.Invoke(currentInputMode);
        }

        private void OnWagerChanged(int wager)
        {
            CurrentWager = wager;
        }

        /// <summary>
        /// Undoes both overrides made in Start and detaches the terminal handlers before the base
        /// cleanup runs.
        /// </summary>
        protected override void OnDestroy()
        {
            // Return defaults when exiting game
            SetShadowDistanceValues(defaultQualityShadowDistance, defaultUrpShadowDistance);
            logger.BOTH_DEBUG(GameLogCategory.Gameplay,
                $"FENTEDOR - ShadowDistance reverted to project default");

            SetSkinWeights(defaultSkinWeights);
            logger.BOTH_DEBUG(GameLogCategory.Gameplay,
                "FENTEDOR - 3D SkinWeights reverted to project default");

            GameTerminal.Instance.OnServerTicketIdRecieved -= SetCurrentTicketId;
            GameTerminal.Instance.OnLocalTicketIdRecieved -= SetCurrentLocalTicketId;
            GameTerminal.Instance.OnLocalServerTicketRecieved -= SetLocalServerTicketId;

            base.OnDestroy();
        }

        /// <summary>
        /// Routes the end of the reveal. With no grid data, or with no prize, control goes to base
        /// handling. A prize in a normal game plays the win clip and goes to the win display. In a
        /// bonus game with a CurrentBonus, the feature clip plays and the bonus starts; without
        /// one, the prize is only shown. base.RevealInEnded runs only in the first two cases.
        /// </summary>
        public override void RevealInEnded()
        {
            if (grid.currentData == null)
            {
                logger.ERROR(GameLogCategory.Debug, "FENTEDOR - CurrentData is NULL");
                base.RevealInEnded();
                return;
            }

            int winAmount = grid.currentData.totalPrize;

            if (winAmount > 0)
            {
                // IsBonus is read from the controller's currentData, while the prize comes from
                // grid.currentData.
                if (!currentData.IsBonus)
                {
                    characterAnimController.PlayWinClip();
                    AddToWinOutputs(winAmount, false);
                }
                else
                {
                    if (CurrentBonus)
                    {
                        characterAnimController.PlayFeatureWinClip();
                        StartBonus();
                    }
                    else
                    {
                        AddToWinOutputs(winAmount, false);
                    }
                }
            }
            else
            {
                base.RevealInEnded();
            }
        }

        /// <summary>
        /// The prize event fires before the win display updates. CashAmount grows here only without
        /// cabinet integration or in LocalSamples input mode; otherwise only the display changes.
        /// </summary>
        public override void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
        {
            InvokeOnPrizeWinEvent();

            layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);

            if (!gameTerminal.cabinetIntegration || inputMode == InputMode.LocalSamples)
            {
                CashAmount += amount;
            }
        }

        /// <summary>
        /// Logs an error and returns null when index is past the end of bonusList.
        /// </summary>
        protected override BonusBase GetBonus(int index)
        {
            if (index >= bonusList.Count)
            {
                Debug.LogError($"Could not find bonus for index:{index}");
                return null;
            }

            return bonusList[index];
        }

        public override void StartBonus()
        {
            base.StartBonus();
            // Starts the bonus at BonusIndex and then raises the bonus scene event.
            StartBonusScene();
        }

        public override void StartBonusScene()
        {
            StartTargetBonus(BonusIndex);
            // Raised even when StartTargetBonus found no bonus and returned early.
            InvokeOnStartBonusScene();
        }

        /// <summary>
        /// Starts the bonus at index with the bonus prize. The bonus plays its transition in after
        /// this, so only the started-event hook is removed (the bonus raises it again from its
        /// transition) and the transition handlers stay attached.
        /// </summary>
        private void StartTargetBonus(int index)
        {
            var bonus = GetBonus(index);
            if (bonus == null)
            {
                return;
            }

            bonus.OnBonusStartedEvent -= StartBonusScene;
            InBonusScene = true;
            bonus.StartBonus(BonusPrize);
        }

        protected override AbstractGridData CreateGridData(string ticket, AbstractGrid gridParam)
        {
            // Reset for each ticket, so the counters hold only symbols on this ticket.
            newDiamondCount = newTNTCount = newCoinBagCount = 0;


            RTR_GridData gridData =
                new RTR_GridData(ticket, gridParam.RevealDirection, TopSymbolsExpectation, UseScatterExpectation,
                    gridParam.RevealPerColumn, gridParam.ExpectationSymbols, gridParam.RemovedSymbolsForScatterExpectations);
            // The clamp range is inclusive, from 0 to BonusCount.
            gridData.bonusIndex = Mathf.Clamp(gridData.bonusIndex, 0, BonusCount);
            // sym is the ticket's own array, so substitutions written below are seen by
            // FindSubstitue when it handles later cells.
            string[][] sym = gridData.currentTicket.play.symbols;

            for (int i = 0; i < sym.Length; i++)
            {
                for (int j = 0; j < sym[i].Length; j++)
                {
                    if (sym[i][j] == SymbolType.p11.ToString() || sym[i][j] == SymbolType.p12.ToString() ||
                        sym[i][j] == SymbolType.p13.ToString())
                    {
                        // Counted before the substitution check, so an occurrence that gets
                        // replaced still adds to the new count used by the top-up below.
                        UpdateFeederCounts(sym[i][j]);
                        // CanSubstitue reads the dictionary entry just written for this symbol, so
                        // the total it checks includes this occurrence.
                        if (CanSubstitue(gridData, sym[i][j]))
                        {
                            gridData.currentTicket.play.symbols[i][j] = FindSubstitue(sym);
                        }
                        else
                        {
                            gridData = AddCollectableCoordinates(gridData, new Vector2Int(i, j));
                        }
                    }
                }
            }

            if (gridData.currentTicket.play.gameplay != null)
            {
                if (gridData.currentTicket.play.gameplay.bonus == SymbolType.p11.ToString())
                {
                    // Tops up the bonus feeder to five in total. Example: the collector holds 2
                    // diamonds and this ticket added 1, so count = 5 - 3 = 2 cells become p11.
                    // With 5 or more already, nothing is added.
                    var count = 5 - (collector.GetFeederCount(SymbolType.p11.ToString()) + newDiamondCount);
                    if (count > 0)
                    {
                        gridData = AddMissingCollectables(gridData, count, SymbolType.p11);
                    }
                }
                else if (gridData.currentTicket.play.gameplay.bonus == SymbolType.p12.ToString())
                {
                    var count = 5 - (collector.GetFeederCount(SymbolType.p12.ToString()) + newTNTCount);
                    if (count > 0)
                    {
                        gridData = AddMissingCollectables(gridData, count, SymbolType.p12);
                    }
                }
                else if (gridData.currentTicket.play.gameplay.bonus == SymbolType.p13.ToString())
                {
                    var count = 5 - (collector.GetFeederCount(SymbolType.p13.ToString()) + newCoinBagCount);
                    if (count > 0)
                    {
                        gridData = AddMissingCollectables(gridData, count, SymbolType.p13);
                    }
                }
            }

            // Must follow every edit to the ticket array, because it copies the final strings into
            // gridData.symbols.
            gridData = UpdateSymbolList(gridData);

            if (SelectedInputMode == InputMode.Server)
            {
                // In Server mode this event is also raised by OnServerTicketArrival.
                OnServerTicketRecived?.Invoke();
            }


            // Each slot must be an RTR_GridSlot holding an RTR_GridSlotSymbol, and
            // gridData.symbols needs at least one entry per slot.
            for (int i = 0; i < grid.Slots.Count; i++)
            {
                ((grid.Slots[i] as RTR_GridSlot)
                    .SlotSymbol as RTR_GridSlotSymbol).SetFinalSymbol(gridData.symbols[i]);
            }

            return gridData;
        }

        /// <summary>
        /// Flattens the column-major ticket (symbols[column][row]) row by row, so row i, column j
        /// lands at index i * Bounds.x + j. With Bounds.x = 5, row 1, column 2 becomes index 7.
        /// Parsing ignores case and throws on a name that SymbolType lacks.
        /// </summary>
        private RTR_GridData UpdateSymbolList(RTR_GridData gridData)
        {
            List<string> newSymList = new List<string>();

            for (int i = 0; i < grid.Bounds.y; i++)
            {
                for (int j = 0; j < grid.Bounds.x; j++)
                {
                    newSymList.Add(gridData.currentTicket.play.symbols[j][i]);
                }
            }

            for (int i = 0; i < gridData.symbols.Length; i++)
            {
                gridData.symbols[i] = (SymbolType) Enum.Parse(typeof(SymbolType), newSymList[i], true);
            }

            return gridData;
        }

        /// <summary>
        /// Creates the collectables list on first use and adds each cell only once; the same
        /// gridData object is returned.
        /// </summary>
        private RTR_GridData AddCollectableCoordinates(RTR_GridData gridData, Vector2Int coords)
        {
            if (gridData.collectablesData == null)
            {
                gridData.collectablesData = new CollectablesData();
                gridData.collectablesData.coordsList = new List<Vector2Int>();
            }

            if (!gridData.collectablesData.coordsList.Contains(coords))
            {
                gridData.collectablesData.coordsList.Add(coords);
            }

            string symbol = gridData.currentTicket.play.symbols[coords.x][coords.y];

            return gridData;
        }

        /// <summary>
        /// Bumps the counter of the matching feeder and mirrors it into newFeederCountData; any
        /// other symbol changes nothing.
        /// </summary>
        private void UpdateFeederCounts(string symbol)
        {
            if (symbol == SymbolType.p11.ToString())
            {
                newDiamondCount++;
                newFeederCountData[symbol] = newDiamondCount;
            }

            if (symbol == SymbolType.p12.ToString())
            {
                newTNTCount++;
                newFeederCountData[symbol] = newTNTCount;
            }

            if (symbol == SymbolType.p13.ToString())
            {
                newCoinBagCount++;
                newFeederCountData[symbol] = newCoinBagCount;
            }
        }

        /// <summary>
        /// Places missingFeeder copies of bonusType on random cells that do not already hold it,
        /// overwriting whatever symbol was there, and records and counts each one. Random.Range
        /// with ints excludes the upper bound, and the row range comes from column 0, so columns
        /// are taken to be of equal length.
        /// </summary>
        private RTR_GridData AddMissingCollectables(RTR_GridData gridData, int missingFeeder, SymbolType bonusType)
        {
            for (int i = 0; i < missingFeeder; i++)
            {
                Vector2Int coords = new Vector2Int(Random.Range(0, gridData.currentTicket.play.symbols.Length),
                    Random.Range(0, gridData.currentTicket.play.symbols[0].Length));

                // Redraws until the cell differs from bonusType, so a new placement never lands on
                // an existing one or on another new one.
                while (gridData.currentTicket.play.symbols[coords.x][coords.y] == bonusType.ToString())
                {
                    coords = new Vector2Int(Random.Range(0, gridData.currentTicket.play.symbols.Length),
                        Random.Range(0, gridData.currentTicket.play.symbols[0].Length));
                }

                gridData = AddCollectableCoordinates(gridData, new Vector2Int(coords.x, coords.y));
                gridData.currentTicket.play.symbols[coords.x][coords.y] = bonusType.ToString();

                UpdateFeederCounts(gridData.currentTicket.play.symbols[coords.x][coords.y]);
            }


            return gridData;
        }

        #region ShadowDistanceForcer

        private void SaveDefaultShadowDistance()
        {
            defaultQualityShadowDistance = QualitySettings.shadowDistance;
            defaultUrpShadowDistance = urp.shadowDistance;
        }

        private void SetShadowDistanceValues(float qualityValue, float urpValue)
        {
            QualitySettings.shadowDistance = qualityValue;
            urp.shadowDistance = urpValue;
        }
        #endregion

        #region SkinWeights forcer
        private void SaveDefaultSkinWeights()
        {
            defaultSkinWeights = QualitySettings.skinWeights;
        }

        private void SetSkinWeights(UnityEngine.SkinWeights limit)
        {
            QualitySettings.skinWeights = limit;
        }

        #endregion
        /// <summary>
        /// Decides whether a feeder occurrence is swapped for a paying symbol, using total =
        /// collector count + count on this ticket. With no gameplay data, it is always swapped. If
        /// the bonus equals this symbol, it is kept. With no bonus, it is kept while the total is
        /// at most 4. With a different bonus, or with no bonus and a total above 4, it is swapped
        /// when the total is 4 or more. Example: bonus p12, symbol p11, collector 3 and this is the
        /// first p11, so the total is 4 and it is swapped; with collector 2 it is kept.
        /// </summary>
        private bool CanSubstitue(RTR_GridData gridData, string symbolType)
        {
            if (gridData.currentTicket.play.gameplay != null)
            {
                var bonus = gridData.currentTicket.play.gameplay.bonus;

                // String.Compare treats null as less than any string, so a null bonus with a total
                // above 4 falls through to the check below as a mismatch.
                if (bonus == null &&
                    (collector.GetFeederCount(symbolType) + newFeederCountData[symbolType]) <= 4)
                {
                    return false;
                }

                if (String.Compare(bonus, symbolType) != 0)
                {
                    if ((collector.GetFeederCount(symbolType) + newFeederCountData[symbolType]) >= 4)
                        return true;
                    return false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first paying symbol absent from the whole ticket. If all eight appear, a
        /// ticket holding "wild1" gets one absent from all but its last two columns; any other
        /// ticket gets a random paying symbol that appears at most once.
        /// </summary>
        string FindSubstitue(string[][] symbols)
        {
            List<string> symInTicket = new List<string>();
            for (int i = 0; i < symbols.Length; i++)
            {
                for (int j = 0; j < symbols[i].Length; j++)
                {
                    if (!symInTicket.Contains(symbols[i][j]))
                        symInTicket.Add(symbols[i][j]);
                }
            }

            for (int i = 0; i <
                        payingSymbols.Length; i++)
            {
                if (!symInTicket.Contains(payingSymbols[i]))
                {
                    return payingSymbols[i];
                }
            }

            if (DoesContainsWild(symbols))
            {
                return FindSubstituteInFirstThreeColumns(symbols);
            }
            else
            {
                return getRandomSymbol(symbols);
            }
        }

        bool DoesContainsWild(string[][] symbols)
        {
            for (int i = 0; i < symbols.Length; i++)
            {
                for (int j = 0; j < symbols[i].Length; j++)
                {
                    if (symbols[i][j] == "wild1")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        string FindSubstituteInFirstThreeColumns(string[][] symbols)
        {
            List<string> symInTicket = new List<string>();
            // Skips the last two columns, so on a five-column ticket it scans the first three; it
            // falls back to p0 when every paying symbol is present there.
            for (int i = 0; i < symbols.Length - 2; i++)
            {
                for (int j = 0; j < symbols[i].Length; j++)
                {
                    if (!symInTicket.Contains(symbols[i][j]))
                        symInTicket.Add(symbols[i][j]);
                }
            }

            for (int i = 0; i <
                        payingSymbols.Length; i++)
            {
                if (!symInTicket.Contains(payingSymbols[i]))
                {
                    return payingSymbols[i];
                }
            }

            return SymbolType.p0.ToString();
        }

        /// <summary>
        /// Counts each symbol in the ticket, then picks at random among the paying symbols seen
        /// once or not at all.
        /// </summary>
        string getRandomSymbol(string[][] symbols)
        {
            Dictionary<string, int> symbolCounts = new Dictionary<string, int>();

            for (int i = 0; i < symbols.Length; i++)
            {
                for (int j = 0; j < symbols[i].Length; j++)
                {
                    if (!symbolCounts.ContainsKey(symbols[i][j]))
                    {
                        symbolCounts.Add(symbols[i][j], 1);
                    }
                    else
                    {
                        symbolCounts[symbols[i][j]]++;
                    }
                }
            }

            List<string> newSymList = new List<string>();

            for (int i = 0;
                 i < payingSymbols.Length;
                 i++)
            {
                if (symbolCounts.ContainsKey(payingSymbols[i]) && symbolCounts[payingSymbols[i]] == 1)
                {
                    newSymList.Add(payingSymbols[i]);
                }
                else if (!symbolCounts.ContainsKey(payingSymbols[i]))
                {
                    newSymList.Add(payingSymbols[i]);
                }
            }

            return newSymList.GetRandom();
        }

        /// <summary>
        /// Raises OnServerTicketRecived in Server mode before the base processes the ticket.
        /// </summary>
        public override void OnServerTicketArrival(string rawTicket, int[] balances)
        {
            if (SelectedInputMode == InputMode.Server)
            {
                OnServerTicketRecived?.Invoke();
            }

            base.OnServerTicketArrival(rawTicket, balances);
        }

        /// <summary>
        /// Raises OnServerTicketFail only in Server mode; no base handler runs here.
        /// </summary>
        public override void OnServerTicketFailed()
        {
            if (SelectedInputMode == InputMode.Server)
            {
                OnServerTicketFail?.Invoke();
            }
        }

        /// <summary>
        /// Server mode only adds a log line; the local game always starts through base.
        /// </summary>
        public override void PlayLocalGame(int? ticketId = null)
        {
            if (SelectedInputMode == InputMode.Server)
            {
                Debug.Log("...PLAY LOCAL GAME...");
            }

            base.PlayLocalGame(ticketId);
        }
    }
}
