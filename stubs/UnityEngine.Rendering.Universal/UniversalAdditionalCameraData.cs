// Stand-in for Unity URP's UniversalAdditionalCameraData: the pipeline's settings of one camera (base or overlay, and the overlays stacked on a base).
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;

        // The overlay cameras drawn over this base camera, in order; an overlay has none.
        public List<Camera> cameraStack => renderType == CameraRenderType.Base ? stack : null;

        readonly List<Camera> stack = new List<Camera>();
    }
}
