using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetWindowState : MonoBehaviour
{
    /// <summary>
    /// These values follow the Win32 nCmdShow codes used with ShowWindowAsync.
    /// </summary>
    public enum ShowStates
    {
        Hide = 0,
        Normal = 1,
        Minimized = 2,
        Maximized = 3,
        ShowNoActivateRecentPosition = 4,
        Show = 5,
        MinimizeActivateNext = 6,
        MinimizeNoActivate = 7,
        ShowNoActivate = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimize = 11,
    }

    const int SW_SHOW = 5; // Displays the window in its current size and position.
    const int SW_HIDE = 0; // Hides the window and activates another window
    static int hWnd;



    /// <summary>
    /// ShowWindowAsync posts the state change without waiting for the target window to process it.
    /// </summary>
    [DllImport("User32", EntryPoint = "ShowWindowAsync")]
    private static extern int ShowWindowAsync(int hwnd, int nCmdShow);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
   
    [DllImport("user32.dll", SetLastError = true)]
        //This function finds the window which has the given name and returns a handle to it. You can also use FindWindowEX to find Child window
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    public static void Hide()
    {
        // The window is located by its exact title, and its handle is kept so Show can restore the
        // same window later.
        hWnd = FindWindow(null, "Unity Secondary Display").ToInt32();
        ShowWindowAsync(hWnd, SW_HIDE);
    }

    public static void Show()
    {
        // The handle is cleared after showing, so a second Show is a no-op until Hide runs again.
        // If Hide found nothing, the stored 0 also makes Show do nothing.
        if (hWnd != 0)
        {
            ShowWindowAsync(hWnd, SW_SHOW);
            hWnd = 0;
        }
    }

    /// <summary>
    /// Children are walked by passing the previous child back in. maxCount caps the walk even if
    /// enumeration never returns zero.
    /// </summary>
    private static List<IntPtr> GetAllChildrenWindowHandles(IntPtr hParent, int maxCount)
    {
        List<IntPtr> result = new List<IntPtr>();
        int ct = 0;
        IntPtr prevChild = IntPtr.Zero;
        IntPtr currChild = IntPtr.Zero;
        while (true && ct < maxCount)
        {
            currChild = FindWindowEx(hParent, prevChild, null, null);
            if (currChild == IntPtr.Zero)
                break;
            result.Add(currChild);
            prevChild = currChild;
            ct++;
        }
        return result;
    }
}
