/*
 * Stand-in for UnityEngine's object model (Object, ScriptableObject, GameObject, Component,
 * Behaviour, MonoBehaviour, Transform, RectTransform) and its Time, Input, Screen and KeyCode.
 * No engine: objects live in plain lists, AddComponent runs Awake, Destroy runs OnDestroy,
 * Instantiate deep-clones a GameObject, and Engine.Frame (Engine.cs) drives Update and OnGUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal bool _destroyed;

        private string _name = "";

        /// <summary>A component's name is its GameObject's, as in Unity.</summary>
        public string name
        {
            get => NameOwner._name;
            set => NameOwner._name = value;
        }

        internal virtual Object NameOwner => this;
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o._destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)go.CloneInto(parent);
                case Component c:
                    return (T)(Object)c.gameObject.CloneInto(parent).GetComponent(c.GetType());
                default:
                    Object copy = original.CloneShallow();
                    copy.name = original.name + "(Clone)";
                    return (T)copy;
            }
        }

        /// <summary>
        /// Destruction takes effect at once, so the object compares equal to null straight after
        /// this call, whereas Unity defers it to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj._destroyed = true;
        }

        internal static void CallMessage(object target, string method)
        {
            MethodInfo m = FindMessage(target.GetType(), method);
            if (m == null) return;
            // An exception from a message method reaches the caller and stops the frame; Unity
            // logs it and goes on with the other scripts.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException ex) { throw ex.InnerException ?? ex; }
        }

        internal static MethodInfo FindMessage(Type type, string method)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new object, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        internal override Object NameOwner => (Object)_gameObject ?? this;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
        public void StopAllCoroutines() => Engine.StopAll(this);
    }

    public class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._active) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform._children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) Engine.Register(mb);
            // Only Awake runs, even on an inactive GameObject; Unity defers Awake until the object
            // is active and also calls OnEnable and Start, which nothing here calls.
            CallMessage(c, "Awake");
            return c;
        }

        private void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            c._destroyed = true;
            _components.Remove(c);
            CallMessage(c, "OnDestroy");
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform._children.ToArray()) child.gameObject.DestroyTree();
            transform.SetParent(null);
            _destroyed = true;
            foreach (Component c in _components.ToArray())
            {
                c._destroyed = true;
                if (c is MonoBehaviour) CallMessage(c, "OnDestroy");
            }
        }

        internal GameObject CloneInto(Transform parent)
        {
            var clone = (GameObject)CloneShallow();
            clone.name = name + "(Clone)";
            CopyTree(this, clone);
            clone.transform.SetParent(parent);
            // Only the root's MonoBehaviours are registered and woken; those on cloned children
            // get no Awake, Update or OnGUI, unlike Unity.
            foreach (Component c in clone._components)
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.Register(mb);
                    CallMessage(mb, "Awake");
                }
            }
            return clone;
        }

        private static void CopyTree(GameObject source, GameObject clone)
        {
            clone._components = new List<Component>();
            foreach (Component c in source._components)
            {
                // Fields are copied as they stand, so references into the source hierarchy still
                // point at the originals; Unity remaps them to the clones.
                var copy = (Component)c.CloneShallow();
                if (copy is Transform t)
                {
                    t._parent = null;
                    t._children = new List<Transform>();
                }
                clone.Attach(copy);
            }
            foreach (Transform child in source.transform._children)
            {
                var childClone = (GameObject)child.gameObject.CloneShallow();
                CopyTree(child.gameObject, childClone);
                childClone.transform.SetParent(clone.transform);
            }
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// worldPositionStays is ignored and position has no parent-relative part, so reparenting
        /// never moves anything.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
        }

        public Transform Find(string n)
        {
            foreach (Transform child in _children)
            {
                // Only direct children are matched by exact name; Unity's Find also takes a
                // slash-separated path.
                if (child.gameObject.name == n) return child;
            }
            return null;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (ReferenceEquals(t, other)) return true;
            }
            return false;
        }

        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // The size goes straight into sizeDelta, which gives Unity's result only when the
            // anchors coincide; Unity subtracts the parent's anchored span.
            Vector2 s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size; else s.y = size;
            sizeDelta = s;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool Done;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly bool[] Buttons = new bool[3];
        private static readonly bool[] ButtonsDown = new bool[3];

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        /// <summary>
        /// A pressed key counts as held for its one frame only, whereas Unity's GetKey stays true
        /// while the key is down.
        /// </summary>
        public static bool GetKey(KeyCode key) => Down.Contains(key);
        public static bool GetMouseButton(int button) => Buttons[button];
        public static bool GetMouseButtonDown(int button) => ButtonsDown[button];

        /// <summary>Host hook: moves the mouse (bottom-left origin, as Unity's).</summary>
        public static void SetMouse(Vector3 pos) => mousePosition = pos;

        /// <summary>Host hook: presses or releases a mouse button.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down && !Buttons[button]) ButtonsDown[button] = true;
            Buttons[button] = down;
        }

        /// <summary>Host hook: the key is down during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Pressed.Add(key);

        internal static void BeginFrame()
        {
            Down.Clear();
            Down.UnionWith(Pressed);
            Pressed.Clear();
        }

        internal static void EndFrame() => Array.Clear(ButtonsDown, 0, ButtonsDown.Length);
    }

    /// <summary>
    /// Member values count up from zero in this order and differ from Unity's KeyCode numbers.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }
}
