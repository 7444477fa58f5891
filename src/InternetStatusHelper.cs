/*
 * Polls the operating system's connection state every three seconds of unscaled time. When the
 * result differs from Cabinet.status.online, it stores the new value and dispatches
 * INTERNET_CONNECTIVITY_CHANGED to the cabinet state machine with a fresh Guid.
 */
using System;
using System.Runtime.InteropServices;
using com.telbeno.cabinet;
using com.telbeno.cabinet.fsm;
using com.telbeno.utils;
using UnityEngine;

public class InternetStatusHelper : MonoBehaviour {
    IntPtr connectionDescriptionPtr;
    float lastCheck = 0;

	// Use this for initialization
	void Start() {
        this.connectionDescriptionPtr = Marshal.AllocHGlobal(8);
	}

    void Update() {
        lastCheck += Time.unscaledDeltaTime;
        if(lastCheck > 3) {
            bool isConnected = SOUtils.InternetGetConnectedState(connectionDescriptionPtr, 0);
            if(isConnected != Cabinet.status.online) {
                Cabinet.status.online = isConnected;
                Cabinet.FSM.DispatchEventInStates(CabinetStateEventType.INTERNET_CONNECTIVITY_CHANGED, isConnected, System.Guid.NewGuid());
            }
            lastCheck = 0;
        }
    }
}
