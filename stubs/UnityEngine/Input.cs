// Stand-in for Unity's engine API: Input, Touch, TouchPhase, KeyCode, IMECompositionMode.
// There is no touch screen, mouse or keyboard here: the host taps buttons by SendMessage, and
// touches the screen at a point with UnityHost.Touch (one finger: Began on the next frame, Ended
// on the one after; the mouse follows the touch, as Unity's simulateMouseWithTouches does). No keys.
using System;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        B = 98,
        D = 100,
        G = 103,
        I = 105,
        L = 108,
        P = 112,
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount { get { return UnityHost.TouchPhaseNow().HasValue ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            TouchPhase? phase = UnityHost.TouchPhaseNow();
            if (index != 0 || !phase.HasValue) throw new ArgumentException("Index out of bounds.");
            return new Touch { position = UnityHost.TouchPosition, phase = phase.Value };
        }

        public static Vector3 mousePosition { get { return UnityHost.TouchPosition; } }

        public static bool GetMouseButton(int button) { return button == 0 && UnityHost.TouchPhaseNow() == TouchPhase.Began; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && UnityHost.TouchPhaseNow() == TouchPhase.Began; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && UnityHost.TouchPhaseNow() == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return false; }

        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;
    }
}
