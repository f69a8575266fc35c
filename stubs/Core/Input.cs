// Stand-in for Unity (stubs/): legacy Input over the one mouse the host moves and presses.
namespace UnityEngine
{
    public static class Input
    {
        internal static Vector2 mousePositionValue;
        internal static bool buttonHeld, buttonDown, buttonUp;

        public static Vector3 mousePosition => mousePositionValue;
        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;

        internal static void EndFrame() { buttonDown = false; buttonUp = false; }

        internal static void ResetMouse()
        {
            mousePositionValue = Vector2.zero;
            buttonHeld = buttonDown = buttonUp = false;
        }
    }
}
