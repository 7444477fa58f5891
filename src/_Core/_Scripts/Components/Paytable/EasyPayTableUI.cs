/*
 * Shows paytable prizes for a configured list of symbols, refreshed each time the game controller
 * reports a wager change. Start waits for the controller's game-ready event before subscribing to
 * wager changes, and OnDestroy removes that subscription if the controller still exists. Each
 * change looks up the current paytable and writes each symbol's prize, formatted as cash, into a
 * Text, a TMP text, extra TMP texts and two UnityEvents.
 */
using System.Collections.Generic;
using com.telbeno.common.log;
using SlotsGame.SharedResources;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace _Core._Scripts.Components.Paytable
{
    /// <summary>
    /// Updates the associated components according to a SymbolType, which
    /// is used to decide which prize to display. The format of each output is
    /// used to decide how to format the prize to be displayed.
    /// </summary>
    public class EasyPayTableUI : MonoBehaviour
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(EasyPayTableUI));

        [System.Serializable]
        protected struct SymbolOutput
        {
            public SymbolType type;
            public Text outputText;
            public TMP_Text outputTMPro;
            public List<TMP_Text> outputAuxTMProList;
            public UnityEvent<string> OnTextValueChangeEvent;
            public UnityEvent<int> OnValueChangeEvent;
            public string format;
            public bool includeDecimals;

            public string FormatCash(int value)
            {
                // The second argument is the negation of includeDecimals, and the first character
                // of the formatted result is removed before display.
                return PulltabsUtility.FormatCash(value, !includeDecimals).Remove(0, 1);
            }

            public void SetText(int prizeValue)
            {
                // The cash text fills the {0} placeholder of format; a format without one shows
                // only its literal text, and a null format makes string.Format throw.
                string prizeStr = string.Format(format, FormatCash(prizeValue));

                // Unity's bool conversion skips targets that are unassigned or destroyed, so any
                // of these outputs may be left unset.
                if (outputText)
                {
                    outputText.text = prizeStr;
                }

                if (outputTMPro)
                {
                    outputTMPro.text = prizeStr;
                }

                if (outputAuxTMProList != null)
                {
                    for (int i = 0; i < outputAuxTMProList.Count; i++)
                    {
                        outputAuxTMProList[i].text = prizeStr;
                    }
                }

                OnValueChangeEvent?.Invoke(prizeValue);
                OnTextValueChangeEvent?.Invoke(prizeStr);
            }
        }

        [SerializeField] private SymbolOutput[] output;

        private void Start()
        {
            Singleton<AbstractGameController>.Instance.OnGameReadyEvent += OnGameReadyEvent;
        }

        private void OnGameReadyEvent()
        {
            // Wager changes are only listened to once the game is ready, so no prizes are shown
            // before then.
            Singleton<AbstractGameController>.Instance.OnWagerChangeEvent += OnWagerChange;
        }

        private void OnDestroy()
        {
            // The controller may already be gone during teardown, so the wager handler is removed
            // only when an instance still exists.
            Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
            {
                gameController.OnWagerChangeEvent -= OnWagerChange;
            });
        }

        /// <summary>
        /// Updates the prices for the current wager to be displayed.
        /// </summary>
        private void OnWagerChange(int wager)
        {
            PaytableValues currentPaytable = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable();
            if (currentPaytable != null)
            {
                UpdatePrizes(currentPaytable);
            }
        }

        /// <summary>
        /// Updates output prizes for the current paytable.
        /// </summary>
        private void UpdatePrizes(PaytableValues paytable)
        {
            for (int i = 0; i < output.Length; i++)
            {
                PaytableElement paytableElement = paytable.GetPaytableElement(output[i].type, maxRequiredSymbols: true);
                if (paytableElement != null)
                {
                    output[i].SetText(paytableElement.prize);
                }
                else
                {
                    // Symbols with no paytable element show a prize only if they are bonus
                    // symbols; other symbols keep whatever text they already had.
                    if (PulltabsUtility.IsBonusSymbol(output[i].type))
                    {
                        int prize = paytable.GetHighestPrizeForBonus(output[i].type);
                        if(prize == 0)
                        {
                            // A zero prize is only logged and is still written out, so the outputs
                            // show zero.
                            log.PLAYER_DEBUG(LogCategory.RULES, $"Received prize 0 for {output[i].type}");
                        }
                        output[i].SetText(prize);
                    }
                }
            }
        }
    }
}
