// Stand-in for UnityEngine.GameObject and Component: the object tree with its components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeself = true;
        // a blank scene or prefab object: engine components and children are made on request
        internal bool placeholder;
        // a placeholder of the scene file (not a copy): its parents are made on request
        internal bool sceneobject;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool cloning)
        {
            this.name = name;
            _transform = new Transform();
            _transform.attach(this);
            components.Add(_transform);
            if (!cloning) Engine.register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeself;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentraw)
                    if (!t.gameObject.activeself || t.gameObject.destroyed) return false;
                return true;
            }
        }

        internal void settransform(Transform t)
        {
            components.Remove(_transform);
            _transform = t;
            components.Insert(0, t);
        }

        public void SetActive(bool value)
        {
            if (activeself == value) return;
            bool was = activeInHierarchy;
            activeself = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.activechanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.attach(this);
                    rt.copylocal(_transform);
                    rt.takechildren(_transform);
                    settransform(rt);
                }
                return _transform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.attach(this);
            components.Add(c);
            // a particle system comes with its renderer, as in Unity
            if (c is ParticleSystem && existing<ParticleSystemRenderer>() == null) AddComponent(typeof(ParticleSystemRenderer));
            Engine.added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        // a component the object has, never made up for a placeholder
        internal T existing<T>() where T : Component { foreach (Component c in components) if (!c.destroyed && c is T t) return t; return null; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            if (placeholder && Engine.isenginetype(type) && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type))
                return AddComponent(type);
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            foreach (Component c in components) if (!c.destroyed && c is T t) return t;
            foreach (Transform child in _transform.children)
            {
                T r = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            collect(list, includeInactive);
            return list.ToArray();
        }
        void collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (!c.destroyed && c is T t) list.Add(t);
            foreach (Transform child in _transform.children) child.gameObject.collect(list, includeInactive);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb) Engine.call(mb, methodName, value);
        }

        public static GameObject Find(string name) => Engine.findgameobject(name);
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.primitive(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        internal override void destroynow()
        {
            if (destroyed) return;
            foreach (Transform child in _transform.children.ToArray()) child.gameObject.destroynow();
            bool wasactive = activeInHierarchy;
            foreach (Component c in components.ToArray()) Engine.componentdestroyed(c, wasactive);
            destroyed = true;
            _transform.setparentraw(null);
            Engine.unregister(this);
        }
        internal override Object clone(Dictionary<object, object> map) => Cloner.copy(this);
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        GameObject _gameObject;
        internal void attach(GameObject go) { _gameObject = go; }
        // AddComponent's own work of a component type (a collider taking its mesh's size, ...)
        internal virtual void onadded() { }

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => _gameObject.tag == tag;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        // a MonoBehaviour of the game is copied as Unity's Instantiate does: a new instance, then its
        // serialized fields (Cloner.copy); other fields keep what the constructor gave them
        internal override Object clone(Dictionary<object, object> map)
        {
            if (!(this is MonoBehaviour mb) || Engine.isenginetype(GetType())) return base.clone(map);
            MonoBehaviour copy = (MonoBehaviour)Activator.CreateInstance(GetType(), true);
            copy.enabled = mb.enabled;
            copy.hideFlags = hideFlags;
            map[this] = copy;
            return copy;
        }

        internal override void destroynow()
        {
            if (destroyed) return;
            if (this is Transform) { _gameObject.destroynow(); return; }
            Engine.componentdestroyed(this, _gameObject.activeInHierarchy);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy)
                    Engine.enablechanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }
}
