// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// RectTransform, MonoBehaviour): a real hierarchy with cloning, components and 2D rect geometry, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null check here; Unity also gives false once the object has been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        /// <summary>Deep-copies a GameObject and appends the copy as the parent's last child.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject original works here, since a component original throws
            // InvalidCastException, and the copy keeps its name without Unity's (Clone) suffix.
            GameObject copy = ((GameObject)(Object)original).Clone();
            copy.transform.SetParent(parent, false);
            return (T)(Object)copy;
        }

        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        private GameObject() { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t) transform = t;
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // The engine calls Awake as soon as the component is added, whatever its access.
            for (Type t = type; t != null; t = t.BaseType)
            {
                // Awake runs here even on an inactive object; Unity waits until the object is
                // first active.
                MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake == null) continue;
                awake.Invoke(component, null);
                break;
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) return;
            found.AddRange(components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }

        internal GameObject Clone()
        {
            var copy = new GameObject { name = name, layer = layer, activeSelf = activeSelf };
            foreach (Component component in components) copy.Attach(component.Copy());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>A member-wise copy, for cloning; the new owner attaches it.</summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its end at once; a yielded routine runs inline.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Unity runs a coroutine only to its first yield and resumes it on later frames; here
            // all of it finishes before this call returns.
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner) StartCoroutine(inner);
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        private List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        /// <summary>The parent's position plus the parent's lossy scale times localPosition (no rotation).</summary>
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 d = world - position, s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            // Keeps only position; Unity also keeps world rotation and scale.
            if (worldPositionStays) position = world;
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal override Component Copy()
        {
            var copy = (Transform)base.Copy();
            copy._parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// Anchors are never read here, so this is just localPosition and the rect size is just
        /// sizeDelta; in Unity both depend on the anchors within the parent.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        /// <summary>Bottom-left, top-left, top-right, bottom-right of rect, scaled, around position.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 at = position, s = lossyScale;
            corners[0] = at + Vector3.Scale(s, new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = at + Vector3.Scale(s, new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = at + Vector3.Scale(s, new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = at + Vector3.Scale(s, new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
