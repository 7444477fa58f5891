/*
 * Relays SceneLoader's load-screen fade-end event to the OnScenesLoaded UnityEvent, subscribing in
 * Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class SceneLoaderCallback : MonoBehaviour
{
    public UnityEvent OnScenesLoaded;

    void Awake()
    {
        SceneLoader.OnLoadScreenFadeEndEvent += Invoke;
    }

    void OnDestroy()
    {
        SceneLoader.OnLoadScreenFadeEndEvent -= Invoke;
    }

    void Invoke()
    {
        OnScenesLoaded?.Invoke();
    }
}
