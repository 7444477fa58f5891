/*
 * Handles the pix in, pix out and sync buttons by opening pix screens through the terminal's
 * screen controller. When pix is not authenticated, both the in and out buttons open the install
 * screen instead.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using UnityEngine;

public class PixButton : MonoBehaviour
{
    public void PixInClicked()
    {
        if (!isOperationAllowed())
        {
            return;
        }

        if (!Cabinet.model.IsPixAuthenticated)
        {
            // Show the install screen, which starts the install routine
            GameTerminal.Instance.screenController.pixInstallScreen.Activate();
            return;
        }
        
        GameTerminal.Instance.screenController.pixInScreen.Activate();
    }

    public bool canCashout()
    {
        return (Cabinet.model.credit_meter > 0);
    }

    public void PixOutClicked()
    {
        if (!isOperationAllowed())
        {
            return;
        }
        // The withdraw screen opens only when pix is authenticated and the credit meter is above
        // zero; with zero credit the click does nothing.
        if (!Cabinet.model.IsPixAuthenticated)
        {
            GameTerminal.Instance.screenController.pixInstallScreen.Activate();
        }
        else if (canCashout())
        {
            GameTerminal.Instance.screenController.pixWithdrawScreen.Activate();
        }
    }

    public void PixSyncClicked()
    {
        Cabinet.network.pixSyncBalance();
    }

    private bool isOperationAllowed()
    {
        HardwareControl control = GameTerminal.Instance.hardwareControl;
        // The in and out clicks are accepted only in attract mode or operator context; the sync
        // click has no such check.
        if (control.ContextOwner == ControlContext.ATTRACT_MODE || control.ContextOwner == ControlContext.OPERATOR)
        {
            return true;
        }

        return false;
    }
}
