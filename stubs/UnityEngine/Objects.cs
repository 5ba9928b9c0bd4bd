/*
 * Stand-in for the UnityEngine engine objects (Object, GameObject, Component, Transform,
 * RectTransform, Behaviour, MonoBehaviour, Sprite, Texture2D, Canvas, Camera): a plain object tree
 * with components, cloning and destruction, and a frame loop that the runner drives. Not Unity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) =>
            (a ? a : null) is var x && (b ? b : null) is var y && ReferenceEquals(x, y);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Takes effect at once and calls no OnDestroy; Unity waits until the end of the current
        /// frame and then calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    go.transform.SetParent(null);
                    foreach (var c in go.AllInChildren().SelectMany(g => g.components).ToList()) c.destroyed = true;
                    foreach (var g in go.AllInChildren().ToList()) g.destroyed = true;
                    break;
                case Component c:
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => GameObject.FindAll<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var copy = source.CloneTree(map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            // Awake runs on every cloned behaviour, inactive ones too; Unity runs it only on those
            // whose object is active in the hierarchy.
            foreach (var b in copy.GetComponentsInChildren<MonoBehaviour>(true)) b.Awake_();
            return (T)map[original];
        }

        /// <summary>
        /// Position and rotation are ignored here; Unity places the clone at them.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Instantiate(original, parent);

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf_ = true;

        public GameObject() : this("New Game Object") { }

        private static readonly List<GameObject> all = new List<GameObject>();

        public GameObject(string name, params Type[] components)
        {
            all.Add(this);
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        internal static IEnumerable<T> FindAll<T>()
        {
            all.RemoveAll(g => !g);
            return all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>()).ToList();
        }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf_ = value;

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rect = new RectTransform();
                rect.gameObject = this;
                transform.CopyTreeTo(rect);
                components[0] = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs even on an inactive object; Unity defers it until the object becomes
            // active.
            if (c is MonoBehaviour b) b.Awake_();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>Inactive objects below this one are skipped unless asked for; this object's own parents are not asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            AllInChildren(!includeInactive).SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>()).ToArray();

        internal IEnumerable<GameObject> AllInChildren(bool activeOnly = false)
        {
            if (activeOnly && !activeSelf_) yield break;
            yield return this;
            foreach (Transform child in transform)
                foreach (var g in child.gameObject.AllInChildren(activeOnly)) yield return g;
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject { name = name, activeSelf_ = activeSelf_ };
            map[this] = copy;
            copy.components.Clear();
            foreach (var c in components)
            {
                var cc = c.CloneComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy.transform.ResetChildren();
            foreach (Transform child in transform)
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found && found != null) return found;
            return default;
        }

        /// <summary>
        /// A shallow copy, so lists and references to other objects are shared with the original;
        /// Unity copies serialized fields and points references within the cloned tree at the
        /// clones.
        /// </summary>
        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        private List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        /// <summary>
        /// position and localPosition are stored separately and never derived from each other or
        /// from the parent, unlike Unity's.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public int childCount => children.Count;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Max(0, Math.Min(index, parent.children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c && c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void ResetChildren()
        {
            children = new List<Transform>();
            parent = null;
        }

        internal void CopyTreeTo(Transform other)
        {
            other.children = children;
            foreach (var c in children) c.parent = other;
            other.parent = parent;
            if (parent != null) parent.children[parent.children.IndexOf(this)] = other;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    /// <summary>Runs Awake when attached; the runner's frame loop runs Start once, then Update.</summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private bool started;

        internal void Awake_()
        {
            live.Add(this);
            Call("Awake");
        }

        private void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        /// <summary>Host loop: Start then Update on every live, active behaviour.</summary>
        public static void RunFrame()
        {
            // Only Start and Update are called; Unity also runs LateUpdate, FixedUpdate and the
            // enable callbacks.
            live.RemoveAll(b => !b);
            foreach (var b in live.ToList().Where(b => b && b.isActiveAndEnabled))
            {
                if (!b.started)
                {
                    b.started = true;
                    b.Call("Start");
                }
                if (b) b.Call("Update");
            }
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is not stored, unlike Unity's sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen point relative to the rectangle's position (no camera projection here).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}

namespace UnityEngine
{
    public class Material : Object { }
}
