// Stand-in for the Unity engine: Input readers for the game, plus host-facing setters.
// The setters (not Unity API) let the host program and tests feed the mouse, keys and touches of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        A = 97,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static bool mouseHeld;
        private static bool mouseDown;
        private static bool mouseUp;
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly List<Touch> touches = new List<Touch>();

        // Settable by the host (Unity's is read-only).
        public static Vector3 mousePosition { get; set; }

        // Settable by the host (Unity's is read-only).
        public static bool touchSupported { get; set; }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && mouseHeld;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static int touchCount
        {
            get { return touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Count)
            {
                throw new System.ArgumentOutOfRangeException("index", "Index out of bounds.");
            }
            return touches[index];
        }

        // Host: mouse button 0 pressed or not; a change records a Down or Up edge for this frame.
        public static void SetMouseButton(bool pressed)
        {
            if (pressed == mouseHeld)
            {
                return;
            }
            mouseHeld = pressed;
            if (pressed)
            {
                mouseDown = true;
            }
            else
            {
                mouseUp = true;
            }
        }

        // Host: the key goes down this frame.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        // Host: replaces the current touch list.
        public static void SetTouches(params Touch[] current)
        {
            touches.Clear();
            if (current != null)
            {
                touches.AddRange(current);
            }
        }

        // Host (called by Engine.RunFrame): clears this frame's edges and ages the touches.
        public static void EndFrame()
        {
            mouseDown = false;
            mouseUp = false;
            keysDown.Clear();
            for (int i = touches.Count - 1; i >= 0; i--)
            {
                Touch t = touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    touches.RemoveAt(i);
                }
                else if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved)
                {
                    t.phase = TouchPhase.Stationary;
                    touches[i] = t;
                }
            }
        }

        // Host: forgets all input state.
        public static void Reset()
        {
            mouseHeld = false;
            mouseDown = false;
            mouseUp = false;
            keysDown.Clear();
            touches.Clear();
            mousePosition = Vector3.zero;
            touchSupported = false;
        }
    }
}
