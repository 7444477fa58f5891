/*
 * Shows a countdown before an automatic cashout. A caller passes the elapsed time to
 * SetCashoutTime, which shows the screen once 15 or fewer whole seconds remain and writes the
 * message. Update hides the screen whenever the hardware control context is in neither of the two
 * cashout states.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using TMPro;
using UnityEngine;


public class AutoCashoutScreen : GameTerminalScreen<AutoCashoutScreen>
{
    [SerializeField] private TextMeshProUGUI targetText;

    private const int SCREEN_TRIGGER_TIME = 15; // Display this screen when remaining time <= SCREEN_TRIGGER_TIME seconds
    private const string prefix = "Um saque automático será realizado para sua conta em ";
    private const string sufix = " segundos";

    private void Update()
    {
        if(hardwareControl.ContextOwner != ControlContext.CASHOUT && hardwareControl.ContextOwner != ControlContext.PROCESSING_CASHOUT)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void SetCashoutTime(float acumulatedTime) {
        // The cast truncates toward zero: a timer of 60 with 45.5 elapsed gives 14, and 70 elapsed
        // gives -10, which is clamped to 0 below.
        int timeLeft = (int)(Cabinet.model.autocashoutTimer - acumulatedTime);
        if(timeLeft < 0) timeLeft = 0;

        if(timeLeft <= SCREEN_TRIGGER_TIME)
        {
            this.gameObject.SetActive(true);
        } else
        {
            this.gameObject.SetActive(false);
        }

        SetUIText(timeLeft.ToString());
    }

    private void SetUIText(string time) {
		targetText.text = prefix + time + sufix;
	}
}
