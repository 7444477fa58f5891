/*
 * Shows bill-acceptor meter counts and amounts on operator-panel labels. The labels are refreshed
 * in Awake and again each time the panel is enabled. Each CreditMeter entry pairs a count key and
 * a value key with one label, and both arrays are filled the same way.
 */
using com.telbeno.common.meters;
using com.telbeno.cabinet;
using System;
using UnityEngine;

public class BillAcceptorSubpanel : OperatorPanel
{
    IMeterAPI meterApi;

    [Serializable]
    public struct CreditMeter
    {
        public string name;
        public SecureStorageKey count;
        public SecureStorageKey value;
        public TextLabel label;

        public void SetCreditMeter(IMeterAPI meterApi)
        {
            // A COINS value key shows only the count. Any other key shows the count, a CRLF, then
            // the amount cast to int and formatted as cash. That amount is read through
            // Cabinet.ramManager.Meters, not through the API passed in.
            if (value == SecureStorageKey.COINS)
            {
                label.SetLabelDesc(name, "" + meterApi.getMeterValue(count));
            }
            else
            {

                label.SetLabelDesc(name, "" + meterApi.getMeterValue(count) + "\r\n" + PulltabsUtility.FormatCash((int)Cabinet.ramManager.Meters.getMeterValue(value), false));
            }
        }
    }

    public CreditMeter[] creditMeters;

    public CreditMeter[] creditDropMeters;

    void Awake()
    {
        meterApi = Cabinet.ramManager.Meters;
        // Awake and OnEnable both refresh the labels, so the values are current on first load and
        // again on every re-show.
        UpdateCreditMeters();
    }

    void OnEnable()
    {
        meterApi = Cabinet.ramManager.Meters;
        UpdateCreditMeters();
    }

    void UpdateCreditMeters()
    {
        for (int i = 0; i < creditMeters.Length; i++)
        {
            creditMeters[i].SetCreditMeter(meterApi);
        }

        for (int i = 0; i < creditDropMeters.Length; i++)
        {
            creditDropMeters[i].SetCreditMeter(meterApi);
        }
    }
}
