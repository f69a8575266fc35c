// Stand-in for Unity (stubs/): the Input System's Mouse, reading the same host-driven mouse as Input.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class Mouse
    {
        static readonly Mouse instance = new Mouse();
        /// <summary>
        /// Never null here, unlike the Input System, where current is null while no mouse device is
        /// connected.
        /// </summary>
        public static Mouse current => instance;
        public UnityEngine.InputSystem.Controls.Vector2Control position { get; } = new UnityEngine.InputSystem.Controls.Vector2Control();
        public UnityEngine.InputSystem.Controls.ButtonControl leftButton { get; } = new UnityEngine.InputSystem.Controls.ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
        public override Vector2 ReadValue() => Input.mousePositionValue;
    }

    public class ButtonControl : InputControl<float>
    {
        public bool isPressed => Input.buttonHeld;
        public bool wasPressedThisFrame => Input.buttonDown;
        public bool wasReleasedThisFrame => Input.buttonUp;
        public override float ReadValue() => Input.buttonHeld ? 1f : 0f;
    }
}
