// Stand-in for Unity (stubs/): an orthographic Camera mapping screen pixels (EngineHost.ScreenWidth/Height)
// to world units around its position (no rotation, no rendering).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        /// <summary>The first enabled camera in the scene (the stand-in has no tags).</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in EngineHost.FindLive<Camera>(false))
                    if (c.enabled) return c;
                return null;
            }
        }

        public float aspect => (float)EngineHost.ScreenWidth / EngineHost.ScreenHeight;
        /// <summary>
        /// Always the full screen; Unity's follows the camera's viewport rect.
        /// </summary>
        public Rect pixelRect => new Rect(0f, 0f, EngineHost.ScreenWidth, EngineHost.ScreenHeight);

        /// <summary>
        /// Used even when orthographic is false; Unity would project in perspective then.
        /// </summary>
        float UnitsPerPixel => 2f * orthographicSize / EngineHost.ScreenHeight;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - EngineHost.ScreenWidth * 0.5f) * UnitsPerPixel,
                               c.y + (p.y - EngineHost.ScreenHeight * 0.5f) * UnitsPerPixel,
                               c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / UnitsPerPixel + EngineHost.ScreenWidth * 0.5f,
                               (w.y - c.y) / UnitsPerPixel + EngineHost.ScreenHeight * 0.5f,
                               w.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p) =>
            new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
    }
}
