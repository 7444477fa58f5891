/*
 * Adds cross-fades to other viewpoints on top of the base camera. When a CameraTransitionManager
 * is assigned, each public method here just forwards to it. Otherwise a secondary camera copies
 * the target camera's pose and field of view, and CrossFadeCanvas blends from the main camera into
 * it. EndCrossFade undoes the render-texture routing and disables the helper cameras once the
 * fade-out finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameCamera : GameCameraBase
{
    [Header("Cross Fade")]
    [SerializeField]
    private CrossFadeCanvas crossFadeCanvas;

    [SerializeField]
    private Camera secondaryCamera;

    [SerializeField]
    private Camera backupCamera;

    [SerializeField]
    private CameraTransitionManager transitionManager;

    public void StartCrossFade(Camera referenceCamera, float duration)
    {
        if (transitionManager != null)
        {
            transitionManager.TransitionTo(referenceCamera, duration);
            return;
        }

        secondaryCamera.gameObject.SetActive(true);

        secondaryCamera.transform.position = referenceCamera.transform.position;
        secondaryCamera.transform.rotation = referenceCamera.transform.rotation;
        secondaryCamera.fieldOfView = referenceCamera.fieldOfView;

        // From here the main camera draws only into a texture until EndCrossFade clears its
        // targetTexture.
        crossFadeCanvas.StartCrossFade(Camera, secondaryCamera, duration);

        backupCamera.gameObject.SetActive(true);
    }

    public void StartCrossFade(string cameraName, float duration)
    {
        if (transitionManager != null)
        {
            transitionManager.TransitionTo(cameraName, duration);
            return;
        }

        // Finds the camera by object name; if there is no such object or it has no Camera
        // component, the call does nothing.
        GameObject cameraObject = GameObject.Find(cameraName);

        if (cameraObject != null)
        {
            Camera camera = cameraObject.GetComponent<Camera>();
            if (camera != null)
            {
                StartCrossFade(camera, duration);
            }
        }
    }

    public void StartCrossFade(string cameraName)
    {
        if (transitionManager != null)
        {
            transitionManager.TransitionTo(cameraName, 1f);
            return;
        }

        StartCrossFade(cameraName, 1);
    }

    public void EndCrossFade()
    {
        if (transitionManager != null)
        {
            transitionManager.EndTransition();
            return;
        }

        Camera.targetTexture = null;
        backupCamera.gameObject.SetActive(false);

        crossFadeCanvas.EndCrossFade(() =>
        {
            secondaryCamera.targetTexture = null;
            secondaryCamera.gameObject.SetActive(false);
        });
    }

    public void CrossFadeToMain(float duration)
    {
        if (transitionManager != null)
        {
            transitionManager.TransitionTo(Camera, duration);
            return;
        }

        // Without a manager, returning to main means fading into a copy of the backup camera's
        // pose.
        StartCrossFade(backupCamera, duration);
    }
}
