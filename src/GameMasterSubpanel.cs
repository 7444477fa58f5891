/*
 * Fills game-master meter labels once each time the panel is enabled, with no periodic refresh.
 * Each entry shows either a cash-formatted amount from its value key or a plain count from its
 * count key, as its cash flag selects. Unity runs Awake before the first OnEnable, so the cached
 * API is set by the time the labels are filled.
 */
using com.telbeno.common.meters;
using com.telbeno.cabinet;
using System;
using UnityEngine;

public class GameMasterSubpanel : OperatorPanel
{
    IMeterAPI meterApi;

    [Serializable]
    public struct GameMasterMeter
    {
        public string name;
        public SecureStorageKey count;
        public SecureStorageKey value;
        public bool cash;
        public TextLabel label;

        public void SetMeterLabel(IMeterAPI meterApi)
        {
            // When cash is true, only the value key is read and the count key is ignored. When
            // cash is false, the reverse holds.
            if (cash)
            {
                label.SetLabelDesc(name, PulltabsUtility.FormatCash((int)Cabinet.ramManager.Meters.getMeterValue(value), false));
            }
            else
            {
                label.SetLabelDesc(name, "" + meterApi.getMeterValue(count));
            }
        }
    }

    public GameMasterMeter[] gameMasterMeters;

    public GameMasterMeter[] gameMasterDropMeters;

    void Awake()
    {
        meterApi = Cabinet.ramManager.Meters;
    }

    void OnEnable()
    {
        UpdateGameMasterMeters();
    }

    void OnDisable()
    {

    }

    void UpdateGameMasterMeters()
    {
        for (int i = 0; i < gameMasterMeters.Length; i++)
        {
            gameMasterMeters[i].SetMeterLabel(meterApi);
        }
        for (int i = 0; i < gameMasterDropMeters.Length; i++)
        {
            gameMasterDropMeters[i].SetMeterLabel(meterApi);
        }
    }
}
