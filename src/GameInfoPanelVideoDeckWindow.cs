/*
 * Mirrors an info panel's four string values (wager, plays, cash and total win) into this game
 * window's text fields. A caller or subclass passes the panel to BindInfoPanelEvents. After that,
 * each change event writes the already formatted string straight into the matching label.
 */
using UnityEngine;

public class GameInfoPanelVideoDeckWindow<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR> : GameVideoDeckWindowBase<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR>
    where GAMECONTROLLER : AbstractGameController
    where GAMELAYOUT : AbstractGameLayout
    where BUTTONBAR : MainButtonBar
{
    [SerializeField]
    private TMPro.TMP_Text wagerText;

    [SerializeField]
    private TMPro.TMP_Text playsText;

    [SerializeField]
    private TMPro.TMP_Text cashText;

    [SerializeField]
    private TMPro.TMP_Text winText;

    /// <summary>
    /// Each handler is removed before it is added, and removing a handler that is not subscribed
    /// does nothing. So calling this again for the same panel leaves exactly one subscription per
    /// event rather than updating a label twice.
    /// </summary>
    protected virtual void BindInfoPanelEvents(InfoPanelBase infoPanel)
    {
        infoPanel.OnCashValueChangedEvent -= InfoPanel_OnCashValueChangedEvent;
        infoPanel.OnCashValueChangedEvent += InfoPanel_OnCashValueChangedEvent;
        infoPanel.OnPlaysValueChangedEvent -= InfoPanel_OnPlaysValueChangedEvent;
        infoPanel.OnPlaysValueChangedEvent += InfoPanel_OnPlaysValueChangedEvent;
        infoPanel.OnTotalWinValueChangedEvent -= InfoPanel_OnTotalWinValueChangedEvent;
        infoPanel.OnTotalWinValueChangedEvent += InfoPanel_OnTotalWinValueChangedEvent;
        infoPanel.OnWagerValueChangedEvent -= InfoPanel_OnWagerValueChangedEvent;
        infoPanel.OnWagerValueChangedEvent += InfoPanel_OnWagerValueChangedEvent;
    }

    protected virtual void InfoPanel_OnWagerValueChangedEvent(string value)
    {
        // The null-conditional call skips a label field that holds no reference.
        wagerText?.SetText(value);
    }

    protected virtual void InfoPanel_OnTotalWinValueChangedEvent(string value)
    {
        winText?.SetText(value);
    }

    protected virtual void InfoPanel_OnPlaysValueChangedEvent(string value)
    {
        playsText?.SetText(value);
    }

    protected virtual void InfoPanel_OnCashValueChangedEvent(string value)
    {
        cashText?.SetText(value);
    }
}
