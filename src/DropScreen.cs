/*
 * Shows a drop status and the cabinet clock, rewriting the clock text only when the minute
 * changes, in day/month/year and twelve-hour AM/PM form.
 */
using com.telbeno.cabinet;
using TMPro;
using UnityEngine;

public class DropScreen : GameTerminalScreen<DropScreen> {
    private string initialStatus;
    [SerializeField] private TextMeshProUGUI systemTime;

    private System.DateTime? lastUpdate;

    private void Awake() {
        initialStatus = status.text;
    }

    /// <summary>
    /// Each activation puts back the status text captured in Awake.
    /// </summary>
    public override void Activate() {
        base.Activate();
        status.text = initialStatus;
    }

    void Update() {
        System.DateTime dt = Cabinet.HAL.clock.getCurrentDatetime();
        if (!lastUpdate.HasValue || lastUpdate.Value.Minute != dt.Minute) {
            systemTime.text = dt.ToString("dd/MM/yyyy hh:mm tt");
            lastUpdate = dt;
        }
    }
}
