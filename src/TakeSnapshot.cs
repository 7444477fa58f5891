/*
 * Captures one frame of a camera into a RenderTexture through URP's camera-rendering events. A
 * Take overload records the per-snapshot settings in the m_Target fields, and TakeInternal enables
 * the camera, sizes a temporary texture and subscribes beginCameraRendering. When URP begins
 * rendering the capture camera, the handler fires the will-take callbacks. The capture camera is
 * the last usable overlay in the camera's stack, or the camera itself. In exclusive mode it then
 * renders and copies at once; otherwise it leaves the copy to endCameraRendering. The copy goes
 * from the camera target to a temporary texture and then into the destination through the effect
 * or default blit material. The m_Target fields hold one pending snapshot, so a new Take replaces
 * an earlier one not yet taken.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using com.telbeno.common.log;

/// <summary>
/// Takes a snapshot of the objects viewed by the camera on a next frame via SRP, 
/// then apply it to the target render texture via blit. Great way to separate an object from the general game background.
/// Optionally, you can define a shader that additionally processes the rendered image; 
/// </summary>
public class TakeSnapshot : MonoBehaviour, ISetReference<Camera>
{
    public struct SnapshotRequest
    {
        public RenderTargetIdentifier renderTarget;
        public Camera camera;
    }

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(TakeSnapshot));

    [SerializeField] private bool disableCameraAfterSnapshot = true;
    [SerializeField] private bool disableCameraOnAwake = true;

    private SnapshotRequest defaultRequest;

    private static readonly System.Collections.Generic.List<SnapshotRequest> requests
            = new System.Collections.Generic.List<SnapshotRequest>();

    public static int requestsCount { get { return requests.Count; } }

    /// <summary>
    /// The struct is copied into the list, so later changes to the caller's variable don't alter
    /// the stored request.
    /// </summary>
    public static void AddRequest(ref SnapshotRequest request)
    {
        requests.Add(request);
    }

    /// <summary>
    /// Removes and returns the newest request: after adding A then B, the first call yields B. On
    /// an empty list it returns false with request null.
    /// </summary>
    public static bool GetRequest(out SnapshotRequest? request)
    {
        request = null;

        if (requestsCount > 0)
        {
            int lastIndex = requestsCount - 1;
            request = requests[lastIndex];
            requests.RemoveAt(lastIndex);
            return true;
        }

        return false;
    }

    public static void ClearRequests()
    {
        requests.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes by the caller affect the shared requests.
    /// </summary>
    public static System.Collections.Generic.List<SnapshotRequest> GetRequests()
    {
        return requests;
    }

    [SerializeField] private Camera m_Camera;
    [SerializeField] private RenderTexture m_RenderTexture;
    [SerializeField] private Material effectMaterial;

    [Tooltip("Takes the snapshot in a manually camera render call, before the normal render loop.")]
    [SerializeField] private bool exclusiveRender = false;
    [SerializeField] public UnityEvent OnWillTakeSnapshot;
    [SerializeField] public UnityEvent OnSnapshotTaken;


    private RenderTexture m_TargetRenderTexture;
    private Camera m_TargetCam;
    private Material m_TargetEffectMaterial;
    private bool m_TargetDisableCameraAfterSnapshot;
    private bool m_TargetExclusiveRender;
    private System.Action m_OnWillTakeSnapshot;
    private System.Action m_OnSnapshotTaken;

    int tempTextureId = Shader.PropertyToID("_TempSnapshotTexture");
    private RenderTextureDescriptor tempTextureDescriptor;
    private Material defaultBlitMaterial;

    [Tooltip("Bit depth of the temporary texture created from the camera, before being saved to the final render texture.")]
    public DepthBits depthBits;

    private void Awake()
    {
        // Keeps the camera from rendering every frame until TakeInternal enables it.
        if (disableCameraOnAwake && m_Camera != null)
        {
            m_Camera.enabled = false;
        }

        GenerateDefaultBlitMaterial();
    }

    private void GenerateDefaultBlitMaterial()
    {
        defaultBlitMaterial = CoreUtils.CreateEngineMaterial(Shader.Find("Hidden/Universal Render Pipeline/Blit"));
    }

    public void SetReference(Camera value)
    {
        m_Camera = value;
    }

    /// <summary>
    /// Take() with no arguments binds here rather than to the overload whose parameters all have
    /// defaults. It uses the serialized camera, texture, material and flags.
    /// </summary>
    public void Take()
    {
        if (m_Camera == null || m_RenderTexture == null)
        {
            return;
        }

        m_TargetDisableCameraAfterSnapshot = disableCameraAfterSnapshot;
        m_TargetEffectMaterial = effectMaterial;
        m_TargetExclusiveRender = exclusiveRender;

        TakeInternal(m_Camera, m_RenderTexture);
    }

    public void Take(bool disableCameraAfterSnapshot = true, bool exclusiveRender = false)
    {
        if (m_Camera == null || m_RenderTexture == null)
        {
            return;
        }

        m_TargetDisableCameraAfterSnapshot = disableCameraAfterSnapshot;
        m_TargetEffectMaterial = effectMaterial;
        m_TargetExclusiveRender = exclusiveRender;

        TakeInternal(m_Camera, m_RenderTexture);
    }

    /// <summary>
    /// A null effectMaterial here falls back to the default blit material, even when one is
    /// serialized.
    /// </summary>
    public void Take(Camera targetCamera, Material effectMaterial = null, bool disableCameraAfterSnapshot = true, bool exclusiveRender = false)
    {
        if (targetCamera == null || m_RenderTexture == null)
        {
            return;
        }

        m_TargetDisableCameraAfterSnapshot = disableCameraAfterSnapshot;
        m_TargetEffectMaterial = effectMaterial;
        m_TargetExclusiveRender = exclusiveRender;

        TakeInternal(targetCamera, m_RenderTexture);
    }

    public void Take(Camera targetCamera, RenderTexture renderTexture, Material effectMaterial = null, bool disableCameraAfterSnapshot = true, bool exclusiveRender = false, System.Action onWillTakeSnapshot = null, System.Action onSnapshotTaken = null)
    {
        if (targetCamera == null || renderTexture == null)
        {
            return;
        }

        // Only this overload sets the one-shot actions, and each is cleared after it fires.
        m_OnWillTakeSnapshot = onWillTakeSnapshot;
        m_OnSnapshotTaken = onSnapshotTaken;
        m_TargetDisableCameraAfterSnapshot = disableCameraAfterSnapshot;
        m_TargetEffectMaterial = effectMaterial;
        m_TargetExclusiveRender = exclusiveRender;

        TakeInternal(targetCamera, renderTexture);
    }

    private void beginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        // With a camera stack, the match is against the last enabled overlay. URP renders that
        // overlay after the base, so the copy sees the composed stack.
        if (GetTargetRenderCam(m_TargetCam) == camera)
        {
            OnWillTakeSnapshot?.Invoke();
            m_OnWillTakeSnapshot?.Invoke();
            m_OnWillTakeSnapshot = null;

            // Subscribed before the exclusive check. The exclusive path removes it again after
            // making its own copy, so the snapshot is not copied twice.
            RenderPipelineManager.endCameraRendering += endCameraRendering;

            UniversalAdditionalCameraData cameraData = camera.GetComponent<UniversalAdditionalCameraData>();

            // Exclusive capture applies only to Base cameras that carry URP camera data; otherwise
            // the copy waits for endCameraRendering.
            if (m_TargetExclusiveRender && cameraData != null && cameraData.renderType == CameraRenderType.Base)
            {
                UniversalRenderPipeline.RenderSingleCamera(context, camera);
                BlitCameraBuffer(context);
                OnSnapshotTaken?.Invoke();
                m_OnSnapshotTaken?.Invoke();
                m_OnSnapshotTaken = null;
                RenderPipelineManager.endCameraRendering -= endCameraRendering;
            }

            // Unsubscribing makes the capture one-shot: later frames from the same camera are
            // ignored until Take is called again.
            RenderPipelineManager.beginCameraRendering -= beginCameraRendering;

            if (Singleton<AbstractGameController>.Instance)
            {
                Singleton<AbstractGameController>.Instance.OnWillDestroy -= AbstractGameController_OnWillDestroy;
            }
        }
    }

    private Camera GetTargetRenderCam(Camera targetCam)
    {
        if (m_TargetCam == null)
        {
            logger.PLAYER_WARNING(LogCategory.PLATFORM, "GetTargetRenderCam's m_TargetCam was null.");
            return null;
        }
        UniversalAdditionalCameraData cameraData = m_TargetCam.GetComponent<UniversalAdditionalCameraData>();
        if (null != cameraData && null != cameraData.cameraStack && cameraData.cameraStack.Count > 0)
        {
            // Walks the stack from the end: for overlays [A, B] with B disabled it returns A. If
            // none is usable, it falls back to the base camera.
            for (int i = cameraData.cameraStack.Count - 1; i > -1; i--)
            {
                Camera targetRenderCam = cameraData.cameraStack[i];
                if (targetRenderCam && targetRenderCam.enabled && targetRenderCam.gameObject.activeInHierarchy)
                {
                    return targetRenderCam;
                }
            }
        }
        return targetCam;
    }

    private void endCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (GetTargetRenderCam(m_TargetCam) == camera)
        {
            BlitCameraBuffer(context, m_TargetCam);
            RenderPipelineManager.endCameraRendering -= endCameraRendering;
            OnSnapshotTaken?.Invoke();
            m_OnSnapshotTaken?.Invoke();
            m_OnSnapshotTaken = null;
        }
    }

    private void BlitCameraBuffer(ScriptableRenderContext context, Camera targetCam = null)
    {
        CommandBuffer camCmd = CommandBufferPool.Get("Snapshot command buffer");

        RenderTargetIdentifier source = BuiltinRenderTextureType.CameraTarget;
        // The temporary texture uses the descriptor built in TakeInternal, so it matches the
        // camera's scaled pixel size.
        camCmd.GetTemporaryRT(tempTextureId, tempTextureDescriptor);
        camCmd.Blit(source, tempTextureId);
        // Use the custom material shader if the material reference is not null, the default one otherwise.
        Material blitMaterial = m_TargetEffectMaterial == null ? defaultBlitMaterial : m_TargetEffectMaterial;
        // This second blit is where the effect material processes the image on its way into the
        // destination texture.
        camCmd.Blit(tempTextureId, m_TargetRenderTexture, blitMaterial);
        camCmd.ReleaseTemporaryRT(tempTextureId);

        // Executing and submitting here runs the copy inside the current camera callback.
        context.ExecuteCommandBuffer(camCmd);
        context.Submit();
        CommandBufferPool.Release(camCmd);

        // The camera disabled is m_TargetCam, not the stack overlay that triggered the copy.
        if (m_TargetDisableCameraAfterSnapshot)
        {
            m_TargetCam.enabled = false;
        }

        // Cleared after each copy; every Take overload sets it again.
        m_TargetEffectMaterial = null;
    }

    private void TakeInternal(Camera targetCam, RenderTexture renderTexture)
    {
        m_TargetCam = targetCam;
        m_TargetRenderTexture = renderTexture;

        // scaledPixelWidth and scaledPixelHeight account for dynamic resolution scaling. The
        // DepthBits enum value is the bit count, so Depth24 gives 24.
        tempTextureDescriptor = new RenderTextureDescriptor(targetCam.scaledPixelWidth, targetCam.scaledPixelHeight, RenderTextureFormat.ARGB32);
        tempTextureDescriptor.autoGenerateMips = false;
        tempTextureDescriptor.depthBufferBits = (int)depthBits;

        // Enabled because Awake may have disabled it, and a disabled camera raises no rendering
        // events.
        m_TargetCam.enabled = true;

        // Removing before adding prevents a double subscription when Take is called twice before
        // the camera renders.
        RenderPipelineManager.beginCameraRendering -= beginCameraRendering;
        RenderPipelineManager.beginCameraRendering += beginCameraRendering;

        // Ties the pending handlers to the game controller's OnWillDestroy so they are removed
        // along with it. beginCameraRendering drops this subscription once it fires.
        if (Singleton<AbstractGameController>.Instance)
        {
            Singleton<AbstractGameController>.Instance.OnWillDestroy += AbstractGameController_OnWillDestroy;
        }
    }
    private void AbstractGameController_OnWillDestroy(AbstractGameController obj)
    {
        OnDisable();
    }

    /// <summary>
    /// Detaches every handler, so disabling the component abandons a pending snapshot.
    /// </summary>
    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= beginCameraRendering;
        RenderPipelineManager.endCameraRendering   -= endCameraRendering;

        if (Singleton<AbstractGameController>.Instance)
        {
            Singleton<AbstractGameController>.Instance.OnWillDestroy -= AbstractGameController_OnWillDestroy;
        }
    }

    private void OnDestroy()
    {
        defaultBlitMaterial = null;
    }
}
