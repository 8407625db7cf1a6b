// Stand-in for UnityEngine.Input (mouse/touch state); the host or tests set it, otherwise no input.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        static readonly bool[] s_held = new bool[3];
        static readonly bool[] s_down = new bool[3];
        static readonly bool[] s_up = new bool[3];
        static int s_frame = -1;

        public static bool GetMouseButton(int button) => Valid(button) && s_held[button];
        public static bool GetMouseButtonDown(int button) => Valid(button) && s_down[button] && s_frame == Time.frameCount;
        public static bool GetMouseButtonUp(int button) => Valid(button) && s_up[button] && s_frame == Time.frameCount;

        // Host/test side: press or release a button in the current frame.
        public static void SetMouseButton(int button, bool pressed)
        {
            if (!Valid(button)) return;
            if (s_frame != Time.frameCount) { System.Array.Clear(s_down); System.Array.Clear(s_up); s_frame = Time.frameCount; }
            if (pressed && !s_held[button]) s_down[button] = true;
            if (!pressed && s_held[button]) s_up[button] = true;
            s_held[button] = pressed;
        }

        static bool Valid(int b) => b >= 0 && b < 3;
    }
}
