/*
 * Keeps one static instance per type T: the first component to wake claims it, and later
 * duplicates destroy only their own component.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Service<T> : MonoBehaviour where T : Component
{
    [SerializeField]
    bool dontDestroyOnLoad = false;

    private static T _instance;
    public static T instance => _instance;

    protected virtual void Awake()
    {
        if (_instance != null && _instance != this)
        {
            DestroyImmediate(this);
            return;
        }

        _instance = this as T;

        if (dontDestroyOnLoad)
            DontDestroyOnLoad(gameObject);
    }
}
