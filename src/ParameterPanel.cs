/*
 * Shows the subset of device fields that matches a device type, hiding all of them first and
 * making each shown field editable or read-only.
 */
using UnityEngine;



public class ParameterPanel : MonoBehaviour

{

    public ParameterField port;

    public ParameterField baud;

    public ParameterField stop;

    public ParameterField parity;

    public ParameterField address;

    public ParameterField layout;



    public void hideAllParameters()

    {

        port.gameObject.SetActive(false);

        baud.gameObject.SetActive(false);

        stop.gameObject.SetActive(false);

        parity.gameObject.SetActive(false);

        address.gameObject.SetActive(false);

        layout.gameObject.SetActive(false);

    }



    /// <summary>
    /// Port, baud, stop and parity are shown, while address and layout stay hidden.
    /// </summary>
    public void showRs232Parameters(bool editable)

    {

        hideAllParameters();



        port.gameObject.SetActive(true);

        port.setEditable(editable);



        baud.gameObject.SetActive(true);

        baud.setEditable(editable);



        stop.gameObject.SetActive(true);

        stop.setEditable(editable);



        parity.gameObject.SetActive(true);

        parity.setEditable(editable);

    }



    /// <summary>
    /// Port and address only, while baud, stop, parity and layout stay hidden.
    /// </summary>
    public void showNv200Parameters(bool editable)

    {

        hideAllParameters();



        port.gameObject.SetActive(true);

        port.setEditable(editable);



        address.gameObject.SetActive(true);

        address.setEditable(editable);

    }



    /// <summary>
    /// Shows the four RS-232 fields plus layout, five in all, each with the same editable flag.
    /// </summary>
    public void showPSA66Parameters(bool editable)

    {

        hideAllParameters();



        showRs232Parameters(editable);



        layout.gameObject.SetActive(true);

        layout.setEditable(editable);

    }
}
