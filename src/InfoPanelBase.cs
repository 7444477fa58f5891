/*
 * Shows the play counter, wager, total win and cash in optional TMP labels, and republishes each
 * formatted string through a matching event so other views can mirror it. SetInitialState caches
 * both play counters, fills every value and clears the total win. The single-value setters then
 * update one value at a time. The play label is rebuilt by UpdatePlays whenever either counter
 * changes. A missing label is skipped, but its event still fires.
 */
using com.telbeno.common.log;
using TMPro;
using UnityEngine;

public class InfoPanelBase : MonoBehaviour
{
    #region Variables

    #region References

    [SerializeField] protected TMP_Text playsText;
    [SerializeField] protected TMP_Text wagerText;
    [SerializeField] protected TMP_Text totalWinText;
    [SerializeField] protected TMP_Text cashText;

    public TMP_Text PlaysTextCompoenent { get { return playsText; } }
    public TMP_Text WagerTextCompoenent { get { return wagerText; } }
    public TMP_Text TotalWinTextCompoenent { get { return totalWinText; } }
    public TMP_Text CashTextCompoenent { get { return cashText; } }

    /// <summary>
    /// Each event carries exactly the text written to its label, including an empty string when the
    /// total win is cleared.
    /// </summary>
    public event System.Action<string> OnPlaysValueChangedEvent;
    public event System.Action<string> OnWagerValueChangedEvent;
    public event System.Action<string> OnTotalWinValueChangedEvent;
    public event System.Action<string> OnCashValueChangedEvent;

    #endregion

    #region Settings

    /// <summary>
    /// {0} receives the current play and {1} the total, so play 3 of 10 gives "3 DE 10".
    /// </summary>
    [SerializeField] protected string playsDraftText = "{0} DE {1}";

    #endregion

    #region Current State

    protected int currentPlay;
    protected int totalPlays;

    #endregion

    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(InfoPanelBase));
    #endregion

    #region Unity Methods
    #endregion

    #region Public Methods

    public virtual void SetInitialState(int totalPlays, int currentWager, int currenCash, int currentPlay = 1)
    {
        this.currentPlay = currentPlay;
        this.totalPlays = totalPlays;

        // The wager alone is formatted with true as the second FormatCash argument; cash and total
        // win use the one-argument form.
        string wagerTextValue = PulltabsUtility.FormatCash(currentWager, true);
        wagerText?.SetText(wagerTextValue);
        InvokeOnWagerValueChanged(wagerTextValue);

        // The total win is blanked rather than shown as zero until SetTotalWin is called.
        totalWinText?.SetText(string.Empty);
        InvokeOnTotalWinValueChanged(string.Empty);

        string cashTextValue = PulltabsUtility.FormatCash(currenCash);
        cashText?.SetText(cashTextValue);
        InvokeOnCashValueChanged(cashTextValue);
        
        // This runs after both counters are assigned, so the first play text reflects the new
        // pair.
        UpdatePlays();

        logger.PLAYER_INFO(LogCategory.GameView, "SetInitialState: Total Plays: ", totalPlays,
            " Current Wager: ", currentWager, " Current Cash ", currenCash);
    }

    public virtual void SetPlay(int currentPlay)
    {
        this.currentPlay = currentPlay;
        UpdatePlays();
        
        logger.PLAYER_INFO(LogCategory.GameView, "Set Current Play: ", currentPlay);
    }

    public virtual void SetTotalPlays(int totalPlays)
    {
        this.totalPlays = totalPlays;
        UpdatePlays();
        
        logger.PLAYER_INFO(LogCategory.GameView, "Set Total Plays: ", totalPlays);
    }

    public virtual void SetTotalWin(int totalWin)
    {
        string value = PulltabsUtility.FormatCash(totalWin);
        totalWinText?.SetText(value);
        InvokeOnTotalWinValueChanged(value);
        
        logger.PLAYER_INFO(LogCategory.GameView, "Set Total Win: ", value);
    }

    public virtual void SetCash(int amount)
    {
        string value = PulltabsUtility.FormatCash(amount);
        cashText?.SetText(value);
        InvokeOnCashValueChanged(value);
        
        logger.PLAYER_INFO(LogCategory.GameView, "Set Cash: ", value);
    }

    #endregion

    /// <summary>
    /// The base version both writes the label and raises OnPlaysValueChangedEvent, so subscribers
    /// see every play-text change made here.
    /// </summary>
    protected virtual void UpdatePlays()
    {
        string value = string.Format(playsDraftText, currentPlay, totalPlays);
        playsText?.SetText(value);
        InvokeOnPlaysValueChanged(value);
    }

    /// <summary>
    /// With no subscribers, the null-conditional invoke does nothing.
    /// </summary>
    protected void InvokeOnPlaysValueChanged(string value) => OnPlaysValueChangedEvent?.Invoke(value);
    protected void InvokeOnWagerValueChanged(string value) => OnWagerValueChangedEvent?.Invoke(value);
    protected void InvokeOnTotalWinValueChanged(string value) => OnTotalWinValueChangedEvent?.Invoke(value);
    protected void InvokeOnCashValueChanged(string value) => OnCashValueChangedEvent?.Invoke(value);
}
