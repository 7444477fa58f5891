// Stand-in for the embedded Chromium browser plugin's ChromiumManager, which runs the browser
// process. No browser engine is present here: a start fails at once, so callers take their
// "process failed" path.
using UnityEngine;

public class ChromiumManager : MonoBehaviour
{
    public bool Running { get; private set; }
    public bool ProcessFailed { get; private set; }
    public bool isInitialized { get; private set; }
    public CefInstanceManager instanceManager { get; } = new CefInstanceManager();

    public void StartBrowser()
    {
        Running = false;
        isInitialized = false;
        ProcessFailed = true;
    }

    public void StopBrowser()
    {
        Running = false;
        isInitialized = false;
        ProcessFailed = false;
    }
}
