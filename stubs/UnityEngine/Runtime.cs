// Stand-in for Unity's runtime services and attributes: Debug, Application, Screen, Input, KeyCode, PlayerPrefs (in memory),
// Resources, GUI/GUIStyle, SceneManager, Assert and the player-loop phase types named in [UpdateBefore/After].
// Stand-in only, for the host: Screen.width/height, Application.dataPath, Input.SetKey/SetMouseButton/mousePosition,
// Resources.Register(path, obj), SceneManager.SetBuildIndex(index, name), GUI.drawn (texts drawn by OnGUI this frame).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public abstract class PropertyAttribute : Attribute { }
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order = 0) { } }
    public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public sealed class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { this.loadType = loadType; }
    }

    public static class Debug {
        /// <summary>
        /// context is ignored, and messages go to standard output, with errors and exceptions on
        /// standard error. Unity writes them to its own log and Console window, where the context
        /// object can be selected.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception, Object context = null) => Console.Error.WriteLine(exception);
        /// <summary>
        /// Empty body: nothing is drawn, whereas Unity shows the line in the Scene view for
        /// duration seconds.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public static class Application {
        public static string dataPath = Environment.CurrentDirectory;
        public static bool isPlaying;
        public static int targetFrameRate = -1;
    }

    public static class Screen {
        public static int width = 1920, height = 1080;
    }

    public static class PlayerPrefs {
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static T Get<T>(string k, T d) => prefs.TryGetValue(k, out var v) && v is T t ? t : d;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
    }

    public static class Resources {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
        public static void Register(string path, Object obj) => registry[path] = obj;
        public static Object Load(string path) => registry.TryGetValue(path, out var o) ? o : null;
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    // Down/Up mean "changed since the last frame": a SetKey between frames shows as Down (or Up) during the next frame only.
    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static void SetKey(KeyCode key, bool pressed) {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(Key(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Key(name));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        // Unity's key names: "left", "a", "1", "space", "left shift", "right ctrl", "enter", "[1]", "f1" ...
        static KeyCode Key(string name) {
            switch (name) {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
            }
            string n = name.Replace(" ", "").Replace("ctrl", "control");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) n = "Keypad" + n[1];
            if (Enum.TryParse(n, true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    [Serializable] public class GUIStyle { }
    public static class GUI {
        public static readonly List<string> drawn = new List<string>();
        /// <summary>
        /// position and style are ignored and only the text is recorded in drawn, whereas Unity
        /// draws the box on screen.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style) => drawn.Add(text);
        public static void Box(Rect position, string text) => drawn.Add(text);
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }
    public static class SceneManager {
        internal static Scene active = new Scene { name = "Scene" };
        public static Scene GetActiveScene() => active;
        public static void SetBuildIndex(int buildIndex, string name = "Scene") => active = new Scene { buildIndex = buildIndex, name = name };
    }
}

namespace UnityEngine.Assertions {
    public class AssertionException : Exception { public AssertionException(string message) : base(message) { } }
    // Failures throw, as with Assert.raiseExceptions set.
    public static class Assert {
        static void That(bool ok, string message) { if (!ok) throw new AssertionException("Assertion failed. " + message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) => That(EqualityComparer<T>.Default.Equals(expected, actual), $"Expected {expected}, got {actual}. {message}");
    }
}

namespace UnityEngine.Experimental.PlayerLoop {
    public struct FixedUpdate { }
    public struct Update { }
}
