/*
 * Saves a camera's view as a JPEG file on request. captureScreenshot packs its arguments into a
 * request and starts a coroutine that picks a camera, waits for the end of the frame, takes a
 * temporary render texture and hands both to the snapshot taker. The snapshot taker's completion
 * callback reads the pixels, encodes them at quality 50 and writes the file. Each exit path shown
 * ends by invoking the request's OnComplete, whether or not a file was written. The last instance
 * to run Awake is exposed through the static instance field.
 */
using com.telbeno.common.log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using _Core._Scripts.Utility;

public class CameraScreenshotCapture : MonoBehaviour
{
    [SerializeField] private TakeSnapshot snapshotTaker;
    private string mainCameraTag = "MainCamera";
    /// <summary>
    /// This layer index is looked up in Awake. NameToLayer yields -1 when no such layer exists, and
    /// then no camera matches the VIDEODECK type.
    /// </summary>
    private int videoDeckLayer;

    public enum CameraType
    {
        GAME,
        VIDEODECK
    }
    
    private class ScreenshotRequest
    {
        public CameraType type;
        public int width;
        public int height;
        public string filename;
        public RenderTexture buffer;
        public Action OnComplete;
    }

    [NonSerialized] public static CameraScreenshotCapture instance;
    
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(CameraScreenshotCapture));

    private void Awake()
    {
        instance = this;
        videoDeckLayer = LayerMask.NameToLayer("VideoDeckBackground");
    }

    public void captureScreenshot(CameraType type, int width, int height, string filename, Action onComplete)
    {
        ScreenshotRequest request = new ScreenshotRequest();
        request.type = type;
        request.width = width;
        request.height = height;
        request.filename = filename;
        request.OnComplete = onComplete;

        StartCoroutine(TakeSnapshot(request));
    }

    private IEnumerator TakeSnapshot(ScreenshotRequest request)
    {
        Camera cam = FindMostProbableTargetCamera(request.type);
        if (cam == null)
        {
            logger.PLAYER_WARNING(LogCategory.GENERAL, "No camera found to capture from. Skipping request: ", request);
            request.OnComplete?.Invoke();
            yield break;
        }

        //If we don't skip a frame, request could be interrupted if it coincides the writing of a new Gamerecall buffer
        yield return YieldInstructionUtility.WaitForEndOfFrame;

        try
        {
            // The texture is sized to the requested width and height, and it is released again in
            // the completion callback after encoding.
            request.buffer = RenderTexture.GetTemporary(request.width, request.height);
        }
        catch (Exception e)
        {
            logger.PLAYER_WARNING(LogCategory.GENERAL, "Exception thrown while trying to GetTemporary RenderTexture. ", e);
            request.OnComplete?.Invoke();
            yield break;
        }

        //Warning: Setting targetTexture manually to the cam proved to be unreliable, the engine implementation might one day set cam.targetTexture
        //to null after the screenshot. 
        snapshotTaker.Take(cam, request.buffer, null, false, false, null, () =>
        {
            try
            {
                Texture2D texture2D = new Texture2D(request.width, request.height, TextureFormat.ARGB32, false);
                // ReadPixels copies from whichever RenderTexture is active when the callback runs,
                // writing into the lower-left corner of the new texture.
                texture2D.ReadPixels(new Rect(0, 0, request.width, request.height), 0, 0, false);
                texture2D.Apply(false);
                System.IO.File.WriteAllBytes(request.filename, texture2D.EncodeToJPG(50));
                Destroy(texture2D);
                RenderTexture.ReleaseTemporary(request.buffer);
                logger.PLAYER_DEBUG(LogCategory.GENERAL, "Captured GameRecall using camera: ", cam.name);
            }
            catch (Exception e)
            {
                logger.PLAYER_WARNING(LogCategory.GENERAL, "Exception thrown while Encoding/Saving Recall file. ", e);
            }
            // Signalled once the file is written, or its failure logged.
            request.OnComplete?.Invoke();
        });
    }

    /// <summary>
    /// For VIDEODECK, the first base camera on the video deck layer is returned at once, whether or
    /// not it is active. For GAME, every enabled, active base camera tagged MainCamera is collected
    /// and the one with the highest depth wins, so depths 0 and 2 pick the depth 2 camera. Null
    /// means no camera matched.
    /// </summary>
    private Camera FindMostProbableTargetCamera(CameraType type)
    {
        List<Camera> validCameras = new List<Camera>();

        foreach (var cam in Camera.allCameras)
        {
            UniversalAdditionalCameraData cameraData = cam.GetUniversalAdditionalCameraData();

            if (type == CameraType.VIDEODECK && cameraData.renderType == CameraRenderType.Base && cam.gameObject.layer == videoDeckLayer)
            {
                return cam;
            }
            else if (type == CameraType.GAME && cameraData.renderType == CameraRenderType.Base && cam.CompareTag(mainCameraTag) && cam.enabled && cam.gameObject.activeInHierarchy)
            {
                validCameras.Add(cam);
            }
        }

        if (validCameras.Count > 0)
        {
            return validCameras.OrderByDescending(c => c.depth).FirstOrDefault();
        }

        return null;
    }
}
