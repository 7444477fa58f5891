/*
 * Turns on a light-preview camera and CabinetLightManager's visual lights. In a built player this
 * is on only when the "-lightsim" argument is present. In the Editor the serialized field keeps
 * its value. When it is on, Awake also activates the second display, if there is one, and
 * reapplies the screen mode.
 */
using UnityEngine;

public class LightSupport : MonoBehaviour
{
    [SerializeField] private Camera camera;
    [SerializeField] private bool updateVisualLightsEnabled = false;

    private void Awake()
    {
        if (!Application.isEditor)
        {
            string commandLineParam = "-lightsim";
            updateVisualLightsEnabled = com.telbeno.utils.AppUtils.checkCommandLineArgumentPresence(commandLineParam);
        }
        if (updateVisualLightsEnabled)
        {
            configureTwoDisplaysSupport();
        }
    }

    private void configureTwoDisplaysSupport()
    {
        // The current size and mode are captured before the display is activated so they can be
        // reapplied afterwards.
        int currentWidth = Screen.width;
        int currentHeight = Screen.height;
        bool isFullscreen = Screen.fullScreen;

        if(Display.displays.Length > 1)
        {
            Display.displays[1].Activate();
        }

        Screen.SetResolution(currentWidth, currentHeight, isFullscreen);
        // If the screen was fullscreen it becomes a maximized window; otherwise it stays windowed.
        Screen.fullScreenMode = isFullscreen ? FullScreenMode.MaximizedWindow : FullScreenMode.Windowed;
    }

    private void Start()
    {
        // Start runs after Awake, so the flag is already settled here.
        camera.enabled = updateVisualLightsEnabled;
        CabinetLightManager.Instance.updateVisualLights = updateVisualLightsEnabled;
    }
}
