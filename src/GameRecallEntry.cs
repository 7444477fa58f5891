/*
 * Shows one game recall log entry as a list row. Load stores the entry, its panel and its row
 * index, then writes the formatted texts through the base row. A click switches the panel to
 * details mode and loads the same entry there.
 */
using com.telbeno.common.log;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameRecallEntry : LogLine
{

    [Header("Game Recall")]
    [SerializeField] private GameRecallPanel gameRecall;

    private com.telbeno.cabinet.log.GameRecallLog _entry;
    private int _rowIndex;
    private readonly ILog logger = LoggerFactory.getLogger(typeof(GameRecallEntry));

    /// <summary>
    /// The panel switches to details even when the details view ignores this Load because another
    /// load is still running.
    /// </summary>
    public void OnEntryClick() {
        logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "GameRecall Capture #" + _rowIndex + " Clicked.");
        gameRecall.EnableDetails();
        gameRecall.detailsMode.Load(_entry);
    }

    public void Load(com.telbeno.cabinet.log.GameRecallLog entry, GameRecallPanel panel, int rowIndex)
    {
        gameRecall = panel;
        _entry = entry;
        _rowIndex = rowIndex;
        SetLineGameRecallEntry(entry);
        // The row index's parity alternates the row colour.
        SetLineColorType(rowIndex % 2);
    }

    public void SetLineGameRecallEntry(com.telbeno.cabinet.log.GameRecallLog entry)
    {
        string timestamp = entry.beginGamePlay.ToString("<b>MMM dd, yyyy HH:mm:ss tt</b>").ToUpper();
        string gameName = entry.game;
        string gameID = $"ID: {entry.gameId}";
        // Keeps only the GUID text before its first hyphen, the first eight hex digits, as a short
        // play id.
        string gameplayID = entry.gameplayId.ToString().Split('-')[0];
        string gameWager = $"Wager: { MoneyFormatter.format(entry.wager, true)}";
        // Uses the same prize rule as the details view: pre 500, wager 50 and post 450 give 0,
        // which is shown without bold.
        int prizeValue = entry.postBalance - entry.preBalance + entry.wager;
        string gamePrize = $"Prize: { MoneyFormatter.format(prizeValue, true)}";
        if (prizeValue != 0)
        {
            gamePrize = "<b>" + gamePrize + "</b>";
        }
        string balanceBefore = $"Before: { MoneyFormatter.format(entry.preBalance, true)}";
        string balanceAfter = $"After: { MoneyFormatter.format(entry.postBalance, true)}";

        SetLineTexts(
                timestamp,
                gameName,
                gameID,
                gameplayID,
                gameWager,
                gamePrize,
                balanceBefore,
                balanceAfter
                );
    }
}
