/*
 * Shows this screen and its reconnecting notification only while the network manager reports
 * OFFLINE. Start subscribes to status changes and applies the current status at once, so the
 * screen is correct before the first change.
 */
using com.telbeno.cabinet;
using UnityEngine;

public class NetworkStatusScreen : MonoBehaviour
{
    [Header("Notification References")]
    public TiltNotification reconnecting;
    
    private void Start()
    {
        Cabinet.network.networkManager.networkStatusChanged += OnNetworkStatusChanged;
        OnNetworkStatusChanged(Cabinet.network.networkManager.currentStatus);
    }

    private void OnNetworkStatusChanged(com.telbeno.common.network.NetworkManager.NetworkStatus status)
    {
        var active = status == com.telbeno.common.network.NetworkManager.NetworkStatus.OFFLINE;
        gameObject.SetActive(active);
        reconnecting.Activate(active);
    }
    

    void Update()
    {
        
    }
}
