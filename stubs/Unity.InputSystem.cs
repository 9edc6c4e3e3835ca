// Stand-in for Unity's Input System package (Unity.InputSystem): the keyboard and the keys the mod
// reads. Driving side: Press() makes a key report wasPressedThisFrame in the next frame only.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard? current { get; internal set; } = new();

        public KeyControl f10Key { get; } = new();
        public KeyControl f11Key { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        public void Press() => pressedFrame = Time.frameCount + 1;
    }
}
