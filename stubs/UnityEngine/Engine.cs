// Stand-in for the Unity engine's static settings, time, input, logging and the few components the
// project touches. Settings are plain values; nothing is rendered or played.
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 8;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static int particleRaycastBudget { get; set; } = 4096;
    }

    public static class Physics2D
    {
        public static bool autoSyncTransforms { get; set; } = true;
        public static bool reuseCollisionCallbacks { get; set; } = true;
        public static int velocityIterations { get; set; } = 8;
        public static int positionIterations { get; set; } = 3;
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when the Time class is first initialised, not when the program starts
        /// as in Unity, so early readings are smaller than Unity's.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public enum KeyCode
    {
        A,
        B,
        D,
        S,
        W,
        Space,
        Escape
    }

    /// <summary>
    /// The host holds and releases keys. There are no frames, so a key counts as just pressed for
    /// as long as it is held.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Held.Contains(key);

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Held.Add(key); else Held.Remove(key);
        }
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
    }

    public static class Resources
    {
        /// <summary>
        /// The stand-in loads no assets, so there is nothing to unload.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera component in the scene list regardless of tag; Unity's
        /// Camera.main looks for an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public class TrailRenderer : Component
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public readonly List<AudioClip> played = new List<AudioClip>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            played.Add(clip);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)System.Math.Sqrt(x * x + y * y);
    }
}

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode
        {
            Disabled,
            Enabled
        }

        public static Mode GCMode { get; set; } = Mode.Enabled;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call) => listeners += call;

        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float fillAmount { get; set; } = 1f;
    }

    /// <summary>
    /// Changing isOn calls the onValueChanged listeners, as a click on the toggle does.
    /// </summary>
    public class Toggle : Behaviour
    {
        private bool state;

        public Events.UnityEvent<bool> onValueChanged { get; } = new Events.UnityEvent<bool>();

        public bool isOn
        {
            get => state;
            set
            {
                if (state == value) return;
                state = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; }
    }
}
