/*
 * Shows an overlay with a ticket's barcode and amount after printing fails, and keeps that ticket
 * until the overlay is dismissed. While the overlay is up, the PRINTER_FAIL hardware context
 * routes button presses here, and a collect or cash-out press closes it.
 */
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using com.telbeno.common.utils;
using UnityEngine;
using UnityEngine.UI;

public class PrinterFailedScreen : GameTerminalScreen<PrinterFailedScreen>
{

    [SerializeField]
    private Text barcode;

    private TicketInfo _lastTicketInfo = null;

    public void Load(TicketInfo info)
    {
        barcode.text = $"CÓDIGO DE BARRAS: {info.barcode}  ({MoneyUtils.centsToDollarString(info.amountInCents)})";

        ActivateOverlay();
        _lastTicketInfo = info;
    }

    public override void ActivateOverlay()
    {
        base.ActivateOverlay();
        GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.PRINTER_FAIL, (ctx) =>
        {
            if (ctx.type == ControlEventType.BUTTON_DOWN)
            {
                if (ctx.action == ButtonAction.COLLECT_PRIMARY ||
                    ctx.action == ButtonAction.COLLECT_SECONDARY ||
                    ctx.action == ButtonAction.CASHOUT)
                {
                    Disable();
                }
            }
        });
    }

    public override void Disable()
    {
        // RetreatCashout runs for every ticket except a cash-out ticket while
        // disabledScreen.canCashout() is true. For example, a cash-out ticket at a moment when
        // cash-out is not allowed still triggers it.
        if (!(_lastTicketInfo.type == TicketType.CASHOUT && GameTerminal.Instance.screenController.disabledScreen.canCashout()))
        {
            GameTerminal.Instance.screenController.disabledScreen.RetreatCashout();
        }
        // Cleared so that the next Load starts without the previous ticket.
        _lastTicketInfo = null;
        base.Disable();
        GameTerminal.Instance.hardwareControl.contextExit(ControlContext.PRINTER_FAIL);
    }

}
