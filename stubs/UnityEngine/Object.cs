// Stand-in for UnityEngine.Object: identity, names, null semantics of destroyed objects, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextid = 1;
        readonly int instanceid = nextid++;
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceid;
        public override int GetHashCode() => instanceid;
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object exists) => alive(exists);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !alive(a), bn = !alive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!alive(obj)) return;
            Engine.scheduleDestroy(obj, t);
        }

        internal virtual void destroynow() { destroyed = true; }

        // copies an object's own fields; GameObject overrides to copy its tree
        internal virtual Object clone(Dictionary<object, object> map)
        {
            Object copy = (Object)MemberwiseClone();
            copy.setnewid();
            map[this] = copy;
            return copy;
        }
        void setnewid() { typeof(Object).GetField("instanceid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, nextid++); }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original)
        {
            if (!alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Object copy = Cloner.copy(original);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) placeworld(t, original);
            Engine.activatetree(copy);
            return copy;
        }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (!alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Object copy = Cloner.copy(original);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null)
            {
                if (instantiateInWorldSpace) placeworld(t, original);
                t.SetParent(parent, instantiateInWorldSpace);
            }
            Engine.activatetree(copy);
            return copy;
        }
        // the copy (a root) where the original is in the world, at its world scale
        static void placeworld(Transform t, Object original)
        {
            Transform src = original is GameObject og ? og.transform : ((Component)original).transform;
            t.localPosition = src.position; t.localRotation = src.rotation; t.localScale = src.lossyScale;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (!alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Object copy = Cloner.copy(original);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null)
            {
                t.SetParent(parent, false);
                t.position = position;
                t.rotation = rotation;
            }
            Engine.activatetree(copy);
            return copy;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.findall<T>(false).ToArray();
    }

    // deep copy of an object tree: GameObjects with their children and components; references inside the tree are remapped
    internal static class Cloner
    {
        public static Object copy(Object original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject rootgo = original as GameObject ?? (original as Component)?.gameObject;
            // the copy is named as Unity names it
            if (rootgo == null)
            {
                Object c = original.clone(map);
                c.name = original.name + "(Clone)";
                return c;
            }
            GameObject gocopy = copytree(rootgo, map);
            gocopy.name = rootgo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Value is Component c && !(c is Transform))
                {
                    if (c is MonoBehaviour && !Engine.isenginetype(c.GetType())) Serial.copyfields(pair.Key, c, map);
                    else remap(c, map);
                }
            return original is GameObject ? gocopy : (Object)map[original];
        }
        static GameObject copytree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, true);
            map[src] = dst;
            dst.layer = src.layer; dst.tag = src.tag; dst.placeholder = src.placeholder;
            dst.activeself = src.activeSelf;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            dt.copylocal(st);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component cc = (Component)c.clone(map);
                cc.attach(dst);
                dst.components.Add(cc);
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = copytree(child.gameObject, map);
                cg.transform.setparentraw(dt);
            }
            return dst;
        }
        static void remap(object obj, Dictionary<object, object> map)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(obj);
                    if (v == null) continue;
                    if (v is Object && map.TryGetValue(v, out object nv)) { f.SetValue(obj, nv); continue; }
                    if (v is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        Array na = (Array)arr.Clone();
                        for (int i = 0; i < na.Length; i++) { object e = na.GetValue(i); if (e != null && map.TryGetValue(e, out object ne)) na.SetValue(ne, i); }
                        f.SetValue(obj, na);
                    }
                    else if (v is System.Collections.IList list && !(v is Array) && f.FieldType.IsGenericType)
                    {
                        var nl = (System.Collections.IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in list) nl.Add(e != null && map.TryGetValue(e, out object ne) ? ne : e);
                        f.SetValue(obj, nl);
                    }
                }
            }
        }
    }
}
