// Stand-in for Unity (stubs/): RectTransformUtility. A null camera means a ScreenSpaceOverlay canvas
// (world units are screen pixels); otherwise screen points map through the camera onto the rect's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        /// <summary>The point where the screen ray meets the rect's plane, relative to the rect's pivot.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;

            Vector3 origin, dir;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                dir = new Vector3(0f, 0f, 1f);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                origin = ray.GetPoint(0f);
                dir = ray.GetPoint(1f) - origin;
            }

            Vector3 pos = rect.position;
            Vector3 right = rect.TransformVector(new Vector3(1f, 0f, 0f));
            Vector3 up = rect.TransformVector(new Vector3(0f, 1f, 0f));
            Vector3 normal = UiMath.Cross(right, up);
            float denom = UiMath.Dot(dir, normal);
            if (denom == 0f || right.sqrMagnitude == 0f || up.sqrMagnitude == 0f) return false;

            Vector3 hit = origin + dir * (UiMath.Dot(pos - origin, normal) / denom);
            Vector3 d = hit - pos;
            localPoint = new Vector2(UiMath.Dot(d, right) / right.sqrMagnitude, UiMath.Dot(d, up) / up.sqrMagnitude);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 sp = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(sp.x, sp.y);
        }
    }
}
