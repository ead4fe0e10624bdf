// Stand-in for what Unity's serializer does to objects, written from this project's calls: new components and
// assets get empty strings, lists, arrays and [Serializable] objects in place of null; Instantiate copies the
// serialized fields, deep for lists, arrays, structs and [Serializable] classes, pointing references into the
// copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A struct field here is carried over whole, private fields and all. Unity's own copy keeps
    /// only a struct's serialized fields and leaves the others at their defaults.
    /// </summary>
    internal static class Serializer
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                        && Serializable(f.FieldType, f.IsDefined(typeof(SerializeReference))))
                        yield return f;
        }

        private static bool Serializable(Type t, bool byReference = false)
        {
            if (t.IsArray) return Serializable(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], byReference);
            // Every value type counts as serializable in this stub. Unity leaves out a custom
            // struct that lacks [Serializable].
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (byReference) return t.IsClass;
            return t.IsClass && t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        /// <summary>Gives null string, list, array and [Serializable] fields an empty value.</summary>
        internal static void FillNulls(object obj, int depth = 0)
        {
            // Nulls are filled only down to eight nested levels here, where Unity's serializer
            // goes down to ten.
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(obj) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsAbstract) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);
                if (!t.IsArray && !(v is string) && !(v is IList)) FillNulls(v, depth + 1);
                f.SetValue(obj, v);
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        /// <summary>A new object of the template's type holding a copy of its serialized fields.</summary>
        internal static T CopyObject<T>(T template) where T : class
            => (T)CopyValue(template, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in list) r.Add(CopyValue(e, map));
                return r;
            }
            if (t.IsValueType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsValueType) f.SetValue(v, CopyValue(f.GetValue(v), map));
                return v;
            }
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }

        internal static T Clone<T>(T original, Transform parent, bool setPose, Vector3 position = default, Quaternion rotation = default) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.Enable(so);
                return (T)copy;
            }
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var root = Make(source, map);
            foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                foreach (var comp in t.gameObject.components.ToList()) Loop.Activate(comp);
            return (T)map[original];
        }

        private static GameObject Make(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1).Where(c => c))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children.Where(ch => ch))
                Make(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
    }
}
