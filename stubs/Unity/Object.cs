// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour): only what the game's scripts and the start call, run by UnityPlayer's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal bool destroyed;

        internal virtual bool Dead => destroyed;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Dead;

        // As in Unity, a destroyed object compares equal to null and is false in a condition.
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Clone(original, null);
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            return Engine.Joined(clone);
        }

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Joined(Clone(original, parent));

        /// <summary>
        /// Copies the whole hierarchy; fields that point at objects inside the original point at their copies.
        /// </summary>
        private static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Copy(original, map);
            clone.name += "(Clone)";
            clone.transform.Attach(parent);
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out object inside))
                        {
                            f.SetValue(c, inside);
                        }
                    }
                }
            }
            return clone;
        }

        private static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var go = (GameObject)original.MemberwiseClone();
            map[original] = go;
            go.components = original.components.Select(c =>
            {
                var copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                if (copy is MonoBehaviour m)
                {
                    m.awoken = m.started = false;
                }
                map[c] = copy;
                return copy;
            }).ToList();
            go.transform = (Transform)map[original.transform];
            go.transform.parent = null;
            go.transform.children = new List<Transform>();
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, map).transform.Attach(go.transform);
            }
            return go;
        }

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.toDestroy.Add(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // Unity keeps only root objects or components on them and warns otherwise; this stub
            // keeps the root of whatever it is given.
            go.transform.Root.gameObject.kept = true;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        // False for a prefab: it is outside any scene, gets no Awake or Update and is never found.
        internal bool inScene;

        internal bool kept;

        public Transform transform { get; internal set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.Added(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        /// <summary>
        /// Only OnDisable is called here; Unity also calls OnEnable, and Awake on first activation,
        /// when an object is activated.
        /// </summary>
        public void SetActive(bool value)
        {
            List<MonoBehaviour> live = Engine.scripts.Where(m => m.Live).ToList();
            activeSelf = value;
            foreach (MonoBehaviour m in live.Where(m => !m.Live))
            {
                Engine.Call(m, "OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList())
            {
                received |= Engine.Call(m, methodName);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name + "!");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override bool Dead => destroyed || gameObject.destroyed;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, options);
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;

        public Quaternion localRotation = Quaternion.identity;

        public Vector3 localScale = Vector3.one;

        public Transform parent { get; internal set; }

        internal Transform Root => parent is null ? this : parent.Root;

        /// <summary>
        /// The parent's position plus the local one (parents here are neither rotated nor scaled).
        /// </summary>
        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        /// <summary>
        /// Keeps the world position, as Unity's SetParent does.
        /// </summary>
        public void SetParent(Transform p)
        {
            Vector3 world = position;
            Attach(p);
            position = world;
        }

        internal void Attach(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        private bool on = true;

        internal bool Live => !Dead && on && gameObject.inScene && gameObject.activeInHierarchy;

        public bool enabled
        {
            get => on;
            set
            {
                bool was = Live;
                on = value;
                // Enabling calls nothing here, unlike Unity, which calls OnEnable.
                if (was && !value)
                {
                    Engine.Call(this, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke() => Engine.invokes.RemoveAll(i => ReferenceEquals(i.script, this));

        /// <summary>
        /// Runs the routine to its first yield now, then a step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.MoveNext();
            return c;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;

        internal IEnumerator routine;

        private int frame;

        internal void Step()
        {
            // Coroutines of a deactivated object keep running here, where Unity stops them; any
            // yield value other than an unfinished AsyncOperation waits one frame, so
            // WaitForEndOfFrame resumes next frame, not at the end of this one.
            if (!owner)
            {
                Engine.coroutines.Remove(this);
            }
            else if (frame != Engine.frame && !(routine.Current is AsyncOperation op && !op.isDone))
            {
                MoveNext();
            }
        }

        internal void MoveNext()
        {
            frame = Engine.frame;
            bool more = false;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (!more)
            {
                Engine.coroutines.Remove(this);
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
