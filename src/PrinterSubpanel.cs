/*
 * Refreshes printer and drop printer meter labels every half second while enabled, starting right
 * away, and stops the repeating routine on disable.
 */
using TMPro;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using UnityEngine;
using UnityEngine.UI;

public class PrinterSubpanel : OperatorPanel
{
    private com.telbeno.common.meters.IMeterAPI meterApi;
    
    [System.Serializable]
    public struct PrinterMeter
    {
        public string name;
        public com.telbeno.common.meters.SecureStorageKey count;
        public com.telbeno.common.meters.SecureStorageKey value;
        public bool cash;
        public TextLabel label;

        /// <summary>
        /// Cash meters read the value key from Cabinet.ramManager.Meters, cast to int and formatted
        /// as cash; other meters show the count key from the given API as a plain number.
        /// </summary>
        public void SetPrinterMeter(com.telbeno.common.meters.IMeterAPI meterApi)
        {
            if (cash)
            {
                label.SetLabelDesc(name,PulltabsUtility.FormatCash((int)Cabinet.ramManager.Meters.getMeterValue(value)));
                return;
            }
            label.SetLabelDesc(name,meterApi.getMeterValue(count).ToString());
        }
    }

    /// <summary>
    /// Both arrays are updated the same way; each entry pairs a label with its meter keys.
    /// </summary>
    public PrinterMeter[] printerMeters;
    public PrinterMeter[] dropPrinterMeters;

    private Coroutine updateRoutine;
    
    private void Awake()
    {
        meterApi = Cabinet.ramManager.Meters;
    }

    private void OnEnable()
    {
        // The returned coroutine is kept so OnDisable can stop this exact routine.
        updateRoutine = this.InvokeRepeating(0f, 0.5f, delegate
        {
            UpdatePrinterMeters();
        });
    }

    private void OnDisable()
    {
        StopCoroutine(updateRoutine);
    }

    private void UpdatePrinterMeters()
    {
        for (int i = 0; i < printerMeters.Length; i++)
        {
            printerMeters[i].SetPrinterMeter(meterApi);
        }


        for (int i = 0; i < dropPrinterMeters.Length; i++)
        {
            dropPrinterMeters[i].SetPrinterMeter(meterApi);
        }
    }
}
