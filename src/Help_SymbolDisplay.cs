using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SlotsGame.SharedResources;

/// <summary>
/// Display one row representing a symbol in the help screen
/// Includes the symbol representation ,amount won, label, symbol texts, prize, wild prize (if any)
/// </summary>
public class Help_SymbolDisplay : MonoBehaviour
{
    [Header("References")]
    [SerializeField] protected Image image;

    [SerializeField] protected Text prize;

    [SerializeField] protected Text wild;

    [SerializeField] protected Text matches;

    [SerializeField] protected GameObject background;

    [SerializeField] protected GameObject backgroundNoWild;

    [Header("Winners")]
    [SerializeField] protected Text winners;

    [SerializeField] protected Text wildWinners;

    [Header("Config")] public SymbolType symbolType;

    public bool multiplePaytableElements = false;

    public paytableEelementDisplay[] paytableDisplayElements;

    [System.Serializable]
    public struct paytableEelementDisplay
    {
        public Text prize;

        public Text winners;

        public int requiredSymbols;
    }

    /// <summary>
    /// Fills a single-prize row. A wild multiplier of exactly 0 hides the wild column and shows the
    /// no-wild background instead.
    /// </summary>
    public virtual void Populate(PaytableElement paytableElement, GameServerData.SymbolVisualPreset symbolPreset,
        float wildMultiplier)
    {
        image.sprite = symbolPreset.sprite;

        prize.text = PulltabsUtility.FormatCash(paytableElement.prize);

        SetupWinnersField(paytableElement, winners);

        // remove wild text and background if there is no wild multiplier
        if (wildMultiplier == 0)
        {
            // The wild text is optional, but both backgrounds must be assigned.
            if (wild != null)
                wild.text = "";

            SetWinnerText(wildWinners, string.Empty);
            backgroundNoWild.SetActive(true);
            background.SetActive(false);
            return;
        }

        // Truncated: 150 × 1.5 gives 225, while 5 × 0.5 gives 2.5 and shows 2.
        var wildPrize = (int)(paytableElement.prize * wildMultiplier);

        if (wild != null)
            wild.text = PulltabsUtility.FormatCash(wildPrize);

        SetupWinnersField(paytableElement, wildWinners, true);

        backgroundNoWild.SetActive(false);
        background.SetActive(true);
    }

    protected void SetupWinnersField(PaytableElement paytableElement, Text winnerText,
        bool wild = false)
    {
        //if wild is true wild winners is selected, otherwise winners
        var winners = wild
            ? paytableElement.wildWinners
            : paytableElement.winners;
        
        //if winners exist, show them, otherwise show '*'
        var text = winners > 0
            ? winners.ToString()
            : "*";

        SetWinnerText(winnerText, text);
    }

    /// <summary>
    /// Each display slot takes the first paytable element with the same required symbol count. A
    /// slot with no match shows "-" and "*".
    /// </summary>
    public virtual void Populate(List<PaytableElement> paytableElements, GameServerData.SymbolVisualPreset symbolPreset,
        float wildMultiplier)
    {
        image.sprite = symbolPreset.sprite;

        foreach (var displayElement in paytableDisplayElements)
        {
            var element = paytableElements.Find(e => e.requiredSymbols == displayElement.requiredSymbols);

            if (element != null)
            {
                displayElement.prize.text = PulltabsUtility.FormatCash(element.prize);
                SetupWinnersField(element, displayElement.winners);
                continue;
            }

            displayElement.prize.text = "-";
            SetWinnerText(displayElement.winners, "*");
        }
    }

    /// <summary>
    /// A null target only logs a warning, so rows may leave winners fields unassigned.
    /// </summary>
    protected void SetWinnerText(Text target, string text)
    {
        //some prizes do not have Winners field, in this case, we ignore it
        if (target != null)
        {
            target.text = text;
            return;
        }

        Debug.LogWarning("Winners text component is null!");
    }
}
