/*
 * Keeps one state object of type T per paytable, keyed by payout, denomination and form id, and
 * stores them all as one JSON string in PlayerPrefs. The dictionary is the working copy: Save
 * copies it into the serialized prefsIds and states lists, and Load rebuilds it from those lists.
 * LoadOrCreate is the usual entry point and leaves a saved entry under the key either way.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using UnityEngine;
using static PulltabsUtility;

[Serializable]
public class StatePrefs<T> where T : class, new()
{
    [SerializeField] private string saveKey;

    /// <summary>
    /// Not serialized; prefsIds and states hold its contents at matching indexes for saving.
    /// </summary>
    private Dictionary<PaytablePrefsID, T> statesDictionary = new Dictionary<PaytablePrefsID, T>();
    [SerializeField] private List<PaytablePrefsID> prefsIds = new List<PaytablePrefsID>();
    [SerializeField] private List<T> states = new List<T>();

    public int StatesCount => statesDictionary.Count;
    public string SaveKey => saveKey;

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(T));

    public StatePrefs(PaytableValues[] paytables, string saveKey)
    {
        this.saveKey = saveKey;

        for (int i = 0; i < paytables.Length; ++i)
        {
            PaytableValues paytable = paytables[i];

            // Add throws if two paytables share payout, denomination and form id.
            statesDictionary.Add(PaytablePrefsID.GetPaytablePrefsID(paytable), new T());
        }

        logger.PLAYER_DEBUG(GameLogCategory.INFRA, $"Initialized with {statesDictionary.Count} states.");
    }

    /// <summary>
    /// Adds states for new paytables only; states of paytables no longer listed are kept.
    /// </summary>
    public void Resize(PaytableValues[] paytables)
    {
        foreach (var paytableValue in paytables)
        {
            PaytablePrefsID id = PaytablePrefsID.GetPaytablePrefsID(paytableValue);

            if (!statesDictionary.ContainsKey(id))
                statesDictionary.Add(id, new T());
        }
    }

    /// <summary>
    /// Missing ids get a fresh T, so this never returns null, but the new state is not stored until
    /// Save runs.
    /// </summary>
    public T GetState(PaytableValues currentPaytable)
    {
        PaytablePrefsID id = PaytablePrefsID.GetPaytablePrefsID(currentPaytable);

        if (!statesDictionary.ContainsKey(id))
            statesDictionary.Add(id, new T());

        return statesDictionary[id];
    }

    public void Save()
    {
        // Both lists are cleared first, so repeated saves do not append duplicates.
        prefsIds.Clear();
        states.Clear();

        foreach (KeyValuePair<PaytablePrefsID,T> pair in statesDictionary)
        {
            prefsIds.Add(pair.Key);
            states.Add(pair.Value);
        }

        string json = PulltabsUtility.Serialize(this, true, ESerializer.UnityBuiltIn);
        PlayerPrefs.SetString(SaveKey, json);

        logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Saving " + SaveKey + " Value: " + json);
    }

    /// <summary>
    /// Returns false with target null when the key is absent or the stored text does not
    /// deserialize.
    /// </summary>
    public static bool Load(out StatePrefs<T> target, string saveKey)
    {
        if (PlayerPrefs.HasKey(saveKey))
        {
            string serializedString = PlayerPrefs.GetString(saveKey);
            var loadedPrefs = PulltabsUtility.Deserialize<StatePrefs<T>>(serializedString, true, ESerializer.UnityBuiltIn);

            if (loadedPrefs != null)
            {
                target = loadedPrefs;
                
                // The dictionary is rebuilt from the lists, pairing prefsIds[i] with states[i].
                loadedPrefs.statesDictionary = new Dictionary<PaytablePrefsID, T>();

                for (int i = 0; i < loadedPrefs.prefsIds.Count; ++i)
                {
                    loadedPrefs.statesDictionary.Add(loadedPrefs.prefsIds[i], loadedPrefs.states[i]);
                }

                logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Loaded " + saveKey + " Value: " + serializedString);
                return true;
            }

            logger.PLAYER_ERROR(GameLogCategory.INFRA, "Unable to deserialize: " + saveKey + "!");
            target = null;
            return false;
        }

        logger.PLAYER_WARNING(GameLogCategory.INFRA, "Key " + saveKey + " not found!");
        target = null;
        return false;
    }

    public static StatePrefs<T> LoadOrCreate(string saveKey, PaytableValues[] paytableValues)
    {
        // A loaded set is grown to the current paytables and written back at once.
        if (Load(out StatePrefs<T> target, saveKey))
        {
            target.Resize(paytableValues);
            target.Save();

            return target;
        }
        else
        {
            target = new StatePrefs<T>(paytableValues, saveKey);

            logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Created new " + saveKey + "!");

            target.Save();

            return target;
        }
    }
}

[Serializable]
public struct PaytablePrefsID
{
    public float payout;
    public int denomination;
    public string id;

    /// <summary>
    /// Compares payout as an exact float, so values differing only in the last digit are different
    /// ids.
    /// </summary>
    public bool Equals(PaytablePrefsID p)
    {
        return payout == p.payout && denomination == p.denomination && id == p.id;
    }

    public static bool operator ==(PaytablePrefsID lhs, PaytablePrefsID rhs) => lhs.Equals(rhs);
    public static bool operator !=(PaytablePrefsID lhs, PaytablePrefsID rhs) => !(lhs == rhs);

    public static PaytablePrefsID GetPaytablePrefsID(PaytableValues paytableValue)
    {
        return new PaytablePrefsID { denomination = paytableValue.Denomination, payout = paytableValue.Payout, id = paytableValue.FormId };
    }
}
