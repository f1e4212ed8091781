// Stand-in for Unity's UnityEngine.GameObject: components, tag/layer, activation with OnEnable/OnDisable, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        internal bool constructing;
        Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect, bool constructing)
        {
            this.name = name;
            this.constructing = constructing;
            transformValue = rect ? new RectTransform() : new Transform();
            Attach(transformValue);
            EngineHost.objects.Add(this);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here; Unity rejects setting a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted as a layer here; Unity keeps a layer within 0 to 31 and reports an
        /// error outside that range.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                if (now)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }
            }
        }

        // Awake (first time) then OnEnable, script by script, down the active part of the hierarchy.
        internal void Activate()
        {
            if (constructing)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && activeInHierarchy)
                {
                    EngineHost.Wake(mb);
                }
            }
            foreach (Transform child in transformValue.children.ToArray())
            {
                if (child.gameObject.activeSelfValue && activeInHierarchy)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    EngineHost.Disable(mb);
                    EngineHost.StopCoroutines(mb, null);
                }
            }
            foreach (Transform child in transformValue.children.ToArray())
            {
                if (child.gameObject.activeSelfValue)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineHost.behaviours.Add(mb);
            }
        }

        internal void ReplaceTransform(RectTransform rt)
        {
            Transform old = transformValue;
            old.CopyTo(rt);
            rt.go = this;
            components[components.IndexOf(old)] = rt;
            transformValue = rt;
            rt.parentValue = old.parentValue;
            if (rt.parentValue != null)
            {
                List<Transform> siblings = rt.parentValue.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            rt.children.AddRange(old.children);
            foreach (Transform child in rt.children)
            {
                child.parentValue = rt;
            }
            old.children.Clear();
            old.destroyed = true;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(transformValue is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                    return transformValue;
                }
                return null;
            }
            // Only the first type named by each RequireComponent is checked and added here; Unity
            // also adds the second and third types the attribute can name.
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                if (req.m_Type0 == typeof(RectTransform) ? !(transformValue is RectTransform) : GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            c.OnAdded();
            if (c is MonoBehaviour mb)
            {
                Serialization.ApplyDefaults(mb);
                if (activeInHierarchy && !constructing)
                {
                    EngineHost.Wake(mb);
                }
            }
            return c;
        }

        static void CheckType(Type t)
        {
            if (!t.IsInterface && !typeof(Component).IsAssignableFrom(t))
            {
                throw new ArgumentException("GetComponent requires that the requested component '" + t.Name + "' derives from MonoBehaviour or Component or is an interface.");
            }
        }

        public Component GetComponent(Type type)
        {
            CheckType(type);
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            CheckType(typeof(T));
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        // The object itself is searched even when inactive (when self), its children only when active or includeInactive.
        void Collect<T>(List<T> list, bool recurse, bool includeInactive, bool self = false)
        {
            if (!includeInactive && !activeInHierarchy && !self)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
            if (recurse)
            {
                foreach (Transform child in transformValue.children)
                {
                    child.gameObject.Collect(list, true, includeInactive);
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            CheckType(typeof(T));
            List<T> list = new List<T>();
            Collect(list, true, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            CheckType(typeof(T));
            List<T> list = new List<T>();
            Collect(list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            CheckType(typeof(T));
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineHost.objects)
                {
                    if (go.transformValue.parent == null && go.name == rootName && go.activeInHierarchy)
                    {
                        Transform found = slash < 0 ? go.transformValue : go.transformValue.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in EngineHost.objects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, whereas Unity throws for an
            // undefined tag.
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in EngineHost.objects)
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    received |= EngineHost.Send(mb, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
