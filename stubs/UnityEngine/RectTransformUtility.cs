// Stand-in for Unity's UnityEngine.RectTransformUtility: screen points carried onto the plane of a RectTransform.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // The world point on the rectangle's plane under the screen point; false when the plane lies behind the camera.
        // With no camera (a screen-space overlay canvas) screen and world coincide.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            Transform eye = cam.transform;
            float distance = Vector3.Dot(rect.position - eye.position, eye.forward);
            worldPoint = Vector3.zero;
            if (distance <= 0f) return false;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
            return true;
        }

        // The same point in the rectangle's own space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint)) return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }
    }
}
