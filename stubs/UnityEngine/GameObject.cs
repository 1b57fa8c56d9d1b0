// Stand-in for the Unity engine: GameObject, a named holder of components with an active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>
        /// withTransform is ignored: a Transform is always attached first, as Unity gives every
        /// GameObject one, and transform reads it back as components[0].
        /// </summary>
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            AttachComponent(new Transform());
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string otherTag)
        {
            // A tag that is not defined simply compares unequal in this stub, while Unity reports
            // it as an error.
            return tag == otherTag;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (activeInHierarchy != wasActive) OnHierarchyActiveChanged(!wasActive);
        }

        internal void SetActiveQuiet(bool value)
        {
            active = value;
        }

        void OnHierarchyActiveChanged(bool nowActive)
        {
            if (nowActive)
            {
                AwakeHierarchy();
                return;
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.OnDeactivated();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.OnHierarchyActiveChanged(false);
            }
        }

        /// <summary>Awake (once) and OnEnable for the active behaviours of this object and its children.</summary>
        internal void AwakeHierarchy()
        {
            if (!activeInHierarchy || destroyed) return;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.OnActivated();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.AwakeHierarchy();
            }
        }

        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            if (c.name == null) c.name = name;
            components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) mb.OnDestroyed();
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyHierarchy()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyHierarchy();
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.OnDestroyed();
                c.destroyed = true;
            }
            destroyed = true;
            EngineLoop.destroyQueue.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.OnActivated();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (c is T t) found.Add(t);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects on the way up are searched too in this stub, unlike Unity, whose
            // default returns only components on active GameObjects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }
}
