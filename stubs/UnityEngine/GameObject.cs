// Stand-in for UnityEngine.GameObject: components, activity, tags, and finding objects in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform tr;
        bool active = true;

        /// <summary>Read on a root only: true when the hierarchy is in the scene, false for a prefab from Resources.</summary>
        internal bool inScene;

        /// <summary>The activity last told to the components (OnEnable/OnDisable sent).</summary>
        internal bool activeDelivered;

        /// <summary>Set while the object is being destroyed: it counts as inactive.</summary>
        internal bool dying;

        public GameObject(string name) : this(name, false, true)
        {
        }

        internal GameObject(string name, bool rect, bool scene)
        {
            this.name = name;
            tag = "Untagged";
            tr = rect ? new RectTransform() : new Transform();
            tr.owner = this;
            components.Add(tr);
            inScene = scene;
            if (scene)
            {
                Engine.AddRoot(this);
                Engine.Sync(this);
            }
        }

        public Transform transform
        {
            get { return tr; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || dying || destroyed)
                {
                    return false;
                }
                Transform parent = tr.parentTransform;
                return parent == null ? inScene : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (!CanAdd(type))
            {
                throw new ArgumentException("AddComponent: cannot add a " + type.FullName);
            }
            return Add(type, false);
        }

        static bool CanAdd(Type type)
        {
            return !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type);
        }

        Component Add(Type type, bool onDemand)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            Cloner.InitSerializedFields(component);
            if (onDemand)
            {
                component.OnAddedOnDemand();
            }
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        /// <summary>The first component that is a T; a concrete T that the object lacks is added (prefab content is absent).</summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return CanAdd(typeof(T)) ? (T)(object)Add(typeof(T), true) : default(T);
        }

        /// <summary>The components that are a T, in order; adds nothing.</summary>
        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        /// <summary>The first active object of that name in the scene.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>Host helper: the object, active or not, at a path from a scene root ("UI/Canvas/X"); null if absent.</summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = path.Split('/');
            foreach (GameObject root in Engine.Roots())
            {
                if (root.name != parts[0])
                {
                    continue;
                }
                Transform cur = root.transform;
                for (int i = 1; i < parts.Length && cur != null; i++)
                {
                    cur = cur.FindChild(parts[i]);
                }
                if (cur != null)
                {
                    return cur.gameObject;
                }
            }
            return null;
        }
    }
}
