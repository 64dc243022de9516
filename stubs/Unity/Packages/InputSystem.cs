// Stand-in for Unity's Input System package (UnityEngine.InputSystem): Keyboard.current and Mouse.current read the
// same state as the legacy Input stand-in, which the host sets (Input.Press(KeyCode.LeftControl),
// Input.Press(KeyCode.Mouse0), Input.mousePosition), so one press is seen by both APIs as in a "Both" project.
using System;
using System.Linq;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        readonly KeyCode[] keys;
        internal ButtonControl(params KeyCode[] keys) { this.keys = keys; }
        public bool isPressed => keys.Any(Input.GetKey);
        public bool wasPressedThisFrame => keys.Any(Input.GetKeyDown);
        public bool wasReleasedThisFrame => keys.Any(Input.GetKeyUp) && !isPressed;
        public float ReadValue() => isPressed ? 1f : 0f;
    }

    public class Vector2Control
    {
        readonly Func<Vector2> read;
        internal Vector2Control(Func<Vector2> read) { this.read = read; }
        public Vector2 ReadValue() => read();
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public abstract class InputDevice { }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl ctrlKey { get; } = new ButtonControl(KeyCode.LeftControl, KeyCode.RightControl);
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
        public Vector2Control position { get; } = new Vector2Control(() => Input.mousePosition);
    }
}
