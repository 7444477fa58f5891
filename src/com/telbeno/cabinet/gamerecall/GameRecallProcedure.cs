/*
 * A Unity component that saves a JPEG image for each game recall event of the current play and
 * then dispatches cabinet_update_gamerecallevent for that event. Awake forces the recall mode to
 * "camera", builds a DxCapture and writes a per-executable GPU preference under the current user's
 * DirectX registry key. Start and OnApplicationQuit then open and close that capture unless the
 * mode is "disabled". captureScreenshotOfCurrentPlay builds a file path from the event's GUID, a
 * timestamp, a per-recall counter and the sanitized context. It then branches on the mode string:
 * no capture, native DXGI capture, camera rendering, or an end-of-frame GPU readback handed to a
 * save thread. The dispatch comes from each branch's completion or failure callback.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.thread;
using com.telbeno.common.clock;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using ScreenCapture = UnityEngine.ScreenCapture;

namespace com.telbeno.cabinet.gamerecall
{
    public class GameRecallProcedure : MonoBehaviour
    {
        #region Init

        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameRecallProcedure));

        /// <summary>
        /// Reset to 0 on an event's FirstEvent and incremented once per call, so one recall's files
        /// sort as ts.0.ctx.jpg, ts.1.ctx.jpg and so on.
        /// </summary>
        private int screenshotCounter;
        private Guid screenshotGUID;

        private DxCapture capture;

        public void Awake()
        {
            // Whatever mode the model held is replaced here before Start reads it; later changes
            // to the model value select other branches per call.
            Cabinet.model.gameRecallMode.Value = "camera";

            capture = new DxCapture();

            setSpecialRegistryKey();
        }

        public void Start()
        {
            // OnApplicationQuit applies the same check, so close is only attempted when initialize
            // was.
            if ("disabled" != Cabinet.model.gameRecallMode.Value)
                capture.initialize();
        }

        private void setSpecialRegistryKey()
        {
            const string sPath = "Software\\Microsoft\\DirectX\\UserGpuPreferences";
            // The key is opened writable; OpenSubKey returns null when it does not exist, which is
            // when CreateSubKey makes it.
            var key = Registry.CurrentUser.OpenSubKey(sPath, true);
            if (key == null) key = Registry.CurrentUser.CreateSubKey(sPath);
            // The value name is this process's executable path, so the stored string applies only
            // to this executable.
            var exePath = Process.GetCurrentProcess().MainModule.FileName;
            const string gpuPreference = "GpuPreference = 2;";
            key.SetValue(exePath, gpuPreference);
            key.Close();
        }

        #endregion


        /// <summary>
        /// One reused single-element argument array for log calls, shared with the callbacks below;
        /// each log overwrites its slot first.
        /// </summary>
        private object[] logArg = new object[1];

        public Guid captureScreenshotOfCurrentPlay(GameRecallEvent gRecall)
        {
            // With no current play, nothing is captured, no update event is dispatched, and
            // Guid.Empty is returned.
            if (Cabinet.model.currentPlay == null)
            {
                logger.DEBUG(LogCategory.GAME_RECALL, "currentPlay model dat is null, gamerecall cancelled.");
                return Guid.Empty;
            }

            try
            {
                screenshotGUID = gRecall.CustomGuid.Value;

                if (gRecall.FirstEvent) screenshotCounter = 0;
                var ts = GlobalClock.NowAsTimestamp();

                var gameRecallDirectory = CabinetEventLog.getGameRecallDirectory(gRecall.CustomGuid.Value);
                if (!Directory.Exists(gameRecallDirectory)) Directory.CreateDirectory(gameRecallDirectory);
                // Characters unfit for a file name in the context are replaced with "_" before it
                // becomes part of the name.
                var context = FileUtils.sanitizedFileName(gRecall.NameContext, "_");
                var fileName = ts.ToString() + "." + screenshotCounter + "." + context + ".jpg";
                var path = Path.Combine(gameRecallDirectory, fileName);

                // The counter advances before capturing, so a failed capture still uses up its
                // number.
                screenshotCounter++;

                var grMode = Cabinet.model.gameRecallMode.Value;
                var grAdapter = Cabinet.model.gameRecallAdapter.Value;
                var grMonitor = Cabinet.model.gameRecallMonitor.Value;

                // The lambdas capture start and captureElapsedTime. The capture callback records
                // capture time and resets start, so the next callback measures saving alone.
                var start = DateTime.Now;
                long captureElapsedTime = 0;

                if ("disabled" == grMode)
                {
                    logArg[0] = "Screenshot capture disabled";
                    logger.DEBUG(LogCategory.GAME_RECALL, logArg);
                    Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
                }
                else if ("dxgi" == grMode)
                {
                    // Fixed 1080 and 1920 size arguments are passed regardless of the display's
                    // size.
                    capture.capture(path, grMonitor, 1080, 1920,
                        () =>
                        {
                            captureElapsedTime = (long) (DateTime.Now - start).TotalMilliseconds;
                            start = DateTime.Now;
                            Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
                        },
                        () =>
                        {
                            var saveElapsedTime = (long) (DateTime.Now - start).TotalMilliseconds;
                            logArg[0] = string.Format("Screenshot capture: {0}ms     save: {1}ms", captureElapsedTime,
                                saveElapsedTime);
                            logger.DEBUG(LogCategory.GAME_RECALL, logArg);
                        },
                        e =>
                        {
                            logArg[0] = "Screenshot capture failed";
                            logger.DEBUG(LogCategory.GAME_RECALL, logArg);

                            Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);

                            // The update event is dispatched whether or not an exception object
                            // was supplied; only its logging depends on e.
                            if (e != null)
                                logger.PLAYER_ERROR(LogCategory.GAME_RECALL, e);
                        });
                }
                else if ("camera" == grMode)
                {
                    int downsampleFactor;

                    // Displays at least 600 pixels wide are captured at a quarter size, others at
                    // half. For example, 1920x1080 gives 480x270, and a 480x320 display gives
                    // 240x160.
                    if (Display.displays[0].renderingWidth >= 600)
                    {
                        downsampleFactor = 4;
                    }
                    else
                    {
                        downsampleFactor = 2;
                    }

                    CameraScreenshotCapture.instance.captureScreenshot(CameraScreenshotCapture.CameraType.GAME,
                        Display.displays[0].renderingWidth / downsampleFactor,
                        Display.displays[0].renderingHeight / downsampleFactor, path,
                        () =>
                        {
                            // With the video deck on, the dispatch waits for a second 320x200
                            // capture of that camera.
                            if (GameTerminal.Instance.VideoDeckEnabled)
                            {
                                // screenshotCounter has already been incremented, so a main image
                                // ts.0.ctx.jpg gets ts.1.ctx.videodeck.jpg beside it.
                                var videoDeckFileName = ts.ToString() + "." + screenshotCounter + "." + context + ".videodeck.jpg";
                                var videoDeckPath = Path.Combine(gameRecallDirectory, videoDeckFileName);
                                CameraScreenshotCapture.instance.captureScreenshot(CameraScreenshotCapture.CameraType.VIDEODECK,
                                    320,
                                    200,
                                    videoDeckPath,
                                    () =>
                                    {
                                        Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
                                    });
                            }
                            else
                            {
                                Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
                            }
                        });
                }
                else
                {
                    // Any mode string other than the three above falls through to the GPU readback
                    // coroutine.
                    base.StartCoroutine(screenshotAsyncGpuReadback(path, gRecall));
                }
            }
            catch (Exception e)
            {
                // A throw anywhere above is logged, and the update event is still dispatched for
                // this gRecall.
                logger.EXCEPTION(LogCategory.GAME_RECALL, e);
                logArg[0] = "GameRecall failed. Skipping capture.";
                logger.PLAYER_WARNING(LogCategory.GAME_RECALL, logArg);

                Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
            }

            // On the exception path this may be a GUID set earlier, if the throw came before the
            // assignment.
            return screenshotGUID;
        }

        public void OnApplicationQuit()
        {
            if ("disabled" != Cabinet.model.gameRecallMode.Value)
                capture.close();
        }

        private IEnumerator screenshotAsyncGpuReadback(string path, GameRecallEvent gameRecallEvent = null)
        {
            // Waiting for the end of the frame makes the capture see the fully rendered frame.
            yield return YieldInstructionUtility.WaitForEndOfFrame;

            // Blocks until all earlier readback requests complete before a new one is queued.
            AsyncGPUReadback.WaitAllRequests();

            RenderTexture renderTexture = null;
            RenderTexture downsampledRenderTexture = null;
            try
            {
                renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0,
                    RenderTextureFormat.ARGB32);

                if (renderTexture != null)
                {
                    ScreenCapture.CaptureScreenshotIntoRenderTexture(renderTexture);

                    // Half-size target; Graphics.Blit scales into it, so 1920x1080 becomes
                    // 960x540.
                    downsampledRenderTexture = RenderTexture.GetTemporary(Screen.width / 2, Screen.height / 2, 0,
                        RenderTextureFormat.ARGB32);

                    Graphics.Blit(renderTexture, downsampledRenderTexture, Vector2.one, Vector2.zero);

                    // The full-size texture is released right away; the downsampled one lives on
                    // until OnCompleteReadback releases it.
                    RenderTexture.ReleaseTemporary(renderTexture);

                    AsyncGPUReadback.Request(downsampledRenderTexture, 0, TextureFormat.RGBA32,
                        OnCompleteReadback(downsampledRenderTexture, path, gameRecallEvent));
                }
                else logger.ERROR(LogCategory.GAME_RECALL, "Screenshot cannot be taken while game is disabled");
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.GAME_RECALL, e, "Could not prepare screenshot");
                if (renderTexture != null)
                    RenderTexture.ReleaseTemporary(renderTexture);
                if (downsampledRenderTexture != null)
                    RenderTexture.ReleaseTemporary(downsampledRenderTexture);
            }
        }

        /// <summary>
        /// Builds the readback callback as a closure over the texture, path and event, so each
        /// request carries its own state.
        /// </summary>
        private Action<AsyncGPUReadbackRequest> OnCompleteReadback(RenderTexture rt, string path,
            GameRecallEvent gRecall = null)
        {
            return (request) =>
            {
                try
                {
                    if (request.hasError)
                    {
                        logger.ERROR(LogCategory.GAME_RECALL, "GPU readback error detected.");
                        return;
                    }

                    var layerIndex = 0;

                    // Reads the second layer when the request reports more than one, otherwise the
                    // only layer.
                    if (request.layerCount > 1)
                        layerIndex = 1;

                    var data = request.GetData<byte>(layerIndex);

                    if (data.Length == 0)
                    {
                        logger.ERROR(LogCategory.GAME_RECALL, "Could not get GPU data.");
                        return;
                    }

                    // Readback data is only valid during the callback, so a persistent copy is
                    // made before it is handed to the save thread.
                    var clonedData = new NativeArray<byte>(data, Allocator.Persistent);

                    if (clonedData.Length == 0)
                    {
                        logger.ERROR(LogCategory.GAME_RECALL, "Could not allocate cpu memory data.");
                        return;
                    }

                    ScreenSaveToFileThread.Instance.AppendSaveToFile(path, clonedData, rt.graphicsFormat, (uint) rt.width,
                        (uint) rt.height, true);
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.GAME_RECALL, e);
                }
                finally
                {
                    // Runs on every exit from the callback, including the early error returns, so
                    // the texture is always returned and the event always dispatched.
                    if (rt != null)
                        RenderTexture.ReleaseTemporary(rt);

                    Cabinet.gameEvents.dispatch(GameEventType.cabinet_update_gamerecallevent, gRecall);
                }
            };
        }
    }
}
