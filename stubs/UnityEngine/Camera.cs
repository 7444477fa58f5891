// Stand-in for Unity's Camera: a view of the scene with its projection; it computes screen and world points and renders nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;
        Matrix4x4? customWorldToCamera;
        float? customAspect;

        public float depth { get; set; }

        // Vertical, in degrees.
        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float focalLength { get; set; } = 50f;

        // The part of the target it draws on, 0..1 of its width and height.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public RenderTexture targetTexture { get; set; }

        public int targetDisplay { get; set; }

        /// <summary>
        /// This is read-only in this stub and is worked out from rect and the target's size.
        /// Unity's Camera also lets pixelRect be set, which changes rect to match.
        /// </summary>
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;

        public int pixelHeight => (int)pixelRect.height;

        /// <summary>
        /// These are the same as pixelWidth and pixelHeight here, unlike Unity, where these two
        /// take dynamic resolution scaling into account.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;

        public int scaledPixelHeight => pixelHeight;

        public float aspect
        {
            get { return customAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { customAspect = value; }
        }

        // The perspective or orthographic projection of the camera's settings, until one is set.
        public Matrix4x4 projectionMatrix
        {
            get { return customProjection ?? (orthographic ? Orthographic() : Perspective()); }
            set { customProjection = value; }
        }

        // From world to the camera's space, where the camera looks down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera.HasValue) return customWorldToCamera.Value;
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
            set { customWorldToCamera = value; }
        }

        public void ResetProjectionMatrix()
        {
            customProjection = null;
        }

        public void ResetWorldToCameraMatrix()
        {
            customWorldToCamera = null;
        }

        // Enabled cameras on active objects tagged MainCamera: the first of them.
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));

        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        // The other camera's settings, and its place, rotation and layer.
        public void CopyFrom(Camera other)
        {
            depth = other.depth;
            fieldOfView = other.fieldOfView;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            focalLength = other.focalLength;
            rect = other.rect;
            targetTexture = other.targetTexture;
            targetDisplay = other.targetDisplay;
            customProjection = other.customProjection;
            customWorldToCamera = other.customWorldToCamera;
            customAspect = other.customAspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        // Pixels from the lower left of the target; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = Multiply(projectionMatrix, new Vector4(view.x, view.y, view.z, 1f));
            float w = Math.Abs(clip.w) < 1e-7f ? 1e-7f : clip.w;
            Rect r = pixelRect;
            return new Vector3(r.x + (clip.x / w + 1f) / 2f * r.width, r.y + (clip.y / w + 1f) / 2f * r.height, -view.z);
        }

        // The world point under the screen point, position.z in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float x = (position.x - r.x) / r.width * 2f - 1f, y = (position.y - r.y) / r.height * 2f - 1f;
            Matrix4x4 inverse = projectionMatrix.inverse;
            Vector3 near = Project(Multiply(inverse, new Vector4(x, y, -1f, 1f)));
            Vector3 far = Project(Multiply(inverse, new Vector4(x, y, 1f, 1f)));
            float span = far.z - near.z;
            float t = Math.Abs(span) < 1e-7f ? 0f : (-position.z - near.z) / span;
            Vector3 view = Vector3.LerpUnclamped(near, far, t);
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(view);
        }

        Matrix4x4 Perspective()
        {
            float f = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0), n = nearClipPlane, fa = farClipPlane;
            return new Matrix4x4 { m00 = f / aspect, m11 = f, m22 = -(fa + n) / (fa - n), m23 = -2f * fa * n / (fa - n), m32 = -1f };
        }

        Matrix4x4 Orthographic()
        {
            float n = nearClipPlane, fa = farClipPlane;
            return new Matrix4x4 { m00 = 1f / (orthographicSize * aspect), m11 = 1f / orthographicSize, m22 = -2f / (fa - n), m23 = -(fa + n) / (fa - n), m33 = 1f };
        }

        static Vector4 Multiply(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        static Vector3 Project(Vector4 v)
        {
            return new Vector3(v.x / v.w, v.y / v.w, v.z / v.w);
        }
    }
}
