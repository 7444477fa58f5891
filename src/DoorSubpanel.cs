/*
 * Shows door meter counts on operator-panel labels and keeps re-reading them through a repeating
 * routine while the panel is enabled. Awake caches the meter API. OnEnable starts the routine, and
 * OnDisable stops the coroutine handle that OnEnable stored.
 */
using com.telbeno.common.meters;
using com.telbeno.cabinet;
using System;
using UnityEngine;

public class DoorSubpanel : OperatorPanel
{
    IMeterAPI meterApi;

    [Serializable]
    public struct DoorMeter
    {
        public string name;
        public SecureStorageKey count;
        public TextLabel label;

        public void SetCreditMeter(IMeterAPI meterApi)
        {
            // Door meters hold only a count, so the label gets the raw meter number with no cash
            // formatting.
            label.SetLabelDesc(name, "" + meterApi.getMeterValue(count));
        }
    }

    public DoorMeter[] doorMeters;

    public DoorMeter[] closedDoorMeters;

    Coroutine updateRoutine;

    void Awake()
    {
        meterApi = Cabinet.ramManager.Meters;
    }

    void OnEnable()
    {
        updateRoutine = InvokeAlternatives.InvokeRepeating(this, 0, 0.3f, () => { UpdateDoorMeters(); });
    }

    void OnDisable()
    {
        StopCoroutine(updateRoutine);
    }

    void UpdateDoorMeters()
    {
        for (int i = 0; i < doorMeters.Length; i++)
        {
            doorMeters[i].SetCreditMeter(meterApi);
        }

        for (int i = 0; i < closedDoorMeters.Length; i++)
        {
            closedDoorMeters[i].SetCreditMeter(meterApi);
        }
    }
}
