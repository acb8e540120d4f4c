// The host's side of the engine stand-in (no Unity counterpart): what the Unity player and its scenes would do.
// A program or a test builds scene objects, steps frames, feeds touches and keys, and delivers the collisions and
// triggers that the physics engine would report.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Folder of PlayerPrefs and Application.persistentDataPath: GAME_DATA_DIR, else the user's local data folder.</summary>
        public static string DataPath { get; private set; } = UserDataPath;
        /// <summary>What builds each scene's objects when it loads, by scene name.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Exceptions thrown by scripts; the engine logs them and goes on, as the player does.</summary>
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>Whether Debug.Log also prints to standard output.</summary>
        public static bool Echo = true;

        public static string UserDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tower-climb")
                    : dir;
            }
        }

        /// <summary>Starts an empty world on the given data folder (a fresh temporary one when null), in SplashScene.</summary>
        public static void Reset(string dataPath = null)
        {
            Engine.Clear();
            SceneManager.ClearListeners();
            SceneBuilders.Clear();
            Errors.Clear();
            OpenedUrls.Clear();
            Input.Clear();
            PlayerPrefs.Unload();
            StandIns.Reset();
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "tower-climb-" + Guid.NewGuid().ToString("N"));
            Time.timeScale = 1;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
            Application.systemLanguage = SystemLanguage.English;
            SetScreen(1080, 1920, 420);
        }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }

        public static SystemLanguage SystemLanguage { get => Application.systemLanguage; set => Application.systemLanguage = value; }

        /// <summary>Makes objects as a scene holds them: every Awake and OnEnable runs after build returns, once all fields are wired.</summary>
        public static void Build(Action build)
        {
            Engine.deferDepth++;
            try { build(); }
            finally { Engine.deferDepth--; }
            if (Engine.deferDepth > 0) return;
            foreach (GameObject go in Engine.gameObjects.ToArray())
                if (go.transform.parent == null && !go.destroyed) Engine.Refresh(go);
        }

        /// <summary>Makes a prefab: its objects are assets that get no messages; Instantiate copies them into the scene.</summary>
        public static GameObject Asset(Func<GameObject> build)
        {
            bool was = Engine.buildingAssets;
            Engine.buildingAssets = true;
            try { return build(); }
            finally { Engine.buildingAssets = was; }
        }

        /// <summary>Loads a scene at once, as if a script had asked for it and the frame had ended.</summary>
        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
            Engine.EndOfFrame();
        }

        public static void Step(float dt = 0.02f) => Engine.Step(dt);

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) Engine.Step(dt);
        }

        /// <summary>Steps frames until done() holds; false when maxSeconds of unscaled time pass first.</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds = 30, float dt = 0.02f)
        {
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (done()) return true;
                Engine.Step(dt);
            }
            return done();
        }

        // ---- input for the next frame ----

        public static void Press(Vector2 screenPosition) => Input.Set(screenPosition, TouchPhase.Began);
        public static void Drag(Vector2 screenPosition) => Input.Set(screenPosition, TouchPhase.Moved);
        public static void Release(Vector2 screenPosition) => Input.Set(screenPosition, TouchPhase.Ended);
        public static void Key(KeyCode key) => Input.keys.Add(key.ToString());
        public static void Key(string name) => Input.keys.Add(name);

        /// <summary>Presses and releases at one point over two frames.</summary>
        public static void Tap(Vector2 screenPosition)
        {
            Press(screenPosition);
            Step();
            Release(screenPosition);
            Step();
        }

        /// <summary>A UI button's click: it reaches onClick only while the EventSystem object is active and the button can be used.</summary>
        public static bool Click(Action onClick, Selectable button = null)
        {
            if (GameObject.FindGameObjectWithTag("EventSystem") == null) return false;
            if (button != null && (!button.interactable || !button.gameObject.activeInHierarchy)) return false;
            onClick();
            return true;
        }

        // ---- physics contacts ----

        public static void Collide(GameObject a, GameObject b)
        {
            Engine.SendToObject(a, "OnCollisionEnter2D", new Collision2D(b));
            Engine.SendToObject(b, "OnCollisionEnter2D", new Collision2D(a));
        }

        /// <summary>Trigger contact between a and b; phase is Enter, Stay or Exit.</summary>
        public static void Trigger(GameObject a, GameObject b, string phase = "Enter")
        {
            Engine.SendToObject(a, "OnTrigger" + phase + "2D", b.GetComponent<Collider2D>());
            Engine.SendToObject(b, "OnTrigger" + phase + "2D", a.GetComponent<Collider2D>());
        }

        /// <summary>Sends OnApplicationPause to every live script.</summary>
        public static void Pause(bool paused)
        {
            foreach (Behaviour b in Engine.behaviours.ToArray())
                if (b.live) Engine.Send(b, "OnApplicationPause", paused);
        }

        /// <summary>Writes the preferences, as the player does when it quits.</summary>
        public static void Quit() => PlayerPrefs.Save();
    }
}
