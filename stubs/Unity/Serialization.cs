// Stand-in for Unity's serializer: scene-like defaults for serialized fields, and field copies for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> serializedCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> allCache = new Dictionary<Type, FieldInfo[]>();
        static int blankDepth;

        // Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedCache.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            return serializedCache[type] = list.ToArray();
        }

        static FieldInfo[] AllFields(Type type)
        {
            if (allCache.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                list.AddRange(t.GetFields(InstanceFields));
            }
            return allCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            // Nested collections such as int[][] or List<int[]> count as serializable here,
            // although Unity's serializer skips fields of those types.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType || !t.IsGenericType && !t.IsAbstract) && (t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
                && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsPlainSerializable(Type t)
        {
            return !t.IsArray && !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && t.GetConstructor(Type.EmptyTypes) != null;
        }

        // Before Awake of a project script: nulls get "", empty arrays/lists, new [Serializable] objects, and
        // component/GameObject references a blank child named after the field (to a depth of two).
        internal static void ApplyDefaults(MonoBehaviour mb)
        {
            if (mb.GetType().Assembly == engine)
            {
                return;
            }
            blankDepth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(mb.GetType()))
                {
                    if (f.GetValue(mb) != null)
                    {
                        continue;
                    }
                    Type t = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(t))
                    {
                        if (blankDepth <= 2 && !t.IsAbstract && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                        {
                            // Unity leaves an unassigned reference null; this stub instead makes a
                            // child GameObject named after the field and assigns it, its Transform
                            // or a new component of the field's type.
                            GameObject child = new GameObject(f.Name);
                            child.transform.SetParent(mb.transform, false);
                            f.SetValue(mb, t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : (object)child.AddComponent(t));
                        }
                    }
                    else
                    {
                        f.SetValue(mb, NewValue(t, 0));
                    }
                }
            }
            finally
            {
                blankDepth--;
            }
        }

        static object NewValue(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            // Nested plain objects stop early here, because past depth 3 a field is left null,
            // while Unity's serializer fills nested serializable objects down to a depth of ten.
            if (t.IsValueType || depth > 3 || !IsPlainSerializable(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return null;
            }
            object o = Activator.CreateInstance(t);
            if (IsPlainSerializable(t))
            {
                foreach (FieldInfo f in SerializedFields(t))
                {
                    if (f.GetValue(o) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(o, NewValue(f.FieldType, depth + 1));
                    }
                }
            }
            return o;
        }

        // Instantiate: project scripts copy their serialized fields, stand-in components all their fields;
        // references to objects in the copied hierarchy point to the copies.
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Type type = from.GetType();
            foreach (FieldInfo f in type.Assembly == engine ? AllFields(type) : SerializedFields(type))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array a:
                    Array na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++)
                    {
                        na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    }
                    return na;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        nl.Add(CopyValue(item, map, depth + 1));
                    }
                    return nl;
            }
            Type t = value.GetType();
            // Past depth 5 the original object is returned, so the copy shares it with the source,
            // while Unity's Instantiate copies nested serialized objects down to its depth limit
            // of ten.
            if (t.IsValueType || t == typeof(string) || depth > 5 || !t.IsDefined(typeof(SerializableAttribute), false) || !IsPlainSerializable(t))
            {
                return value;
            }
            object n = Activator.CreateInstance(t);
            foreach (FieldInfo f in SerializedFields(t))
            {
                f.SetValue(n, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return n;
        }
    }
}
