using System;
using System.Collections;
using com.telbeno.common.log;
using com.telbeno.utils;
using NaughtyAttributes;
using UnityEngine;
using _Core._Scripts.Utility;

/// <summary>
/// Attach to a main camera GameObject to reconfigure window positions to a cabinet's preference
/// if the destop display layout is unintentionally changed.
/// 
/// Last updated for Unity 2019.1.14f1
/// 
/// Limitation: Restore default display layout only works if the user profile is unchanged.
/// Restoring the layout back to 2 window display with an updated aspect ratio for massive window size changes, 
/// eg from using a custom aspect ratio on Lock vs Percent, will not work. 
/// Player needs to restore the display layout back to 2 window through Windows or
/// through some other means such as changing the aspect ratio on Locked to default.
/// 
/// How to update a standalone .exe file:
/// Inside app manifest declare following compatibility directives;
/// 
/// <asmv3:application>
///<asmv3:windowsSettings xmlns="http://schemas.microsoft.com/SMI/2005/WindowsSettings">
///<dpiAware>false</dpiAware>
///<autoElevate>true</autoElevate>
///</asmv3:windowsSettings>
///</asmv3:application>
///
/// Requires for Unity 2019.1.14f1 on Windows 10 version 18362,
/// execute the following command: 
/// mt.exe -manifest "DisplayLayout.manifest" -outputresource:DisplayLayout.exe;1
/// found at C:\Program Files (x86)\Windows Kits\10\bin\10.0.18362.0\x64\mt.exe
/// OR
/// C:\Program Files (x86)\Windows Kits\8.1\bin\x86\mt.exe if there are no Windows sdk found
/// 
/// </summary>
public class DisplayController: MonoBehaviour {
    public event Action<int> OnDisplayCountChanged;

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(DisplayController));
    [SerializeField] float displayUpdateCheckRate = 5f;

    SOUtils.RECT window1, window2;

    int lastDisplayCount;
    string DISPLAY1_NAME;
    string DISPLAY2_NAME;
    const int SM_CMONITORS = 80;
    IEnumerator coroutineEnumerator;

    void Awake()
    {
        DISPLAY1_NAME = Application.productName;
        DISPLAY2_NAME = "Unity Secondary Display";
    }

    void Start() {
        GetInitialDisplaySettings();

        coroutineEnumerator = MonitorUpdateCheckRoutine();
        StartCoroutine(coroutineEnumerator);
    }

    void GetInitialDisplaySettings() {
        lastDisplayCount = GetMonitorCount();

        // Grab initial layout of the 2 window setup
        SOUtils.GetWindowRect(SOUtils.FindWindow(null, DISPLAY1_NAME), out window1);
        SOUtils.GetWindowRect(SOUtils.FindWindow(null, DISPLAY2_NAME), out window2);
    }

    IEnumerator MonitorUpdateCheckRoutine() {
        yield return WaitForSecondsCustom.Get(displayUpdateCheckRate, true, true);

        var currentDisplayCount = GetMonitorCount();
        if (currentDisplayCount != lastDisplayCount) {
            logger.PLAYER_WARNING(GameLogCategory.DISPLAY, $"Display arrangement changed. Active displays: {currentDisplayCount}");
            
            OnDisplayCountChanged?.Invoke(currentDisplayCount);

            // When player disables by hacking display settings & game windows changed, hide floor display
            if (currentDisplayCount == 1) {
                HideVideoDeck();
            }

            // Try to apply default self reset
            if (currentDisplayCount == 2) {
                RestoreDefaultDisplayPosition();
            }

            lastDisplayCount = currentDisplayCount;
        }

        coroutineEnumerator = MonitorUpdateCheckRoutine();
        StartCoroutine(coroutineEnumerator);
    }

    void HideVideoDeck() {
        IntPtr videoDeckWindow = SOUtils.FindWindow(null, DISPLAY2_NAME);

        // 0x0001 keeps the current size, 0x0080 hides the window
        SOUtils.SetWindowPos(videoDeckWindow, 0, 0, 0, 0, 0, 0x0001 | 0x0080);
    }

    // E.g. Set standard position
    void RestoreDefaultDisplayPosition() {
        logger.PLAYER_WARNING(GameLogCategory.DISPLAY, "Display arrangement changed: 2 active displays. Attempting to restore default positioning.");

        // Restore to default 2 window layout
        SetDisplayPosition(DISPLAY1_NAME, 0, 0);
        SetDisplayPosition(DISPLAY2_NAME, window2.Left, window2.Top);
    }

    void SetDisplayPosition(string displayName, int x, int y)
    {
        IntPtr window = SOUtils.FindWindow(null, displayName);

        // This function works by placing the top left corner of the window in the x, y coordinates.
        // 0x0001 keeps the current window size, 0x0040 shows the window
        SOUtils.SetWindowPos(window, 0, x, y, 0, 0, 0x0001 | 0x0040);
    }

    public int GetMonitorCount()
    {
        return SOUtils.GetSystemMetrics(SM_CMONITORS);
    }

}
