// Stand-in for Unity's serialisation as far as Instantiate and fresh components show it: which fields are
// serialised, null strings, arrays, lists and [Serializable] classes filled in, and copies of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nested [Serializable] classes are filled in and copied only to this depth, which is
        /// shallower than Unity's serialization depth limit of 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly
                        && !f.Name.StartsWith("<") && IsSerializable(f.FieldType, 0))
                        list.Add(f);
            return s_fields[type] = list.ToArray();
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static Type Element(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static bool IsSerializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray && t.GetArrayRank() == 1 || IsList(t))
            {
                var e = Element(t);
                return depth == 0 && !e.IsArray && !IsList(e) && IsSerializable(e, 1);
            }
            return IsCustom(t);
        }

        static bool IsCustom(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && !t.IsInterface && !t.IsAbstract && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
        }

        static object New(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Gives null strings, arrays, lists and [Serializable] class fields the empty values Unity loads.</summary>
        internal static void FillDefaults(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null && !typeof(Object).IsAssignableFrom(t) && (depth < MaxDepth || !IsCustom(t)))
                {
                    v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(Element(t), 0) : New(t);
                    f.SetValue(obj, v);
                }
                if (v != null && IsCustom(t) && depth < MaxDepth)
                {
                    FillDefaults(v, depth + 1);
                    if (t.IsValueType) f.SetValue(obj, v);
                }
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0));
        }

        static object Copy(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                Object mapped;
                return o != null && map.TryGetValue(o, out mapped) ? mapped : v;
            }
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t == typeof(string)) return v ?? "";
            if (t.IsArray)
            {
                var src = (Array)v ?? Array.CreateInstance(Element(t), 0);
                var arr = Array.CreateInstance(Element(t), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), Element(t), map, depth), i);
                return arr;
            }
            if (IsList(t))
            {
                var list = (IList)New(t);
                if (v != null) foreach (var e in (IList)v) list.Add(Copy(e, Element(t), map, depth));
                return list;
            }
            if (depth >= MaxDepth) return v;
            if (v == null) { var n = New(t); FillDefaults(n, depth + 1); return n; }
            var copy = New(t);
            foreach (var f in Fields(t)) f.SetValue(copy, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
            return copy;
        }
    }
}
