/*
 * Calls FireGroup from Awake, so the group fires on initialisation.
 */
using UnityEngine;

public class FireEvent_OnAwake : GroupOfEvents
{
    private void Awake()
    {
        FireGroup();
    }
}
