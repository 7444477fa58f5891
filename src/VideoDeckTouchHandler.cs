using UnityEngine;

/// <summary>
/// The one touch handler of the video deck displays, made by the first deck controller's Awake on
/// its own GameObject; instance is the live one, null before it is made and after it is destroyed.
/// </summary>
public class VideoDeckTouchHandler : MonoBehaviour
{
    public static VideoDeckTouchHandler instance { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
