// Stand-in for the Unity engine's player loop and its static services (Time, Input, Application, Screen,
// QualitySettings, Debug, JsonUtility, Random, Mathf): only what the game's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        // Every script of the scene, in creation order.
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();

        internal static readonly List<(MonoBehaviour script, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static readonly List<Object> toDestroy = new List<Object>();

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // While a scene is built, Awake waits until the whole scene stands.
        private static bool building;

        internal static int frame;

        internal static Scene active;

        internal static Scene? next;

        internal static void Added(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour m && c.gameObject.inScene)
            {
                scripts.Add(m);
                if (!building)
                {
                    Awake(m);
                }
            }
        }

        /// <summary>
        /// A prefab's clone joins the scene, and its scripts wake once the whole clone stands.
        /// </summary>
        internal static GameObject Joined(GameObject clone)
        {
            List<GameObject> tree = Tree(clone).ToList();
            foreach (GameObject go in tree)
            {
                Added(go);
                scripts.AddRange(go.components.OfType<MonoBehaviour>());
            }
            foreach (MonoBehaviour m in tree.SelectMany(go => go.components.OfType<MonoBehaviour>()))
            {
                Awake(m);
            }
            return clone;
        }

        internal static IEnumerable<GameObject> Tree(GameObject go) => go.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(go);

        /// <summary>
        /// Awake runs here whether or not the object is active. This differs from Unity, which does
        /// not call Awake on an inactive object until it is first activated, so scripts under
        /// Hidden objects still wake at load in this stub.
        /// </summary>
        private static void Awake(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
            }
        }

        /// <summary>
        /// Calls a parameterless method by name, as Unity's messages do; false when the script has none.
        /// An exception is logged and the loop goes on, as in Unity.
        /// </summary>
        internal static bool Call(Component target, string method)
        {
            (Type, string) key = (target.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo info))
            {
                info = methods[key] = key.Item1.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            if (info == null)
            {
                return false;
            }
            try
            {
                if (info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine)
                {
                    ((MonoBehaviour)target).StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return true;
        }

        /// <summary>
        /// Calls the method on every script that is enabled on an active object.
        /// </summary>
        internal static void Message(string method)
        {
            foreach (MonoBehaviour m in scripts.ToArray())
            {
                if (m.Live)
                {
                    Call(m, method);
                }
            }
        }

        internal static void Frame(float deltaTime)
        {
            frame++;
            // deltaTime always equals unscaledDeltaTime here, because this stub has no
            // Time.timeScale. In Unity, deltaTime is scaled by it.
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Input.down = Input.clicked;
            Input.clicked = false;
            foreach (MonoBehaviour m in scripts.ToArray())
            {
                if (m.Live && !m.started)
                {
                    m.started = true;
                    Call(m, "Start");
                }
            }
            Message("Update");
            foreach (var due in invokes.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList())
            {
                if (invokes.Remove(due) && due.script)
                {
                    Call(due.script, due.method);
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Step();
            }
            GUI.labels.Clear();
            Message("OnGUI");
            foreach (Object o in toDestroy.ToArray())
            {
                if (o is GameObject go)
                {
                    Drop(go);
                }
                else if (o is Component c)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
            toDestroy.Clear();
            scripts.RemoveAll(m => m.Dead);
            if (next is Scene scene)
            {
                next = null;
                Load(scene, true);
            }
        }

        private static void Drop(GameObject go)
        {
            foreach (GameObject g in Tree(go).ToList())
            {
                foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().Where(m => m.awoken))
                {
                    Call(m, "OnDestroy");
                }
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.Attach(null);
        }

        /// <summary>
        /// Drops every object that is not kept (or all of them), builds the scene, wakes its scripts in
        /// creation order, then tells sceneLoaded.
        /// </summary>
        internal static void Load(Scene scene, bool keep)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!(keep && go.transform.Root.gameObject.kept))
                {
                    Drop(go);
                }
            }
            scripts.RemoveAll(m => m.Dead);
            active = scene;
            building = true;
            try
            {
                scene.build();
            }
            finally
            {
                building = false;
            }
            foreach (MonoBehaviour m in scripts.ToArray())
            {
                Awake(m);
            }
            SceneManager.Loaded(scene);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static bool clicked, down;

        /// <summary>
        /// Only button 0 can report a press in this stub, and any other button gives false. Unity
        /// also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Taken from the entry assembly's version in this stub. Unity returns the version set in
        /// the player settings.
        /// </summary>
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);

        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub. Unity returns the size of the current window or
        /// screen.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;

        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : System.Random.Shared.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Next(), Next(), Next());
                }
                while (v.x * v.x + v.y * v.y + v.z * v.z > 1f);
                return v;
            }
        }

        private static float Next() => (float)System.Random.Shared.NextDouble() * 2f - 1f;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;

        public static int FloorToInt(float f) => (int)MathF.Floor(f);

        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Sin(float f) => MathF.Sin(f);

        public static float Abs(float f) => MathF.Abs(f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }
}
