// Stand-in for the Unity engine's services: Time, Screen, Application, Input, PlayerPrefs, JsonUtility, Debug,
// Resources, GUI, Analytics and SceneManager. State is kept in memory and, for PlayerPrefs and
// persistentDataPath, in the folder that Host.DataPath names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get; internal set; } = 420;
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static string persistentDataPath { get { Directory.CreateDirectory(Host.DataPath); return Host.DataPath; } }
        /// <summary>
        /// Only records the URL in Host.OpenedUrls and logs it, where Unity hands it to the system
        /// to open.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
    }

    public struct Touch
    {
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    /// <summary>One finger, mirrored as the left mouse button, and keys pressed for one frame; the host sets them.</summary>
    public static class Input
    {
        internal static bool touching, pressed, released;
        internal static Touch touch;
        internal static readonly HashSet<string> keys = new HashSet<string>();
        public static Vector3 mousePosition => touch.position;
        /// <summary>
        /// At most one touch is ever reported, unlike Unity, which counts every finger on the
        /// screen.
        /// </summary>
        public static int touchCount => touching ? 1 : 0;
        /// <summary>
        /// The index is ignored, so any index gives the one touch, where Unity throws for an index
        /// outside touchCount.
        /// </summary>
        public static Touch GetTouch(int index) => touch;
        public static bool GetMouseButton(int button) => button == 0 && touching && touch.phase != TouchPhase.Ended;
        public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && released;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key.ToString());
        public static bool GetKeyDown(string name) => keys.Contains(name);

        internal static void Set(Vector2 position, TouchPhase phase)
        {
            touch = new Touch { position = position, phase = phase };
            touching = true;
            pressed |= phase == TouchPhase.Began;
            released |= phase == TouchPhase.Ended;
        }

        internal static void EndFrame()
        {
            pressed = released = false;
            keys.Clear();
            if (!touching) return;
            if (touch.phase == TouchPhase.Ended) touching = false;
            else touch = new Touch { position = touch.position, phase = TouchPhase.Stationary };
        }

        internal static void Clear()
        {
            touching = pressed = released = false;
            touch = default;
            keys.Clear();
        }
    }

    /// <summary>Preferences kept in PlayerPrefs.json under Host.DataPath; a missing key reads as the default.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static bool dirty;
        static string FilePath => Path.Combine(Host.DataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out JsonElement v) && v.TryGetInt32(out int i) ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); dirty = true; }
        public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value); dirty = true; }
        public static void DeleteAll() { Values.Clear(); dirty = true; }
        public static void Save() { dirty = true; Flush(); }

        internal static void Flush()
        {
            if (!dirty) return;
            dirty = false;
            Directory.CreateDirectory(Host.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        internal static void Unload() { values = null; dirty = false; }
    }

    /// <summary>JSON of an object's public fields, as the engine's serializer writes it.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json also writes public properties here, unlike Unity's JsonUtility, which
        /// serializes fields only.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Debug
    {
        /// <summary>
        /// Goes to standard output, and only while Host.Echo is set, instead of to the player log.
        /// </summary>
        public static void Log(object message) { if (Host.Echo) Console.WriteLine(message); }
        public static void LogError(object message) => Log("Error: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Resources
    {
        /// <summary>No asset bundle is shipped: every load finds nothing.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public class GUIStyleState { public Color textColor { get; set; } }
    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }
    public static class GUI
    {
        /// <summary>
        /// Draws nothing, where Unity draws the label on screen when called from OnGUI.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }
    /// <summary>Analytics: events go nowhere.</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
    }

    /// <summary>Scenes load at the end of the frame (async ones a frame later); the host builds their objects.</summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static void LoadScene(string sceneName) => Engine.QueueLoad(sceneName, null);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.QueueLoad(Engine.buildScenes[sceneBuildIndex], op);
            return op;
        }
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearListeners() => sceneLoaded = null;
    }
}
