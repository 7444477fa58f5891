/*
 * One row of the per-game meter list. initialize stores the game name, form id and wager, and
 * fills the title, form and wager texts. refreshMeters then uses the stored game and formId to
 * read the played and won counts and amounts, both lifetime and since the last drop. initialize
 * has to run before refreshMeters, because every meter lookup uses the fields it sets.
 */
using com.telbeno.common.meters;
using TMPro;
using UnityEngine;

public class GameContainer : MonoBehaviour
{
    /// <summary>
    /// These four indexes address both text arrays. Each array needs at least four entries, in the
    /// order: count played, value played, count won, value won.
    /// </summary>
    const int GAME_METER_COUNT_PLAYED = 0;
    const int GAME_METER_VALUE_PLAYED = 1;
    const int GAME_METER_COUNT_WON = 2;
    const int GAME_METER_VALUE_WON = 3;

    public TextMeshProUGUI gameTitleText;
    public TextMeshProUGUI formIdText;
    public TextMeshProUGUI wagerText;
    public TextMeshProUGUI[] gameMetersText;
    public TextMeshProUGUI[] gameMetersSinceDropText;

    string game;
    string formId;
    int wager;

    public void initialize(string game, string formId, int wager, int displayIndex)
    {
        this.game = game;
        this.formId = formId;
        this.wager = wager;

        // displayIndex is the caller's running position. For example, index 3 with game "Bingo"
        // shows "3. Bingo".
        gameTitleText.text = $"{displayIndex}. {game}";
        formIdText.text = formId;
        wagerText.text = PulltabsUtility.FormatCash(wager, false);
    }

    public void refreshMeters(IMeterAPI meters)
    {
        gameMetersText[GAME_METER_COUNT_PLAYED].text = meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_COUNT_PLAYED).ToString();
        // Value meters are cast to int and formatted as cash. Count meters are shown with plain
        // ToString.
        gameMetersText[GAME_METER_VALUE_PLAYED].text = PulltabsUtility.FormatCash((int)meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_VALUE_PLAYED), false);
        gameMetersText[GAME_METER_COUNT_WON].text = meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_COUNT_WON).ToString();
        gameMetersText[GAME_METER_VALUE_WON].text = PulltabsUtility.FormatCash((int)meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_VALUE_WON), false);

        // These are the same four slots as above, filled from the since-drop meter keys.
        gameMetersSinceDropText[GAME_METER_COUNT_PLAYED].text = meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_COUNT_PLAYED_SINCE_DROP).ToString();
        gameMetersSinceDropText[GAME_METER_VALUE_PLAYED].text = PulltabsUtility.FormatCash((int)meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_VALUE_PLAYED_SINCE_DROP), false);
        gameMetersSinceDropText[GAME_METER_COUNT_WON].text = meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_COUNT_WON_SINCE_DROP).ToString();
        gameMetersSinceDropText[GAME_METER_VALUE_WON].text = PulltabsUtility.FormatCash((int)meters.getGameMeter(game, formId, SecureStorageKey.GAME_METER_VALUE_WON_SINCE_DROP), false);
    }
}
