// Stand-in for Unity's player services the scripts call: Input, scene loading, Resources, Application, Debug.
// The class Host below is the stand-in's host side, not Unity's API: what the editor and player do around the
// scripts (scenes and prefabs, stepping frames, setting input, the data folder, clearing the world for tests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static int pendingScene = -1;
        internal static Scene activeScene;

        public static string resourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ShadowPlay");
        public static bool quitRequested;
        // Names of the clips played, and the exceptions the scripts threw, in order.
        public static readonly List<string> sounds = new List<string>();
        public static readonly List<Exception> exceptions = new List<Exception>();

        // A scene's build index is its place in registration order.
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));
        public static void RegisterPrefab(string resourcePath, GameObject prefab) => prefabs[resourcePath] = prefab;

        // Objects created inside build are prefab assets: outside the scene, never awoken nor updated.
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            Engine.buildingAsset++;
            try { return build(); }
            finally { Engine.buildingAsset--; }
        }

        public static void LoadScene(string name)
        {
            pendingScene = SceneIndex(name);
            LoadPendingScene();
        }
        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        static void LoadPendingScene()
        {
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            foreach (var go in Engine.objects.Where(g => !g.keptOnLoad && g.transform.parent == null).ToList()) Engine.DestroyNow(go);
            activeScene = new Scene(scenes[index].name, index);
            Engine.deferAwake++;
            try { scenes[index].build(); }
            finally { Engine.deferAwake--; }
            foreach (var go in Engine.objects.Where(g => g.transform.parent == null).ToList()) Engine.AwakeTree(go);
            SceneManager.RaiseLoaded(activeScene);
        }

        // One frame of the player loop, as Unity orders it.
        public static void Step(int frames = 1)
        {
            // Each frame lasts exactly Time.fixedDeltaTime, so FixedUpdate runs once per frame,
            // while in Unity frames take real time and FixedUpdate may run zero or several times
            // in one.
            for (int i = 0; i < frames && !quitRequested; i++)
            {
                Time.frameCount++;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.time += Time.deltaTime;
                Input.NextFrame();
                LoadPendingScene();
                Engine.RunStarts();
                Engine.Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Engine.Broadcast("Update");
                Engine.RunCoroutines(false);
                Engine.Broadcast("LateUpdate");
                Engine.RunCoroutines(true);
                foreach (var obj in Engine.toDestroy.ToList()) Engine.DestroyNow(obj);
                Engine.toDestroy.Clear();
            }
        }
        public static void RunSeconds(float seconds) => Step((int)Math.Ceiling(seconds / Time.fixedDeltaTime));
        // Steps until the condition holds, at most maxSeconds of game time; tells whether it held.
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
        {
            for (float t = 0; t < maxSeconds && !quitRequested; t += Time.fixedDeltaTime)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        // Input for the next frame.
        public static Vector3 mousePosition { get => Input.nextMouse; set => Input.nextMouse = value; }
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Input.nextKeys.Add(key);
            else Input.nextKeys.Remove(key);
        }
        public static void SetScroll(Vector2 delta) => Input.nextScroll = delta;
        public static void SetTouches(params Touch[] touches) => Input.nextTouches = touches;

        internal static void OnSoundPlayed(AudioClip clip) => sounds.Add(clip?.name);

        // Clears the world: objects, scenes, prefabs, coroutines, time, input and the engine's global settings; the
        // scripts' own static state and their sceneLoaded handlers stay.
        public static void Reset()
        {
            foreach (var go in Engine.objects.ToList()) Engine.DestroyNow(go);
            Engine.objects.Clear();
            Engine.coroutines.Clear();
            Engine.toDestroy.Clear();
            scenes.Clear();
            foreach (var prefab in prefabs.Values) Engine.DestroyNow(prefab);
            prefabs.Clear();
            sounds.Clear();
            exceptions.Clear();
            pendingScene = -1;
            activeScene = default;
            quitRequested = false;
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
            Physics2D.gravity = new Vector2(0, -9.81f);
            Social.Active = null;
        }
    }

    /// <summary>
    /// Only these keys exist, numbered 0 to 7 in order, while Unity's values differ (Space is 32,
    /// Mouse0 is 323), so casts between a key and an int give other numbers here.
    /// </summary>
    public enum KeyCode { None, Space, Escape, Tab, Return, Mouse0, Mouse1, Mouse2 }

    /// <summary>
    /// Holds only a position and its change; Unity's Touch also has fingerId and phase.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        internal static Vector3 nextMouse;
        internal static Vector2 nextScroll;
        internal static Touch[] nextTouches = new Touch[0], touches = new Touch[0];

        internal static void NextFrame()
        {
            lastKeys = keys;
            keys = new HashSet<KeyCode>(nextKeys);
            mousePosition = nextMouse;
            mouseScrollDelta = nextScroll;
            nextScroll = Vector2.zero;
            touches = nextTouches;
        }
        internal static void Clear()
        {
            nextKeys.Clear(); keys.Clear(); lastKeys.Clear();
            nextMouse = mousePosition = Vector3.zero;
            nextScroll = mouseScrollDelta = Vector2.zero;
            nextTouches = touches = new Touch[0];
        }

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && lastKeys.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    public static class Resources
    {
        // Data files load as TextAssets; art and sound load as blank objects where a placeholder exists.
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return Host.prefabs.TryGetValue(path, out var prefab) ? (T)(Object)prefab : null;
            var dir = System.IO.Path.Combine(Host.resourcesPath, System.IO.Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var asset = typeof(T) == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file)) : (Object)Activator.CreateInstance(typeof(T));
            asset.name = System.IO.Path.GetFileName(path);
            return (T)asset;
        }
    }

    /// <summary>
    /// Empty here, while Unity's AsyncOperation reports isDone, progress and a completed event, so
    /// a caller cannot wait on the load through it.
    /// </summary>
    public class AsyncOperation
    {
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Host.dataPath);
                return Host.dataPath;
            }
        }
        /// <summary>
        /// Only sets a flag that stops Host.Step and Host.RunUntil from running more frames, where
        /// Unity closes the player.
        /// </summary>
        public static void Quit() => Host.quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e)
        {
            Host.exceptions.Add(e);
            Console.WriteLine(e);
        }
        /// <summary>
        /// Draws nothing, where Unity shows the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        public static Scene GetActiveScene() => Host.activeScene;
        // The load happens at the start of the next frame, replacing the scene's objects.
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(Host.SceneIndex(sceneName));
        /// <summary>
        /// An unknown name arrives as index -1, which leaves no load pending, so nothing happens
        /// and nothing is logged, where Unity logs an error.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Host.pendingScene = sceneBuildIndex;
            return new AsyncOperation();
        }
    }
}
