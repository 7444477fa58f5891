// Stand-in for the embedded Chromium browser plugin's ChromiumGUI, which draws a browser page in
// the UI. It holds the page address and an instance that never initializes (no engine here).
using UnityEngine;

public class ChromiumGUI : MonoBehaviour
{
    private CefInstance instance;

    public string URL { get; set; }

    public CefInstance cefInstance => instance ?? (instance = new CefInstance());

    public void destroyCefInstance()
    {
        instance = null;
    }
}
