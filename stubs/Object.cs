// Stand-in for the Unity engine (not the engine): objects, components, the hierarchy and the frame
// loop, with only the members that the scripts in src/ call, plus Engine for whoever plays a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.pendingDestroy.Add(obj);

        // No scene is ever unloaded here, so there is nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Copies the whole hierarchy with every component's serialized fields (public or
        /// [SerializeField]); references inside the original point at the copy's own objects.
        /// Awake runs at once on the copies.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (var pair in map)
            {
                if (!(pair.Key is Component) || pair.Key is Transform) continue;
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        object value = f.GetValue(pair.Key);
                        f.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                    }
                }
            }
            Engine.AwakeAll(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components.Skip(1))
            {
                map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in original.transform)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Awake and OnEnable are not called on the new asset here, unlike Unity, which calls them
        /// when CreateInstance makes it.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // A RectTransform is added even outside a canvas, unlike Unity, where new GameObject
            // gets a plain Transform.
            Add(new RectTransform()); // every object here is a UI object
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            return c;
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            // Activating calls no OnEnable here, unlike Unity, which calls it on each enabled
            // behaviour; behaviours not yet started get Awake and Start only at the next RunFrame.
            if (wasActive && !value) Engine.Disable(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too here, unlike Unity, whose GetComponentInParent by
            // default skips components on inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                bool wasOn = isEnabled && gameObject.activeInHierarchy;
                isEnabled = value;
                if (wasOn && !value && this is MonoBehaviour b && b.awoken) Engine.Call(b, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // The enumerator runs at once up to its first yield, then steps once a frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
        }

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only a direct child's exact name matches here, unlike Unity's Transform.Find, which also
        /// takes a path such as "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // The world position is the parent's plus the local one: no rotation or scale here.
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    /// <summary>
    /// The frame loop that the engine runs itself; here whoever plays a scene steps it.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        /// <summary>
        /// One frame of deltaTime seconds: Awake where due, Start for behaviours not yet started
        /// (those made meanwhile included), a step of each coroutine, then the deferred Destroys.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            // No Update or LateUpdate is called in this frame, unlike Unity, which calls them on
            // each active enabled behaviour every frame.
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> due;
            while ((due = behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy).ToList()).Count > 0)
            {
                foreach (var b in due.Where(b => !b.awoken)) Awake(b);
                due = due.Where(b => b.enabled && !b.destroyed).ToList();
                if (due.Count == 0) break;
                foreach (var b in due)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (var c in coroutines.ToList())
            {
                // Each routine steps once a frame whatever it yields, unlike Unity, which waits on
                // yielded instructions such as WaitForSeconds.
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy || !c.routine.MoveNext()) coroutines.Remove(c);
            }
            foreach (Object o in pendingDestroy.ToList()) DestroyNow(o);
            pendingDestroy.Clear();
        }

        /// <summary>
        /// Ends the play session: every object is destroyed, so the scripts' references to them
        /// compare equal to null.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) DestroyNow(o);
            coroutines.Clear();
            pendingDestroy.Clear();
        }

        internal static void AwakeAll(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var b in go.GetComponents<MonoBehaviour>().Where(b => !b.awoken)) Awake(b);
            foreach (Transform child in go.transform) AwakeAll(child.gameObject);
        }

        static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void Disable(Transform t)
        {
            foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken && b.enabled) Call(b, "OnDisable");
            }
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf) Disable(child);
            }
        }

        // As in the engine, a script's exception is logged and the frame goes on.
        internal static void Call(MonoBehaviour b, string message)
        {
            try
            {
                b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log($"{e.InnerException.GetType().Name}: {e.InnerException.Message}");
            }
        }

        static void DestroyNow(Object o)
        {
            if (o is Transform t) o = t.gameObject;
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
            else if (o is GameObject go && !go.destroyed)
            {
                go.transform.SetParent(null, false);
                DestroyTree(go);
            }
            o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
            }
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
        }
    }
}
