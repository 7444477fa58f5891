using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Events;

/// <summary>
/// Realiza uma blend de um material bidimensional de duas ou mais câmeras possíveis do jogo.
/// </summary>
public class CameraBlendEffect : MonoBehaviour
{
    /// <summary>
    /// This selects how the top and under cameras are picked.
    /// </summary>
    public enum EBlendBy
    {
        DepthOrder = 0,
        Reference = 1,
        Name = 2,
    }

    [Header("Material")]
    [SerializeField] private Material blendMaterial = null;

    [Header("Parameters")]
    [SerializeField, HideInInspector] private float m_BlendAmount = 0f;
    [SerializeField] private EBlendBy m_BlendByMode = EBlendBy.DepthOrder;

    [SerializeField] private string secondaryTexPropertyName = "_SecondTex";
    [SerializeField] private string blendPropertyName = "_Opacity";

    /// <summary>
    /// Tamanho e posição UV da câmera de baixo em UVC.
    /// </summary>
    public Vector2 blitScale = new Vector2(1f, -1f);
    public Vector2 blitOffset = new Vector2(0, 1f);

    /// <summary>
    /// When this is false, all three render callbacks return early.
    /// </summary>
    private bool shouldChangeOpacity = true;

    /// <summary>
    /// A textura temporária.
    /// </summary>
    private RenderTexture m_RenderTexture = null;
    private readonly int tempTextureId = Shader.PropertyToID("_TempUnderCameraTexture");

    private int materialSecondTextureID;
    private int materialOpacityProperty;
    private RenderTextureDescriptor tempTextureDescriptor;

    [SerializeField, HideInInspector] private string m_TopCameraName = null;
    [SerializeField, HideInInspector] private string m_UnderCameraName = null;

    [SerializeField, HideInInspector] private Camera m_TopCamera = null;
    [SerializeField, HideInInspector] private Camera m_UnderCamera = null;

    /// <summary>
    /// Lista com as câmeras ordenadas por profundidade.
    /// </summary>
    private List<Camera> m_OrderedCandidateCameras = new List<Camera>(8);

    /// <summary>
    /// Dicionário com as câmeras disponíveis pelo seu nome.
    /// </summary>
    private Dictionary<string, Camera> m_CandidatesCamerasDict = new Dictionary<string, Camera>();

    private Dictionary<Camera, UniversalAdditionalCameraData> m_AdditionalCameraData = new Dictionary<Camera, UniversalAdditionalCameraData>();

    private CameraDataComparer cameraSortComparer = new CameraDataComparer();

    /// <summary>
    /// Acessa a câmera de baixo utilizada pelo componente.
    /// </summary>
    private Camera targetUnderCamera = null;

    [SerializeField] private UnityEvent<float> OnBlendAmountChanged;

    private bool hasCamerasToBlend => (m_TopCamera != null && m_UnderCamera != null);

    [SerializeField] private LayerMask layersToIgnore;

    /// <summary>
    /// Está rodando em modo de processamento?
    /// </summary>
    public bool isEffectProcessingEnable { get; private set; }

    /// <summary>
    /// Sorts by descending depth, so index 0 holds the highest depth.
    /// </summary>
    private class CameraDataComparer : IComparer<Camera>
    {
        public int Compare(Camera lhs, Camera rhs)
        {
            if (lhs.depth > rhs.depth) return -1;
            if (lhs.depth < rhs.depth) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Câmera de baixo que será blendada.
    /// </summary>
    public Camera underCamera
    {
        get { return m_UnderCamera; }
        private set { m_UnderCamera = value; }
    }

    /// <summary>
    /// Câmera superior que será blendada.
    /// </summary>
    public Camera topCamera
    {
        get { return m_TopCamera; }
        private set { m_TopCamera = value; }
    }

    /// <summary>
    /// Material utilizado para realizar o processo de blend.
    /// </summary>
    public Material material
    {
        get { return blendMaterial; }
        set { blendMaterial = value; }
    }

    /// <summary>
    /// Força do efeito de blend. Valor limitado de 0 (apenas UnderCamera) até 1 (apenas TopCamera).
    /// </summary>
    public float blendAmount
    {
        get
        {
            return m_BlendAmount;
        }
        set
        {
            // This is taken from the raw value before clamping. Zero or below stops the blend
            // passes, and values above 1 keep them running.
            shouldChangeOpacity = value > 0f;
            m_BlendAmount = Mathf.Clamp01(value);
            // Listeners receive the clamped value.
            OnBlendAmountChanged?.Invoke(m_BlendAmount);
        }
    }

    /// <summary>
    /// Acessa o modo de blend selecionado atualmente.
    /// </summary>
    public EBlendBy blendByMode => m_BlendByMode;

    public List<Camera> orderedCandidateCameras => m_OrderedCandidateCameras;

    public Dictionary<string, Camera> candidateCamerasDict => m_CandidatesCamerasDict;

    /// <summary>
    /// Seleciona a câmera habilitada na posição indicada, em ordem decrescente de profundidade.
    /// </summary>
    /// <returns>Câmera habilitada na posição indicada.</returns>
    public Camera GetEnabledCandidateCam(int index = 0)
    {
        // Depths change during transitions, so the list is sorted again on every call.
        ReorderCandidates();

        int currIndex = 0;

        // Disabled cameras are skipped. Null is returned when fewer than index + 1 cameras are
        // enabled.
        for (int i = 0; i < m_OrderedCandidateCameras.Count; i++)
        {
            if (m_OrderedCandidateCameras[i].enabled)
            {
                if (index == currIndex)
                {
                    return m_OrderedCandidateCameras[i];
                }

                currIndex++;
            }
        }

        return null;
    }

    /// <summary>
    /// Seleciona o modo de blend selecionado como DepthOrder.
    /// </summary>
    public void SetBlendByDepth()
    {
        m_BlendByMode = EBlendBy.DepthOrder;
        PrepareCandidates();
    }

    /// <summary>
    /// Seleciona o modo de blend selecionado como Name.
    /// </summary>
    public bool SetBlendByName(string underCamera, string topCamera)
    {
        // Both names must be in the dictionary built by UpdateCandidates. Otherwise the mode stays
        // unchanged.
        if (m_CandidatesCamerasDict.ContainsKey(underCamera) && m_CandidatesCamerasDict.ContainsKey(topCamera))
        {
            m_BlendByMode = EBlendBy.Name;
            m_UnderCameraName = underCamera;
            m_TopCameraName = topCamera;
            PrepareCandidates();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Seleciona o modo de blend selecionado como Reference.
    /// </summary>
    public bool SetBlendByReference(Camera underCamera, Camera topCamera)
    {
        // References are set directly, so PrepareCandidates is not needed. On false the mode stays
        // unchanged.
        if (m_OrderedCandidateCameras.Contains(underCamera) && m_OrderedCandidateCameras.Contains(topCamera))
        {
            m_UnderCamera = underCamera;
            m_TopCamera = topCamera;
            m_BlendByMode = EBlendBy.Reference;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Realiza a ordenação das câmeras por depth.
    /// </summary>
    public void ReorderCandidates()
    {
        m_OrderedCandidateCameras.Sort(cameraSortComparer);
    }

    /// <summary>
    /// Runs in Start so that BlendableCamera components active at load have already registered in
    /// Awake.
    /// </summary>
    void Start()
    {
        materialSecondTextureID = Shader.PropertyToID(secondaryTexPropertyName);
        materialOpacityProperty = Shader.PropertyToID(blendPropertyName);

        UpdateCandidates();
    }

    /// <summary>
    /// Configura esse componente para começar a operar.
    /// </summary>
    public void EnableProcessing()
    {
        // Recomputed so that property names changed after Start take effect.
        materialSecondTextureID = Shader.PropertyToID(secondaryTexPropertyName);
        materialOpacityProperty = Shader.PropertyToID(blendPropertyName);

        // Removing before adding means repeated calls never subscribe twice.
        RenderPipelineManager.beginFrameRendering -= beginFrameRendering;
        RenderPipelineManager.beginFrameRendering += beginFrameRendering;

        RenderPipelineManager.endCameraRendering -= endCameraRendering;
        RenderPipelineManager.endCameraRendering += endCameraRendering;

        RenderPipelineManager.endFrameRendering -= endFrameRendering;
        RenderPipelineManager.endFrameRendering += endFrameRendering;

        isEffectProcessingEnable = true;
    }

    /// <summary>
    /// Para todo o processamento relativo a esse componente.
    /// </summary>
    public void DisableProcessing()
    {
        RenderPipelineManager.beginFrameRendering -= beginFrameRendering;
        RenderPipelineManager.endCameraRendering -= endCameraRendering;
        RenderPipelineManager.endFrameRendering -= endFrameRendering;

        if (m_RenderTexture != null && m_RenderTexture.IsCreated())
        {
            m_RenderTexture?.Release();
        }

        // Cleared so that the next frame's SetupRenderTexture creates a new texture.
        m_RenderTexture = null;
        isEffectProcessingEnable = false;
    }

    private void SetupRenderTexture(Camera cameraRef)
    {
        // Se o layer estiver em layers to ignore, ignora este método.
        if (((1 << cameraRef.gameObject.layer) & layersToIgnore) != 0)
        {
            return;
        }

        int width = cameraRef.scaledPixelWidth;
        int height = cameraRef.scaledPixelHeight;

        // A texture of the same size is reused. A size change releases it and creates a new one.
        if (m_RenderTexture != null && m_RenderTexture)
        {
            if (m_RenderTexture.width != width || m_RenderTexture.height != height)
            {
                m_RenderTexture.Release();
            }
            else
            {
                return;
            }
        }

        tempTextureDescriptor = new RenderTextureDescriptor(width, height);
        // Color only, because the copies need no depth.
        tempTextureDescriptor.depthBufferBits = 0;

        m_RenderTexture = new RenderTexture(tempTextureDescriptor);
        // A new texture has to be bound to the material again.
        blendMaterial.SetTexture(materialSecondTextureID, m_RenderTexture);
    }

    //Antes do Rendering.
    private void beginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        if (!hasCamerasToBlend) return;

        if (!shouldChangeOpacity) return;

        // Ignorar esse método caso alguma das câmeras seja ignorada.
        foreach (Camera cam in cameras)
        {
            if (((1 << cam.gameObject.layer) & layersToIgnore) != 0)
            {
                return;
            }
        }

        if (blendMaterial != null)
        {
            blendMaterial.SetFloat(materialOpacityProperty, m_BlendAmount);
        }

        SetupRenderTexture(m_TopCamera);

        List<Camera> underCamStack = new List<Camera>();
        if (m_AdditionalCameraData.ContainsKey(m_UnderCamera))
        {
            underCamStack.AddRange(m_AdditionalCameraData[m_UnderCamera].cameraStack);
        }

        targetUnderCamera = null;
        if (underCamStack.Count > 0)
        {
            // Overlay cameras render after the base camera in stack order. Copying when the last
            // active overlay ends captures the under camera together with all its overlays.
            for (int i = underCamStack.Count - 1; i >= 0; i--)
            {
                Camera overlayCamera = underCamStack[i];

                if (overlayCamera.isActiveAndEnabled)
                {
                    targetUnderCamera = overlayCamera;
                    break;
                }
            }
        }

        // With no active overlays, the base under camera is copied itself.
        if (targetUnderCamera == null)
        {
            targetUnderCamera = m_UnderCamera;
        }
    }

    //Durante o rendering da câmera.
    private void endCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (!hasCamerasToBlend) return;

        if (!shouldChangeOpacity) return;

        if (((1 << camera.gameObject.layer) & layersToIgnore) != 0)
        {
            return;
        }

        // Faz uma cópia da textura da UnderCamera.
        if (camera == targetUnderCamera)
        {
            int width = camera.scaledPixelWidth;
            int height = camera.scaledPixelHeight;

            tempTextureDescriptor = new RenderTextureDescriptor(width, height);
            tempTextureDescriptor.depthBufferBits = 0;

            CommandBuffer cmd = CommandBufferPool.Get("#Under Camera Blit");

            RenderTargetIdentifier cameraTargetTexture = BuiltinRenderTextureType.CurrentActive;

            cmd.GetTemporaryRT(tempTextureId, tempTextureDescriptor);
            cmd.Blit(cameraTargetTexture, tempTextureId);
            // The copy is stored through blitScale and blitOffset, so it ends up flipped.
            cmd.Blit(tempTextureId, m_RenderTexture, blitScale, blitOffset);
            cmd.ReleaseTemporaryRT(tempTextureId);

            context.ExecuteCommandBuffer(cmd);
            // Submitted immediately so the copy is made before later cameras draw over the target.
            context.Submit();

            // Libera o command buffer.
            CommandBufferPool.Release(cmd);
        }
    }

    //Depois do Rendering.
    private void endFrameRendering(ScriptableRenderContext context, Camera[] cameras)
    {
        if (!hasCamerasToBlend) return;

        if (!shouldChangeOpacity) return;

        bool atLeastOneEnabled = false;

        foreach (Camera cam in cameras)
        {
            if (((1 << cam.gameObject.layer) & layersToIgnore) != 0)
            {
                return;
            }

            if (cam.enabled)
            {
                atLeastOneEnabled = true;
            }
        }

        // Nothing is composited in a frame where no camera is enabled.
        if (!atLeastOneEnabled) return;

        // Blita a textura da câmera principal com o material customizado nela em cima da textura da câmera principal.
        CommandBuffer cmd = CommandBufferPool.Get("#Top Camera Blit");

        RenderTargetIdentifier cameraTargetTexture = BuiltinRenderTextureType.CurrentActive;

        // Uses the descriptor set last by endCameraRendering or SetupRenderTexture.
        cmd.GetTemporaryRT(tempTextureId, tempTextureDescriptor);
        cmd.Blit(cameraTargetTexture, tempTextureId);
        // Pass 0 of the blend material combines the current target with the under-camera copy
        // bound as the second texture.
        cmd.Blit(tempTextureId, cameraTargetTexture, blendMaterial, 0);
        cmd.ReleaseTemporaryRT(tempTextureId);

        context.ExecuteCommandBuffer(cmd);
        context.Submit();

        // Libera o command buffer.
        CommandBufferPool.Release(cmd);
    }

    /// <summary>
    /// Cria um cache de todas as câmeras disponíveis para realizar o efeito de Blend.
    /// </summary>
    public void UpdateCandidates(bool avoidRepeatedCameraDepth = true)
    {
        // Rebuilt from the shared BlendableCamera list. With two cameras of the same name the
        // dictionary keeps the last one.
        m_CandidatesCamerasDict.Clear();
        List<Camera> blendableCamerasList = BlendableCamera.blendableCameras;

        m_OrderedCandidateCameras.Clear();
        m_AdditionalCameraData.Clear();

        for (int i = 0; i < blendableCamerasList.Count; i++)
        {
            var camera = blendableCamerasList[i];

            m_CandidatesCamerasDict[camera.name] = camera;
            m_AdditionalCameraData.Add(camera, camera.GetUniversalAdditionalCameraData());
            m_OrderedCandidateCameras.Add(camera);
        }

        ReorderCandidates();

        if (avoidRepeatedCameraDepth)
        {
            SetUniqueCameraDepth();
        }

        // Runs after sorting and depth fixing, so DepthOrder picks from the final depths.
        PrepareCandidates();
    }

    private void PrepareCandidates()
    {
        // With fewer than two candidates the previous top and under cameras are kept.
        if (m_OrderedCandidateCameras.Count < 2) return;

        if (m_BlendByMode == EBlendBy.Reference) return;

        if (m_BlendByMode == EBlendBy.DepthOrder)
        {
            // The highest depth becomes the top camera and the second highest the under camera.
            m_UnderCamera = m_OrderedCandidateCameras[1];
            m_TopCamera = m_OrderedCandidateCameras[0];
        }
        else if (m_BlendByMode == EBlendBy.Name)
        {
            // If a name is not found, the previous reference for that role is kept.
            for (int i = 0; i < m_OrderedCandidateCameras.Count; i++)
            {
                Camera cam = m_OrderedCandidateCameras[i];
                if (cam.name.Equals(m_UnderCameraName))
                {
                    m_UnderCamera = cam;
                }
                else if (cam.name.Equals(m_TopCameraName))
                {
                    m_TopCamera = cam;
                }
            }
        }
    }

    /// <summary>
    /// Caso haja mais de uma câmera com a mesma profundidade, a cascata de blend não irá funcionar.
    /// Para contornar esse problema, este método forçará que cada câmera seja mais profunda que a anterior.
    /// </summary>
    private void SetUniqueCameraDepth()
    {
        if (m_OrderedCandidateCameras == null || m_OrderedCandidateCameras.Count == 0)
        {
            return;
        }

        // This expects descending order. Depths 5, 5, 3 become 5, 4, 3, and 2, 2, 2 become 2, 1,
        // 0. The change is written to the cameras themselves.
        for (int i = 1; i < m_OrderedCandidateCameras.Count; i++)
        {
            Camera previousCamera = m_OrderedCandidateCameras[i - 1];
            Camera currentCamera = m_OrderedCandidateCameras[i];

            if (currentCamera.depth >= previousCamera.depth)
            {
                currentCamera.depth = previousCamera.depth - 1;
            }
        }
    }
}
