// Stand-in for the Unity player: holds the scenes of the build, plays one, steps frames, and in Run plays
// in real time, reading commands from standard input in place of the mouse, the screen and the buttons.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        internal static readonly List<Scene> scenes = new List<Scene>();

        /// <summary>
        /// Adds a scene to the build, in build order; build makes its objects as the editor saved them.
        /// </summary>
        public static void AddScene(string name, Action build)
        {
            int index = scenes.FindIndex(s => s.name == name);
            var scene = new Scene { name = name, buildIndex = index < 0 ? scenes.Count : index, build = build };
            if (index < 0)
            {
                scenes.Add(scene);
            }
            else
            {
                scenes[index] = scene;
            }
        }

        /// <summary>
        /// A prefab: an object outside any scene, with no Awake or Update, that Instantiate copies into it.
        /// </summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (GameObject go in Engine.Tree(root))
            {
                go.inScene = false;
                Engine.objects.Remove(go);
                Engine.scripts.RemoveAll(m => m.gameObject == go);
            }
            return root;
        }

        /// <summary>
        /// Destroys everything, kept objects too, and loads the scene (the first when none is named).
        /// </summary>
        public static void Play(string scene = null)
        {
            Time.time = 0f;
            Engine.invokes.Clear();
            Engine.coroutines.Clear();
            Engine.toDestroy.Clear();
            Engine.next = null;
            Engine.Load(scene == null ? scenes[0] : scenes.First(s => s.name == scene), false);
        }

        public static void Step(float deltaTime = 1f / 60f) => Engine.Frame(deltaTime);

        /// <summary>
        /// A mouse click: GetMouseButtonDown(0) is true in the next frame.
        /// </summary>
        public static void Click() => Input.clicked = true;

        public static void Run(string scene = null)
        {
            Play(scene);
            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Enqueue(line.Trim());
                }
            }) { IsBackground = true }.Start();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                while (lines.TryDequeue(out string line))
                {
                    if (line == "quit")
                    {
                        Engine.Message("OnApplicationQuit");
                        return;
                    }
                    Command(line);
                }
                double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double wait = last + frame - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
        }

        private static void Command(string line)
        {
            if (line == "click")
            {
                Click();
            }
            else if (line == "screen")
            {
                PrintScreen();
            }
            else if (line.Length > 0)
            {
                // "<object name> <method>": the object's name may hold spaces, the method's can't.
                int space = line.LastIndexOf(' ');
                GameObject go = space > 0 ? GameObject.Find(line.Substring(0, space)) : null;
                if (go)
                {
                    go.SendMessage(line.Substring(space + 1));
                }
                else
                {
                    Debug.LogError("Say click, screen, quit or <active object name> <method>.");
                }
            }
        }

        private static void PrintScreen()
        {
            Console.WriteLine("--- screen of " + SceneManager.GetActiveScene().name);
            foreach (GameObject go in Engine.objects.Where(g => g.activeInHierarchy))
            {
                foreach (Component c in go.components)
                {
                    string shown = c switch
                    {
                        TMP_Text t => t.text,
                        Text t => t.text,
                        Image i => i.sprite?.name,
                        SpriteRenderer s => s.sprite?.name,
                        _ => null
                    };
                    if (shown != null)
                    {
                        Console.WriteLine(go.name + " " + (go.transform is RectTransform r ? r.anchoredPosition.ToString() : go.transform.position.ToString()) + ": " + shown.Replace("\n", " | "));
                    }
                }
            }
            foreach (var label in GUI.labels)
            {
                Console.WriteLine("GUI " + new Vector2(label.position.x, label.position.y) + ": " + label.text);
            }
        }
    }
}
