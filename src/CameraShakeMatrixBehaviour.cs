/*
 * Drives a CameraShakeMatrix from the render pipeline's frame callbacks. Shake re-subscribes both
 * callbacks and starts the shake. At frame begin, UpdateShake offsets the camera matrix; at frame
 * end, RestoreMatrix undoes it, so the offset touches only that frame's rendering. Once the shake
 * reports it has stopped, the end callback stops it and unsubscribes both handlers.
 */
using UnityEngine;
using UnityEngine.Rendering;
using static CameraShakeMatrix;

public class CameraShakeMatrixBehaviour : MonoBehaviour
{
    private CameraShakeMatrix cameraShakeMatrix = new CameraShakeMatrix();

    [SerializeField]
    private Camera itsCamera;
    /// <summary>
    /// Falls back to GameCameraBase's camera on the first read with nothing assigned, and keeps
    /// that camera.
    /// </summary>
    private Camera ItsCamera 
    {
        get 
        {
            if(itsCamera == null) 
            {
                itsCamera = GameCameraBase.Instance.Camera;
            }

            return itsCamera;
        }
    }

    [SerializeField]
    private EMatrixType targetMatrix;

    [Min(0.01f)]
    [SerializeField]
    private float globalStrength = 1.0f;

    [SerializeField]
    private bool ignoreFinalReset;

    [SerializeField]
    private AnimationCurve strengthOverAnimation;

    [SerializeField]
    private float strength = 0.255f;
    [SerializeField]
    private float length = 0.2f;

    private void Awake()
    {
        // Settings are copied only here, so inspector edits at runtime don't reach the shake;
        // ignoreFinalReset is the exception and is copied on every Shake.
        UpdateSettings();
    }
    private void EndFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        // The restore runs at every frame end before isShaking is checked, so the last shaken
        // frame is undone too.
        cameraShakeMatrix.RestoreMatrix();

        if (!cameraShakeMatrix.isShaking)
        {
            StopShake();

            RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
            RenderPipelineManager.endFrameRendering -= EndFrameRendering;
        }
    }
    private void BeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        if (cameraShakeMatrix.isShaking)
        {
            cameraShakeMatrix.UpdateShake();
        }
    }
    private void UpdateSettings()
    {
        cameraShakeMatrix.strengthOverAnimation = strengthOverAnimation;
        cameraShakeMatrix.targetMatrix = targetMatrix;
        cameraShakeMatrix.globalStrength = globalStrength;
    }
    public void Shake(float strength = 0.255f, float length = 0.2f, bool ignorePrevious = false)
    {
        // Removing before adding keeps exactly one subscription per handler across repeated Shake
        // calls; -= on an unsubscribed handler does nothing.
        RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
        RenderPipelineManager.endFrameRendering -= EndFrameRendering;

        cameraShakeMatrix.ignoreFinalReset = ignoreFinalReset;

        cameraShakeMatrix.Shake(ItsCamera, strength, length, ignorePrevious);

        RenderPipelineManager.beginFrameRendering += BeginFrameRendering;
        RenderPipelineManager.endFrameRendering += EndFrameRendering;
    }
    public void Shake() 
    {
        Shake(0.255f, 0.2f, false);
    }
    public void DefaultShake() 
    {
        Shake(strength, length, false);
    }
    public void StopShake() 
    {
        cameraShakeMatrix.StopShake();
    }
    private void OnDestroy()
    {
        RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
        RenderPipelineManager.endFrameRendering -= EndFrameRendering;
    }
}
