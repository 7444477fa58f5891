/*
 * Fills text labels with the cabinet's identity, configuration and device versions each time the
 * panel is activated. Every value is read again from Cabinet.model and Cabinet.HAL inside
 * Activate, so the labels do not change while the panel stays open.
 */
using com.telbeno.cabinet;
using TMPro;
using UnityEngine;

public class InformationPanel : OperatorPanel
{
    [SerializeField]
    TextMeshProUGUI serial;
    [SerializeField]
    TextMeshProUGUI alias;
    [SerializeField]
    TextMeshProUGUI security;
    [SerializeField]
    TextMeshProUGUI version;
    [SerializeField]
    TextMeshProUGUI appname;
    [SerializeField]
    TextMeshProUGUI applocation;
    [SerializeField]
    TextMeshProUGUI deviceid;
    [SerializeField]
    TextMeshProUGUI pixterminalid;
    [SerializeField]
    TextMeshProUGUI serverurl;
    [SerializeField]
    TextMeshProUGUI printer;
    [SerializeField]
    TextMeshProUGUI billacceptor;

    void UpdateInfo()
    {
        serial.text = Cabinet.model.serial_number.Value;
        alias.text = GetAlias();
        security.text = Cabinet.model.security_key.Value;
        version.text = Cabinet.model.version.Value;
        appname.text = Cabinet.model.app_name.Value;
        // Shows the site id in parentheses, then the site name; for example, id 12 and name "Main"
        // give "(12) Main".
        applocation.text = "(" + Cabinet.model.id_site + ") " + Cabinet.model.siteConfig.site_name;
        deviceid.text = Cabinet.model.id_gaming_device_installation.ToString();
        string pixId = Cabinet.model.pixTerminalID.Value;
        // A null id is replaced with an empty string before it is written to the label.
        if (string.IsNullOrEmpty(pixId))
        {
            pixId = string.Empty;
        }
        this.pixterminalid.text = pixId;
        serverurl.text = Cabinet.model.serverUrl.Value;
        printer.text = Cabinet.HAL.ticketprinter.getVersion();
        // Shows the bill acceptor's getVersion result and its getBootVersion result, joined by " -
        // ".
        billacceptor.text = Cabinet.HAL.billacceptor.getVersion() + " - " + Cabinet.HAL.billacceptor.getBootVersion();
    }

    private string GetAlias()
    {
        string alias = Cabinet.model.alias.Value;
        string terminalID = Cabinet.model.pixTerminalID.Value ?? string.Empty;

        // The comparison ignores case. For example, alias "AB1" with terminal id "ab1" shows
        // "AB1", and terminal id "X9" shows "AB1-X9". A null terminal id counts as empty, which
        // gives "AB1-".
        if (alias.ToUpper().Equals(terminalID.ToUpper()))
        {
            return alias;
        }
        else
        {
            return alias + "-" + terminalID;
        }
    }

    public override void Activate()
    {
        base.Activate();
        UpdateInfo();
    }
}
