// Stand-in for Unity's UnityEngine.Object: identity, null-when-destroyed, Destroy, DontDestroyOnLoad, Instantiate, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        /// <summary>
        /// Unity throws a MissingReferenceException when a destroyed object's name is read, but
        /// this stub still returns the stored name.
        /// </summary>
        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || IsNull(a) && IsNull(b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                EngineHost.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go))
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineHost.LiveObjects(type, false))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in EngineHost.LiveObjects(typeof(T), false))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Clone(original, parent, true, position, rotation);
        }

        // Deep copy of the original's hierarchy; references to objects inside it are remapped to their copies.
        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Unity's Instantiate also copies other Objects, such as ScriptableObjects and
            // materials, but this stub throws for them.
            if (source == null)
            {
                throw new ArgumentException("Instantiate supports GameObjects and Components only in this stand-in.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> copies = new List<GameObject>();
            GameObject root = CopyStructure(source, null, map, copies);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serialization.CopyFields(c, (Component)pair.Value, map);
                    ((Component)pair.Value).OnAdded();
                }
            }
            Transform rt = root.transform;
            if (position.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else
            {
                rt.SetParent(parent, worldStays);
            }
            foreach (GameObject go in copies)
            {
                go.constructing = false;
            }
            if (root.activeInHierarchy)
            {
                root.Activate();
            }
            return (T)map[original];
        }

        static GameObject CopyStructure(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> copies)
        {
            Transform st = src.transform;
            GameObject go = new GameObject(src.name, st is RectTransform, true);
            copies.Add(go);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfValue = src.activeSelf;
            map[src] = go;
            Transform t = go.transform;
            map[st] = t;
            st.CopyTo(t);
            if (parent != null)
            {
                t.SetParent(parent, false);
            }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (copy is Behaviour b)
                {
                    b.enabledValue = ((Behaviour)c).enabledValue;
                }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                CopyStructure(child.gameObject, t, map, copies);
            }
            return go;
        }
    }
}
