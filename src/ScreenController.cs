/*
 * Holds scene references to the cabinet's screens so other code can reach them through one
 * component. Awake disables a few screens and subscribes to the carousel-activated event, which
 * closes the insufficient-balance popup; OnDestroy unsubscribes. Every frame it asks the disabled
 * screen to check whether it should be showing.
 */
using UnityEngine;
using com.telbeno.common.model;

/// <summary>
/// Class that stores references to many game screens
/// </summary>
public class ScreenController : MonoBehaviour
{
    public LobbyScreen lobbyScreen;
    public StartupScreen startupScreen;
    public DownloadScreen downloadScreen;
    public EnrollmentScreen enrollmentScreen;
    public DisabledScreen disabledScreen;
    public InsufficientBalanceScreen insufficientBalanceScreen;
    public CashOutScreen cashOutScreen;
    public JackpotScreen jackpotScreen;
    public PixInstallScreen pixInstallScreen;
    public PixInScreen pixInScreen;
    public PixQRCodeScreen pixQRCodeScreen;
    public PixWithdrawScreen pixWithdrawScreen;
    public PixChangeKeyScreen pixChangeKeyScreen;
    public PrinterFailedScreen printerFailedScreen;
    public OperatorMenuScreen operatorMenuScreen;
    public ErrorScreen errorScreen;
    public DropScreen dropScreen;
    public TiltScreen tiltScreen;
    public OverlayMiscScreen overlayMiscScreen;
    public OpenQuarterScreen openQuarterScreen;
    public SyncCreditsPanel syncCreditsPanel;
    public AutoCashoutScreen autoCahoutScreen;
    public PixConfirmBetPopup pixConfirmBetPopup;

    void Awake()
    {
        // Only the enrollment, cash-out, error and drop screens are reset here; the others keep
        // their scene state.
        DisableAll();
        com.telbeno.cabinet.Cabinet.model.onCarrousellActivated += DisablePopups;
    }

    void OnDestroy()
    {
        // Unsubscribing stops the model event from calling into this destroyed component.
        com.telbeno.cabinet.Cabinet.model.onCarrousellActivated -= DisablePopups;
    }

    /// <summary>
    /// Passing false leaves the cash-out screen as it is and still disables the other three.
    /// </summary>
    public void DisableAll(bool cashotScreen = true)
    {
        // The null-conditional calls skip any of these screens that is not assigned.
        enrollmentScreen?.Disable();
        
        if (cashotScreen)
        {
            cashOutScreen?.Disable();
        }

        errorScreen?.Disable();
        dropScreen?.Disable();
    }

    private void DisablePopups()
    {
        // Disable is called only when the popup is actually showing.
        if (insufficientBalanceScreen.gameObject.activeSelf)
        {
            insufficientBalanceScreen.Disable();
        }
    }

    public void Update()
    {
        // Runs every frame, so the disabled screen is checked continuously, not only when an event
        // fires.
        disabledScreen.CheckIfShouldDisabledScreenBeActive();
    }
}
