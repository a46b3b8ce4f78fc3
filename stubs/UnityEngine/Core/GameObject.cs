// Stand-in for Unity's UnityEngine.GameObject (not the engine): components, activity, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps an object's components in a list whose first entry is its Transform. The constructor
    /// registers the object with PlayerLoopRunner as a root and attaches that Transform before any
    /// requested components. AddComponent and SetActive then call PlayerLoopRunner.Refresh. Child
    /// and parent lookups walk the Transform hierarchy, children depth first.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        internal bool isPlaceholder;
        bool active = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            PlayerLoopRunner.AddRoot(this);
            Attach(typeof(Transform));
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentRef is null || transform.parentRef.owner.activeInHierarchy);

        /// <summary>Alive in the scene: active, not being destroyed, not part of a prefab.</summary>
        internal bool IsLive
        {
            get
            {
                if (dying || destroyed || !activeInHierarchy) return false;
                Transform t = transform;
                while (!(t.parentRef is null)) t = t.parentRef;
                return !t.owner.isPrefab;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            PlayerLoopRunner.Refresh(this);
        }

        internal void SetActiveQuiet(bool value) => active = value;

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            PlayerLoopRunner.Refresh(c);
            return c;
        }

        /// <summary>Adds a component without sending it any message. A Transform kind replaces the transform.</summary>
        internal Component Attach(Type type)
        {
            Transform old = components.Count > 0 ? transform : null;
            if (old != null && typeof(Transform).IsAssignableFrom(type) && type.IsInstanceOfType(old)) return old;
            Component.pendingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.pendingOwner = null; }
            c.owner = this;
            if (old != null && c is Transform t)
            {
                t.TakeOver(old);
                components[0] = t;
            }
            else components.Add(c);
            return c;
        }

        /// <summary>The first component of the kind, or null when the object has none, as in Unity.</summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>
        /// A placeholder stands in for a prefab whose asset is not here. What the prefab carries is
        /// added by the host; where the code looks for a part anywhere down the hierarchy and finds
        /// none, the placeholder takes it on: the component is added blank, handed to
        /// PlayerLoopRunner.onPlaceholderComponent, then woken as AddComponent would.
        /// </summary>
        Component PlaceholderComponent(Type type)
        {
            if (!isPlaceholder || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || typeof(Transform).IsAssignableFrom(type)) return null;
            Component c = Attach(type);
            PlayerLoopRunner.onPlaceholderComponent?.Invoke(c);
            PlayerLoopRunner.Refresh(c);
            return c;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive, true);
            // When nothing is found, Unity gives null. Here a placeholder object instead gains a
            // new blank component of that kind and returns it, so the search can change the
            // hierarchy. Any other object still gives null.
            return found.Count > 0 ? found[0] : (T)(object)PlaceholderComponent(typeof(T));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; !(t is null); t = t.parentRef)
            {
                if (!includeInactive && !t.owner.activeInHierarchy) continue;
                T found = t.owner.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    found.Add(t);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in go.transform.children)
            {
                Collect(child.owner, found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }
    }
}
