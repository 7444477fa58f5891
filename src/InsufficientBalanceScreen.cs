/*
 * Popup opened by ShowInsufficientPopup without hiding other screens and closed by its button
 * through Disable. Disable returns early when already hidden, so the base log and deactivation run
 * once per close.
 */
using UnityEngine.UI;
using UnityEngine;

public class InsufficientBalanceScreen : GameTerminalScreen<InsufficientBalanceScreen>
{
    [SerializeField] private Button closeBTN;

    private void Start()
    {
        closeBTN.onClick.AddListener(Disable);
    }

    public void ShowInsufficientPopup()
    {
        gameObject.SetActive(true);
    }

    public override void Disable()
    {
        if (!gameObject.activeSelf) return;
        base.Disable();
    }
}
