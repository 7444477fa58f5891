/*
 * Shows one prize per configured symbol on a pay table and refreshes it on every wager change.
 * After the game-ready event it reads the current paytable at each wager change. Each output gets
 * its symbol's paytable prize or, for a bonus symbol with no such element, the highest bonus
 * prize. SymbolOutput.SetText formats the value once and sends it to every assigned text and
 * event.
 */
using com.telbeno.common.log;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVIA
{
    public class ELNEVIA_EasyPayTableUI : MonoBehaviour
    {
        /// <summary>
        /// One pay-table entry: the symbol, the optional text targets that receive its prize, and
        /// the events raised with it.
        /// </summary>
        [Serializable]
        protected struct SymbolOutput
        {
            public SymbolType type;
            public Text outputText;
            public TMP_Text outputTMPro;
            public List<TMP_Text> outputAuxTMProList;
            public UnityEngine.Events.UnityEvent<string> OnTextValueChangeEvent;
            public UnityEngine.Events.UnityEvent<int> OnValueChangeEvent;
            /// <summary>
            /// Composite format string whose {0} receives the formatted cash value.
            /// </summary>
            public string format;
            public bool includeDecimals;

            /// <summary>
            /// Drops the first character of PulltabsUtility.FormatCash's result. includeDecimals is
            /// passed negated as its second argument.
            /// </summary>
            public string FormatCash(int value) => PulltabsUtility.FormatCash(value, !includeDecimals).Remove(0, 1);

            /// <summary>
            /// Unassigned targets are skipped. OnValueChangeEvent gets the raw integer, and
            /// OnTextValueChangeEvent gets the final string.
            /// </summary>
            public void SetText(int prizeValue)
            {
                string text = string.Format(format, FormatCash(prizeValue));

                if (outputText)
                {
                    outputText.text = text;
                }

                if (outputTMPro)
                {
                    outputTMPro.text = text;
                }

                if (outputAuxTMProList != null)
                {
                    for (int i = 0; i < outputAuxTMProList.Count; i++)
                    {
                        outputAuxTMProList[i].text = text;
                    }
                }

                OnValueChangeEvent?.Invoke(prizeValue);
                OnTextValueChangeEvent?.Invoke(text);
            }
        }

        [SerializeField]
        private SymbolOutput[] output;

        static List<SymbolType> bonusSymbols;
        /// <summary>
        /// Built lazily, and rebuilt whenever the list is null or empty.
        /// </summary>
        public static List<SymbolType> BonusSymbols
        {
            get
            {
                if (bonusSymbols == null || bonusSymbols.Count <= 0)
                    bonusSymbols = new List<SymbolType>()
                    {
                      SymbolType.HERONS, SymbolType.GIGANTICA, SymbolType.MORPHO, SymbolType.URANIIDAE, SymbolType.GOLD_BIRD, SymbolType.SYMBOL_RECYCLING_110
                    };
                return bonusSymbols;
            }
        }

        private void Start()
        {
            // The wager subscription waits until the game is ready, so the first update uses a
            // loaded paytable.
            Singleton<AbstractGameController>.Instance.OnGameReadyEvent += OnGameReadyEvent;
        }

        private void OnGameReadyEvent()
        {
            Singleton<AbstractGameController>.Instance.OnWagerChangeEvent += OnWagerChange;
        }

        /// <summary>
        /// IfInstanceNotNull skips the unsubscribe when the controller is already gone.
        /// </summary>
        private void OnDestroy()
        {
            Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
            {
                gameController.OnWagerChangeEvent -= OnWagerChange;
            });
        }

        /// <summary>
        /// The wager argument itself is not read. A null paytable leaves every text as it was.
        /// </summary>
        private void OnWagerChange(int wager)
        {
            var paytable = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable();
            if (paytable != null)
            {
                UpdatePrizes(paytable);
            }
        }

        private void UpdatePrizes(PaytableValues paytable)
        {
            for (int i = 0; i < output.Length; i++)
            {
                // Looks up the symbol's paytable element, called with the arguments true and 3.
                var element = paytable.GetPaytableElement(output[i].type, true, 3);
                if (element != null)
                {
                    output[i].SetText(element.prize);
                }
                else if (IsBonusSymbol(output[i].type))
                {
                    var bonusPrize = paytable.GetHighestPrizeForBonus(output[i].type);
                    // A zero bonus prize is logged but still written to the outputs.
                    if (bonusPrize == 0)
                    {
                        log.PLAYER_DEBUG(LogCategory.COMPONENT, $"Received prize 0 for {output[i].type}");
                    }

                    output[i].SetText(bonusPrize);
                }
            }
        }

        public static bool IsBonusSymbol(SymbolType symbol)
        {
            return BonusSymbols.Contains(symbol);
        }

        private static readonly ILog log = LoggerFactory.getLogger(typeof(ELNEVIA_EasyPayTableUI));
    }
}
