// Stand-in for UnityEngine.Input and KeyCode: the keys, mouse buttons and axes that the host sets for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> queuedPresses = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queuedTaps = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queuedReleases = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> tapped = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> queuedAxes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector2 queuedScroll;

        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis not set up in its input manager. Values also come back exactly as set, with none
        /// of the sensitivity, gravity or smoothing that Unity applies.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        /// <summary>Host: the key is pressed in the next frame and released in the frame after.</summary>
        public static void Tap(KeyCode key) => queuedTaps.Add(key);

        /// <summary>Host: a key or mouse button held down (true) from the next frame on, or released (false).</summary>
        public static void Hold(KeyCode key, bool isDown)
        {
            if (isDown)
            {
                queuedPresses.Add(key);
            }
            else
            {
                queuedReleases.Add(key);
            }
        }

        /// <summary>Host: an axis value (mouse movement) for the next frame only.</summary>
        public static void SetAxis(string axisName, float value) => queuedAxes[axisName] = value;

        /// <summary>Host: the mouse wheel's movement for the next frame only.</summary>
        public static void Scroll(Vector2 delta) => queuedScroll = delta;

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode k in tapped)
            {
                held.Remove(k);
                up.Add(k);
            }
            tapped.Clear();
            foreach (KeyCode k in queuedReleases)
            {
                if (held.Remove(k))
                {
                    up.Add(k);
                }
            }
            queuedReleases.Clear();
            foreach (KeyCode k in queuedPresses)
            {
                if (held.Add(k))
                {
                    down.Add(k);
                }
            }
            queuedPresses.Clear();
            foreach (KeyCode k in queuedTaps)
            {
                if (held.Add(k))
                {
                    down.Add(k);
                }
                tapped.Add(k);
            }
            queuedTaps.Clear();
            axes.Clear();
            foreach (var pair in queuedAxes)
            {
                axes[pair.Key] = pair.Value;
            }
            queuedAxes.Clear();
            mouseScrollDelta = queuedScroll;
            queuedScroll = Vector2.zero;
        }
    }
}
