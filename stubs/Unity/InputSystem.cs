// Stand-in for Unity's input system: the mouse the plug-in reads and warps,
// and the gamepad and joystick, which stay null until the host connects one.
namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        public static Mouse current;

        public readonly Vector2Control position = new Vector2Control();

        // The next read of the position returns the new spot.
        public void WarpCursorPosition(Vector2 position)
        {
            this.position.value = position;
        }
    }

    public sealed class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public sealed class Gamepad
    {
        public static Gamepad current;
    }

    public sealed class Joystick
    {
        public static Joystick current;
    }
}
