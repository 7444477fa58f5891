/*
 * Keeps one persistent ExtensionObject. A GameObject carrying it is created at runtime load, Awake
 * destroys any later duplicate, and the survivor is kept across scene loads and exposed through
 * Instance.
 */
using UnityEngine;

public class ExtensionObject : MonoBehaviour
{
    private static ExtensionObject _instance;

    public static ExtensionObject Instance
    {
        get { return _instance; }
    }

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        var go = new GameObject("ExtensionObject");
        go.AddComponent<ExtensionObject>();
    }

    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this);
    }
}
