// Stand-in for the Unity engine: Input and the IMGUI Event. Nothing reads a device: keys, axes,
// mouse buttons and acceleration come from the stand-in's own setters (SetKey, SetAxis,
// SetMouseButton, SetAcceleration) that the host or a test calls between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32, Minus = 45,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56,
        Equals = 61, LeftBracket = 91, RightBracket = 93,
        B = 98, C = 99, D = 100, E = 101, F = 102, H = 104, L = 108, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, W = 119
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseHeld = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector3 accel;

        // Runs before Input is first used, so the hooks are in place for every frame that reads it.
        static Input()
        {
            Engine.OnFrameEnd += EndFrame;
            Engine.OnReset += Clear;
        }

        static void EndFrame() => down.Clear();
        static void Clear() { held.Clear(); EndFrame(); mouseHeld.Clear(); axes.Clear(); accel = Vector3.zero; }

        /// <summary>Presses or releases a key; GetKeyDown sees a press during the next frame only.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (!pressed) held.Remove(key);
            else if (held.Add(key)) down.Add(key);
        }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetMouseButton(int button, bool pressed) { if (pressed) mouseHeld.Add(button); else mouseHeld.Remove(button); }
        public static void SetAcceleration(Vector3 value) => accel = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
        public static Vector3 acceleration => accel;
    }

    /// <summary>The IMGUI event that OnGUI reads; a test sets Event.current before a frame (or before it calls OnGUI).</summary>
    public class Event
    {
        static Event() { Engine.OnReset += () => current = null; }

        public static Event current { get; set; }
        public bool alt { get; set; }
        public KeyCode keyCode { get; set; }
        /// <summary>Whether a script called Use on it.</summary>
        public bool used { get; private set; }
        public void Use() => used = true;
    }
}
