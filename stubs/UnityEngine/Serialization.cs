// Stand-in for the rules of Unity's serializer, shared by JsonUtility, Instantiate and the filling of scene
// references: which fields are serialized (public or [SerializeField], not static, readonly, const or
// [NonSerialized]; properties never), which types can be (primitives, strings, enums, Unity objects and
// structs, [Serializable] classes and structs, one-dimensional arrays and List<T> of those; no dictionaries),
// and a copy of serialized data as Unity's Instantiate makes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serial
    {
        // Unity's limit on nested [Serializable] classes
        public const int maxdepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // the serialized fields of a type, base class fields first, in declaration order
        public static FieldInfo[] fields(Type t)
        {
            lock (cache)
            {
                if (cache.TryGetValue(t, out FieldInfo[] r)) return r;
                var list = new List<FieldInfo>();
                var chain = new List<Type>();
                bool enginestruct = t.IsValueType && Engine.isenginetype(t);
                for (Type x = t; x != null && x != typeof(object) && x != typeof(MonoBehaviour) && x != typeof(Object) && x != typeof(ValueType); x = x.BaseType) chain.Insert(0, x);
                foreach (Type x in chain)
                    foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !enginestruct && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (serializable(f.FieldType)) list.Add(f);
                    }
                return cache[t] = list.ToArray();
            }
        }

        public static bool islist(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        public static Type elementtype(Type t) => t.IsArray ? t.GetElementType() : islist(t) ? t.GetGenericArguments()[0] : null;
        public static bool serializable(Type t)
        {
            Type e = elementtype(t);
            if (e != null) return (!t.IsArray || t.GetArrayRank() == 1) && elementtype(e) == null && single(e);
            return single(t);
        }
        static bool single(Type t)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && Engine.isenginetype(t)) return true;
            return holder(t);
        }
        // a [Serializable] class or struct of the game
#pragma warning disable SYSLIB0050
        public static bool holder(Type t) =>
            (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsInterface
            && !t.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && (t.Namespace == null || !t.Namespace.StartsWith("System")) && elementtype(t) == null;
#pragma warning restore SYSLIB0050

        // a new instance as Unity makes it: by the parameterless constructor when there is one
        public static object create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // a copy of a serialized value: arrays, lists and holders copied, Unity objects mapped to their copies
        public static object copy(object v, Type t, Dictionary<object, object> map, int depth)
        {
            Type e = elementtype(t);
            if (e != null)
            {
                IList src = (IList)v;
                int n = src?.Count ?? 0;
                IList dst = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < n; i++)
                {
                    object c = copy(src[i], e, map, depth);
                    if (t.IsArray) dst[i] = c; else dst.Add(c);
                }
                return dst;
            }
            if (v is Object o) return map != null && map.TryGetValue(o, out object m) ? m : o;
            if (!holder(t)) return v;
            if (depth >= maxdepth) return null;
            object r = create(t);
            if (v == null) return r;
            foreach (FieldInfo f in fields(t)) f.SetValue(r, copy(f.GetValue(v), f.FieldType, map, depth + 1));
            return r;
        }
        // copies the serialized fields of one object into another of the same type
        public static void copyfields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in fields(src.GetType())) f.SetValue(dst, copy(f.GetValue(src), f.FieldType, map, 1));
        }
    }
}
