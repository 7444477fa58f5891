// Stand-in for Unity's Rendering.RenderPipelineManager: events around each rendered frame and camera, raised every frame after LateUpdate (nothing is drawn between them).
using System;
using System.Linq;

namespace UnityEngine.Rendering
{
    public static class RenderPipelineManager
    {
        static RenderPipelineManager()
        {
            PlayerLoopDriver.render += RenderFrame;
        }

        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;

        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;

        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        // The enabled cameras, by depth, each between its begin and end events.
        static void RenderFrame()
        {
            var context = new ScriptableRenderContext();
            Camera[] cameras = Camera.allCameras.OrderBy(c => c.depth).ToArray();
            Raise(beginFrameRendering, h => h(context, cameras));
            foreach (Camera camera in cameras)
            {
                Raise(beginCameraRendering, h => h(context, camera));
                Raise(endCameraRendering, h => h(context, camera));
            }
            Raise(endFrameRendering, h => h(context, cameras));
        }

        // Each handler on its own, so one that throws doesn't keep the others from running.
        static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    call((T)handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
