// Stand-in for the Unity engine's player loop: object registry, activation and messages (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Instantiate, Destroy and scene loading.
// The host (UnityEngine.Host) steps it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly string[] buildScenes = { "SplashScene", "SettingsMenu", "Infinite_Dungeon", "Dungeon" };

        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<Behaviour> behaviours = new List<Behaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> destroyQueue = new List<Object>();
        static List<(string scene, AsyncOperation op)> pendingLoads = new List<(string, AsyncOperation)>();
        internal static string activeScene = buildScenes[0];
        internal static bool buildingAssets;
        internal static int deferDepth;
        internal static int frame, fixedStep;
        static float fixedAccumulator;

        /// <summary>Drops the whole world: every object reads as destroyed, without messages.</summary>
        internal static void Clear()
        {
            foreach (GameObject go in gameObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            gameObjects = new List<GameObject>();
            behaviours = new List<Behaviour>();
            coroutines = new List<Coroutine>();
            destroyQueue = new List<Object>();
            pendingLoads = new List<(string, AsyncOperation)>();
            activeScene = buildScenes[0];
            buildingAssets = false;
            deferDepth = 0;
            frame = fixedStep = 0;
            fixedAccumulator = 0;
        }

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static Component AddComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            FillSerializedDefaults(c);
            if (c is Behaviour b)
            {
                behaviours.Add(b);
                if (deferDepth == 0 && go.activeInHierarchy) Wake(b);
            }
            return c;
        }

        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabledFlag && !b.live && !b.destroyed && b.gameObject.activeInHierarchy) SetLive(b, true);
        }

        internal static void SetLive(Behaviour b, bool live)
        {
            if (b.live == live) return;
            b.live = live;
            Send(b, live ? "OnEnable" : "OnDisable");
        }

        /// <summary>Brings the messages of go's subtree in line with its active state.</summary>
        internal static void Refresh(GameObject go)
        {
            if (deferDepth > 0 || go.isAsset) return;
            bool now = go.activeInHierarchy;
            if (now != go.wasActive)
            {
                go.wasActive = now;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (now) { if (go.activeInHierarchy) Wake(b); }
                    else
                    {
                        SetLive(b, false);
                        StopCoroutines(b);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        static void StopCoroutines(Behaviour b)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == b) c.done = true;
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Send(Behaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e) { Report(b, message, e.InnerException); }
        }

        internal static void Report(Object source, string where, Exception e)
        {
            string text = e.GetType().Name + ": " + e.Message + " (" + source?.GetType().Name + "." + where + ")\n" + e.StackTrace;
            Host.Errors.Add(text);
            Debug.LogError(text);
        }

        /// <summary>Sends a physics message to every script on go, disabled ones too, as the physics engine does.</summary>
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.awoken && !b.destroyed) Send(b, message, arg);
        }

        // ---- frame loop ----

        internal static void Step(float dt)
        {
            frame++;
            Time.unscaledDeltaTime = dt;
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            // What was destroyed between frames (by the host, or in Awake during a load) is gone before any Start.
            FlushDestroys();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            // Unlike Unity, which limits the time one frame can add through Time.maximumDeltaTime,
            // this loop runs as many FixedUpdate steps as the accumulated time allows.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                fixedStep++;
                ResumeCoroutines(true);
                Time.deltaTime = frameDelta;
            }
            Broadcast("Update");
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            EndOfFrame();
        }

        static void RunStarts()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.started || !b.live || b.destroyed) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.started && b.live && !b.destroyed) Send(b, message);
        }

        internal static void EndOfFrame()
        {
            FlushDestroys();
            foreach (var load in pendingLoads.ToArray())
            {
                if (load.op != null && load.op.progress < 0.9f) { load.op.progress = 0.9f; continue; }
                pendingLoads.Remove(load);
                LoadNow(load.scene);
                if (load.op != null) { load.op.progress = 1f; load.op.isDone = true; }
                FlushDestroys();
            }
            Input.EndFrame();
            PlayerPrefs.Flush();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e)
            {
                c.done = true;
                Report(c.owner, c.methodName ?? "coroutine", e);
                return;
            }
            object wait = c.routine.Current;
            if (wait is IEnumerator nested && !(wait is CustomYieldInstruction))
                wait = StartCoroutine(c.owner, nested, null);
            c.waitOn = wait;
            c.yieldFrame = frame;
            c.yieldFixedStep = fixedStep;
            if (wait is WaitForSeconds s) c.resumeTime = Time.time + s.seconds;
        }

        static bool Ready(Coroutine c, bool fixedPhase)
        {
            object w = c.waitOn;
            if (w is WaitForFixedUpdate) return fixedPhase && fixedStep > c.yieldFixedStep;
            if (fixedPhase) return false;
            if (frame <= c.yieldFrame) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= c.resumeTime - 1e-5f;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool fixedPhase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (Ready(c, fixedPhase)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && !b.destroyed)
            {
                SetLive(b, false);
                StopCoroutines(b);
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // ---- scenes ----

        internal static void QueueLoad(string scene, AsyncOperation op) => pendingLoads.Add((scene, op));

        static void LoadNow(string scene)
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.destroyed && !go.isAsset && go.transform.parent == null && go.sceneName != DontDestroyScene) DestroyNow(go);
            activeScene = scene;
            if (Host.SceneBuilders.TryGetValue(scene, out Action build)) Host.Build(build);
            SceneManager.RaiseLoaded(new Scene(scene));
        }

        // ---- Instantiate ----

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Any other object, such as a ScriptableObject, comes back here as the same instance,
            // whereas Unity's Instantiate returns a new copy of it.
            if (source == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            Transform t = copy.transform;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null) { t.localPosition = source.transform.position; t.localRotation = source.transform.rotation; }
            Refresh(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            bool assets = buildingAssets;
            buildingAssets = false;
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeFlag = source.activeFlag };
            buildingAssets = assets;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = go;
                go.components.Add(clone);
                if (clone is Behaviour b) behaviours.Add(b);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Engine).Assembly;

        /// <summary>The serializer never leaves a script's public strings, lists, arrays or serializable classes null.</summary>
        static void FillSerializedDefaults(Component c)
        {
            for (Type t = c.GetType(); t.Assembly != engineAssembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(c) != null || f.IsInitOnly || f.IsNotSerialized || !Serializable(ft)
                        || typeof(Object).IsAssignableFrom(ft) || ft.IsValueType) continue;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else f.SetValue(c, Activator.CreateInstance(ft, true));
                }
        }

        /// <summary>Copies what the engine would serialize: the public fields of game scripts, the state of engine components.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabledFlag = fb.enabledFlag;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked SerializeField are skipped on game scripts here,
                    // unlike Unity, which serializes them and so copies them into the clone.
                    if (f.IsNotSerialized || f.IsInitOnly || !(engineType || f.IsPublic) || !Serializable(f.FieldType)) continue;
                    f.SetValue(to, DeepCopy(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            // Every struct counts as serializable here, while Unity serializes a custom struct
            // only when it is marked Serializable.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object DeepCopy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(DeepCopy(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(DeepCopy(item, map));
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsValueType || !type.IsSerializable || type.Assembly == typeof(object).Assembly) return value;
            object clone = Activator.CreateInstance(type, true);
            // A nested serializable class gets only its public fields copied here, so its private
            // SerializeField fields keep their defaults, unlike Unity.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!f.IsNotSerialized) f.SetValue(clone, DeepCopy(f.GetValue(value), map));
            return clone;
        }
    }
}
