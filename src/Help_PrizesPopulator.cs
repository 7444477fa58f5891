/*
 * Fills the prizes help section. Each paytable element goes to the symbol display registered for
 * its type, and each bonus flare's ticket values go into the matching bonus flare display.
 * Constructor builds the type-to-display map once from child components. Populate depends on that
 * map and logs and skips elements that have no preset or display.
 */
using System.Collections.Generic;
using UnityEngine;
using com.telbeno.common.log;
using SlotsGame.SharedResources;

public class Help_PrizesPopulator : Help_ContentSection
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(Help_PrizesPopulator));

    [SerializeField]
    private Help_FlareBonusDisplay[] bonusFlareDisplays;
    private Dictionary<SymbolType, Help_SymbolDisplay> symbolDisplays = null;
    private Help_SymbolDisplay[] symbolDisplaysInHierarchy;

    public override void Constructor()
    {
        base.Constructor();

        // The map is built only on the first call, and later Constructor calls reuse it. For a
        // repeated symbol type, the first display found keeps the entry and each later one is
        // logged and skipped.
        if (symbolDisplays == null)
        {
            symbolDisplays = new Dictionary<SymbolType, Help_SymbolDisplay>();
            symbolDisplaysInHierarchy = GetComponentsInChildren<Help_SymbolDisplay>();

            foreach (Help_SymbolDisplay symbolDisplay in symbolDisplaysInHierarchy)
            {
                if (symbolDisplays.ContainsKey(symbolDisplay.symbolType))
                {
                    logger.ERROR(GameLogCategory.INFRA,
                        "SymbolDisplays dictionary already contains a entry for symbol: ",
                        symbolDisplay.symbolType);
                    continue;
                }

                symbolDisplays.Add(symbolDisplay.symbolType, symbolDisplay);
            }
        }
    }

    public override void Populate(GameServerData _serverData)
    {
        var paytable = _serverData.GetCurrentPaytable();

        var paytableElements = new List<PaytableElement>(paytable.Elements);

        foreach (var element in paytableElements)
        {
            GameServerData.SymbolVisualPreset preset =
                _serverData.GetSymbolPresets(element.type);

            if (preset == null)
            {
                Debug.LogError($"Found no preset for {element.type} in {_serverData.name}");
                continue;
            }

            if (!symbolDisplays.ContainsKey(element.type))
            {
                Debug.LogError($"Found no display for key [{element.type}]");
                continue;
            }

            // Displays flagged for multiple elements receive every element of that type, once per
            // matching element; other displays get just this one element.
            if (symbolDisplays[element.type].multiplePaytableElements)
            {
                symbolDisplays[element.type].Populate(
                paytableElements.FindAll((e) => e.type == element.type),
                preset, paytable.WildMultiplier);
            }
            else
            {
                symbolDisplays[element.type].Populate(
                    element,
                    preset, paytable.WildMultiplier);
            }
        }
        
        for (int i = 0; i < paytable.BonusFlares.Length; i++)
        {
            // Flares beyond the available displays are dropped after one warning.
            if (i > bonusFlareDisplays.Length - 1)
            {
                logger.PLAYER_WARNING(GameLogCategory.INFRA,
                    $"More bonusFlares than BonusFlare UI elements. This will cause missing information in GameInfo window.");
                break;
            }

            var flare = paytable.BonusFlares[i];
            // Texts are cleared and rebuilt with one newline-prefixed line per ticket value, so
            // prize and ticket rows line up; unlike the flare section, zero values are kept.
            bonusFlareDisplays[i].Prizes.text = "";
            bonusFlareDisplays[i].Tickets.text = "";

            for (int j = 0; j < flare.ticketValues.Length; j++)
            {
                bonusFlareDisplays[i].Prizes.text +=
                    "\n" + paytable.BonusFlares[i].ticketValues[j].value.FormatCash(true);
                bonusFlareDisplays[i].Tickets.text +=
                    "\n" + paytable.BonusFlares[i].ticketValues[j].amount;
            }
        }
        // The section's canvas group is set fully visible once filling ends.
        canvasGroup.alpha = 1f;
    }
}
