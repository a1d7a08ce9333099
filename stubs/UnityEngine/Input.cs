// Stand-in for Unity's engine API: Input, Touch, TouchPhase, KeyCode, IMECompositionMode.
// There is no touch screen, mouse or keyboard here (the host taps by SendMessage): no touches,
// no buttons or keys held.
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
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button) { return false; }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool GetMouseButtonUp(int button) { return false; }

        public static bool GetKeyDown(KeyCode key) { return false; }

        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;
    }
}
