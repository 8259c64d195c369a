// Plain stand-in for the Unity engine, written from the calls that the game's scripts make; not Unity's code.
// The frame loop, scenes, coroutines and messages; Application, PlayerPrefs, Random and Input.
// Host is what the host program calls to run the game: register the scenes, run a frame, set the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const float Step = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(string message, object[] args)> messages = new List<(string, object[])>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int? pendingLoad;

        class Routine { public MonoBehaviour owner; public IEnumerator steps; public double due; }

        public static bool Running { get; private set; }
        static double Time;
        // What the scripts threw, as Unity would log it; the frame goes on.
        public static readonly List<string> Errors = new List<string>();

        // Starts the game anew: reads the prefs file and loads the first scene.
        public static void Start(string prefsPath, params (string name, Action build)[] buildOrder)
        {
            objects.Clear(); doomed.Clear(); routines.Clear(); messages.Clear(); Errors.Clear();
            scenes.Clear(); scenes.AddRange(buildOrder);
            pendingLoad = null; Time = 0; Running = true;
            Input.Set(null, null);
            Network.Reset();
            Random.InitState(Environment.TickCount);
            PlayerPrefs.Load(prefsPath);
            Load(0);
        }

        public static string SceneName { get { return scenes[Application.loadedLevel].name; } }

        // One fixed step of game time; uiEvent is a button, slider or field of the scene, handled first.
        public static void Frame(Action uiEvent = null)
        {
            Time += Step;
            var arrived = messages.ToList();
            messages.Clear();
            foreach (var (message, args) in arrived) Broadcast(message, args);
            if (uiEvent != null) Guard("UI event", uiEvent);
            StartNew();
            foreach (var behaviour in Behaviours().Where(b => b.started)) Send(behaviour, "FixedUpdate");
            Physics2D.Simulate(Step);
            foreach (var routine in routines.ToList())
            {
                if (!Object.Alive(routine.owner) || !routine.owner.gameObject.activeInHierarchy) routines.Remove(routine);
                else if (routine.due <= Time + 1e-6) Advance(routine);
            }
            foreach (var behaviour in Behaviours().Where(b => b.started)) Send(behaviour, "Update");
            Input.Set(null, null);
            foreach (var o in doomed.ToList()) Kill(o);
            doomed.Clear();
            if (pendingLoad is int level) { pendingLoad = null; Load(level); }
        }

        public static void SetTouch(Vector2 position, Vector2 delta) { Input.Set(new Touch { position = position, deltaPosition = delta }, null); }
        public static void SetKey(KeyCode key) { Input.Set(null, key); }

        // Ends the game and writes the prefs file.
        public static void Quit() { Running = false; PlayerPrefs.Save(); }

        // The components of the objects active in the scene, in the order they were made.
        public static IEnumerable<Component> Components { get { return Live().SelectMany(g => g.components).ToList(); } }

        internal static IEnumerable<GameObject> Live() { return objects.Where(g => !g.destroyed && g.activeInHierarchy); }

        static List<MonoBehaviour> Behaviours()
        {
            return Components.OfType<MonoBehaviour>().ToList();
        }

        static void StartNew()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (var behaviour in fresh.Where(b => b.gameObject.activeInHierarchy))
                {
                    behaviour.started = true;
                    Wake(behaviour);
                    if (Send(behaviour, "Start") is IEnumerator steps) StartCoroutine(behaviour, steps);
                }
        }

        internal static void Awake(GameObject root)
        {
            foreach (var behaviour in Behaviours().Where(b => !b.awoken && IsUnder(b.transform, root.transform))) Wake(behaviour);
        }

        static bool IsUnder(Transform t, Transform root) { return t == root || (t.parent != null && IsUnder(t.parent, root)); }

        static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            var routine = new Routine { owner = owner, steps = steps };
            routines.Add(routine);
            Advance(routine);
        }

        static void Advance(Routine routine)
        {
            bool more = false;
            Guard(routine.owner.GetType().Name + " coroutine", () => more = routine.steps.MoveNext());
            if (!more) { routines.Remove(routine); return; }
            // WaitForSeconds waits in game time; anything else waits for the next frame.
            routine.due = Time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : Step / 2);
        }

        // Messages such as "Start" or "OnServerInitialized", found by name, private ones too.
        static object Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            var key = (behaviour.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = behaviour.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (method == null || behaviour.destroyed || !behaviour.gameObject.activeInHierarchy) return null;
            object result = null;
            Guard(behaviour.GetType().Name + "." + message, () => result = method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args));
            return result;
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (var behaviour in Behaviours()) Send(behaviour, message, args);
        }

        // A message for every script, sent at the start of the next frame.
        internal static void Later(string message, params object[] args) { messages.Add((message, args)); }

        static void Guard(string where, Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Errors.Add(where + ": " + error);
                Console.Error.WriteLine(where + ": " + error.GetType().Name + ": " + error.Message);
            }
        }

        static void Kill(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
                g.transform.Attach(null);
                objects.Remove(g);
                foreach (var component in g.components) component.destroyed = true;
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
            o.destroyed = true;
        }

        internal static void LoadLater(int level)
        {
            if (level < 0 || level >= scenes.Count) throw new ArgumentException("No scene " + level + " in the build order");
            pendingLoad = level;
        }

        internal static int SceneIndex(string name)
        {
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0) throw new ArgumentException("No scene '" + name + "' in the build order");
            return index;
        }

        static void Load(int level)
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear();
            routines.Clear();
            Application.loadedLevel = level;
            scenes[level].build();
            foreach (var behaviour in Behaviours()) Wake(behaviour);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public enum RuntimePlatform { WindowsEditor, Android }

    public static class Application
    {
        public static int targetFrameRate;
        // A touch game.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int loadedLevel { get; internal set; }
        // Both load at the end of the frame.
        public static void LoadLevel(int index) { Host.LoadLater(index); }
        public static void LoadLevel(string name) { Host.LoadLater(Host.SceneIndex(name)); }
        /// <summary>
        /// Here the load waits for the end of the frame like LoadLevel and returns nothing, while
        /// Unity's LoadLevelAsync loads in the background and returns an AsyncOperation.
        /// </summary>
        public static void LoadLevelAsync(string name) { LoadLevel(name); }
        public static void Quit() { Host.Quit(); }
    }

    // Kept in a plain text file, a line a key: type, key and value between tabs.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string path;

        public static int GetInt(string key) { return values.TryGetValue(key, out var v) && v is int i ? i : 0; }
        public static float GetFloat(string key) { return values.TryGetValue(key, out var v) && v is float f ? f : 0f; }
        public static string GetString(string key) { return values.TryGetValue(key, out var v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }

        public static void Save()
        {
            File.WriteAllLines(path, values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p =>
                (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }

        internal static void Load(string file)
        {
            path = file;
            values.Clear();
            if (!File.Exists(file)) return;
            foreach (var fields in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                values[fields[1]] = fields[0] == "int" ? int.Parse(fields[2], CultureInfo.InvariantCulture)
                    : fields[0] == "float" ? float.Parse(fields[2], CultureInfo.InvariantCulture) : (object)fields[2];
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) { generator = new System.Random(seed); }
        // The maximum is left out.
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
        /// <summary>
        /// NextDouble never reaches 1, so here max is never returned and value never gives 1, while
        /// Unity's float Range and value can return their upper bound.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
        public static float value { get { return (float)generator.NextDouble(); } }
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    public enum KeyCode { LeftShift, LeftControl }

    // What the host sets for one frame. As on a phone, a touch also moves the mouse.
    public static class Input
    {
        static Touch? touch;
        static KeyCode? key;

        internal static void Set(Touch? newTouch, KeyCode? newKey) { touch = newTouch; key = newKey; }

        public static int touchCount { get { return touch.HasValue ? 1 : 0; } }
        /// <summary>
        /// The index is ignored and this frame's one touch is returned. With no touch, touch.Value
        /// throws InvalidOperationException, while Unity throws for an index out of range.
        /// </summary>
        public static Touch GetTouch(int index) { return touch.Value; }
        public static bool GetMouseButton(int button) { return button == 0 && touch.HasValue; }
        public static Vector3 mousePosition { get { return touch.HasValue ? touch.Value.position : Vector2.zero; } }
        public static float GetAxis(string axis)
        {
            var delta = touch.HasValue ? touch.Value.deltaPosition : Vector2.zero;
            return axis == "Mouse X" ? delta.x : axis == "Mouse Y" ? delta.y : 0f;
        }
        public static bool GetKeyDown(KeyCode pressed) { return key == pressed; }
    }
}
