/*
 * Fills a flare help section from the current paytable. It writes two header texts that both end
 * with the same denomination and payout lines, then two pairs of aligned columns: split ticket
 * values with their counts, and flare ticket values with their counts. ResetState scrolls both
 * lists back to the top.
 */
using UnityEngine;
using UnityEngine.UI;
using SlotsGame.SharedResources;

public class Help_FlarePopulator : Help_ContentSection
{
    [Header("Static References")]
    [SerializeField]
    private Text flareTextDisplay;
    [SerializeField]
    private Text singlePrizesHeader;
    [SerializeField]
    private Text prizesHeader;

    [SerializeField] private Text singlePrizes;
    [SerializeField] private Text singlePrizesQuantity;

    [SerializeField] private Text prizes;
    [SerializeField] private Text tickets;

    [SerializeField] private ScrollRect scroll;
    [SerializeField] private ScrollRect scroll02;

    [SerializeField] private VerticalLayoutGroup contentHolder;
    [SerializeField] private VerticalLayoutGroup contentHolder02;

    // Per-Game References
    [Header("Per-Game References")]
    [SerializeField]
    private string autoClose = "ON";

    // Dynamic Values
    private string flareDisplay;

    public override void ResetState()
    {
        base.ResetState();

        if (scroll != null)
        {
            // Normalized (0, 1) is the top-left of the scroll content.
            scroll.normalizedPosition = new Vector2(0f, 1f);
        }

        if (scroll02 != null)
        {
            scroll02.normalizedPosition = new Vector2(0f, 1f);
        }
    }

    public override void Populate(GameServerData gameServerData)
    {
        var paytable = gameServerData.GetCurrentPaytable();
        var paytableSplit = gameServerData.GetCurrentPaytableSplit();

        // Both headers are rebuilt from empty on each call, so repeated Populate calls do not
        // stack text.
        singlePrizesHeader.text = "";
        prizesHeader.text = "O ganho total pode ser uma combinação de um ou mais prêmios individuais abaixo\n";

        singlePrizesHeader.text += "Custo por jogada: " + paytable.Denomination.FormatCash() + "\n";
        prizesHeader.text += "Custo por jogada: " + paytable.Denomination.FormatCash() + "\n";

        singlePrizesHeader.text += $"O retorno ao jogador é: {paytable.Payout}%\n\n";
        prizesHeader.text += $"O retorno ao jogador é: {paytable.Payout}%\n\n";

        singlePrizes.text = "";
        singlePrizesQuantity.text = "";

        foreach (var ticketValue in paytableSplit.TotalSplitTicketValues)
        {
            // Zero-value entries are left out of both columns, which keeps value and count lines
            // paired.
            if (ticketValue.value == 0)
                continue;

            // Each line is prefixed with a newline so the two columns stay row-aligned. Values 5,
            // 0, 10 with counts 3, 7, 1 give lines for 5 and 10 and for counts 3 and 1, and each
            // text starts with a blank line.
            singlePrizes.text += "\n" + ticketValue.value.FormatCash();
            singlePrizesQuantity.text += "\n" + ticketValue.amount.ToString();
        }

        singlePrizes.text += "\n";
        singlePrizesQuantity.text += "\n";

        prizes.text = "";
        tickets.text = "";

        foreach (var ticketValue in paytable.TotalFlareTicketValues)
        {
            if (ticketValue.value == 0)
                continue;

            prizes.text += "\n" + ticketValue.value.FormatCash();
            tickets.text += "\n" + ticketValue.amount.ToString();
        }

        prizes.text += "\n";
        tickets.text += "\n";
    }
}
