// Stand-in for the Unity engine: a plain replacement with only the members GBGravity calls, plus
// the least a host (the example or a test) needs to drive them. It renders nothing: GUI.Label
// prints to standard output in place of the screen, and the host presses keys and moves the clock.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    // Holds only the diagonal, which is all a scale needs.
    public struct Matrix4x4
    {
        public float m00, m11, m22;

        public static Matrix4x4 identity { get { return Scale(new Vector3(1f, 1f, 1f)); } }

        public static Matrix4x4 Scale(Vector3 v) { return new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z }; }
    }

    // One shared value that the game and the mod both set.
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    // The host moves the clock on.
    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int height { get; set; } = 1080;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text)
        {
            Console.WriteLine("[screen, scale " + matrix.m00.ToString("0.##", CultureInfo.InvariantCulture) + "] " + text);
        }
    }

    // Unity's own values for the keys a setting may name.
    public enum KeyCode
    {
        Minus = 45, Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        // The keys the host pressed in the current frame; the host clears it when the frame ends.
        public static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }
}

namespace UnityEngine.InputSystem
{
    // The Input System's keyboard, with only the default keys; it reads the same pressed keys.
    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();

        public KeyControl gKey { get { return new KeyControl(KeyCode.G); } }
        public KeyControl rKey { get { return new KeyControl(KeyCode.R); } }
        public KeyControl equalsKey { get { return new KeyControl(KeyCode.Equals); } }
        public KeyControl minusKey { get { return new KeyControl(KeyCode.Minus); } }
    }

    public class KeyControl
    {
        private readonly KeyCode key;

        public KeyControl(KeyCode key) { this.key = key; }

        public bool wasPressedThisFrame { get { return Input.pressed.Contains(key); } }
    }
}
