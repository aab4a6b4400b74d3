// Stand-in for the Unity player loop: keeps the scene's objects, calls the MonoBehaviour messages,
// steps coroutines, awaited continuations (the main thread's SynchronizationContext) and deferred
// Destroy, and advances Time. The program paces frames to real time (Run); a test steps frames directly (Step).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedaccum;
        internal static bool quitting;
        // run after each fixed step (physics)
        internal static event Action fixedstep;
        // the main thread's SynchronizationContext, as Unity's: an await's continuation runs in the frame loop, after Update
        sealed class MainThread : System.Threading.SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> posted = new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
            public override void Post(System.Threading.SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            internal void run() { while (posted.TryDequeue(out var p)) guard(() => p.Item1(p.Item2)); }
        }
        static MainThread mainthread = new MainThread();

        // forgets the whole scene and restarts the clock (tests)
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); destroys.Clear();
            fixedaccum = 0f; quitting = false; mainthread = new MainThread();
            Time.reset(); Physics.reset(); Input.reset(); Application.resetlog();
        }

        // runs frames paced to real time until Application.Quit()
        public static void Run()
        {
            Stopwatch sw = Stopwatch.StartNew();
            double last = 0;
            while (!quitting)
            {
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double frame = 1.0 / fps;
                double now = sw.Elapsed.TotalSeconds;
                if (now - last < frame) { System.Threading.Thread.Sleep(Math.Max(0, (int)((frame - (now - last)) * 1000))); continue; }
                float dt = (float)Math.Min(now - last, Time.maximumDeltaTime);
                last = now;
                Step(dt);
            }
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed) call(mb, "OnApplicationQuit", null);
        }

        // one frame of dt seconds: Start, fixed steps (FixedUpdate, physics), Update, awaited continuations, coroutines, LateUpdate,
        // OnGUI, end of frame (deferred Destroy, the keys' Down and Up edges end)
        public static void Step(float dt = 0.02f)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(mainthread);
            Time.advance(dt);
            foreach (MonoBehaviour mb in running())
                if (!mb.started) { mb.started = true; object r = call(mb, "Start", null); if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e); }
            fixedaccum += dt * Time.timeScale;
            while (fixedaccum >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedaccum -= Time.fixedDeltaTime;
                Time.infixed = true;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in running()) if (mb.started) call(mb, "FixedUpdate", null);
                Physics.simulate(Time.fixedDeltaTime);
                fixedstep?.Invoke();
                Time.infixed = false;
                stepcoroutines(Coroutine.Phase.Fixed);
            }
            foreach (MonoBehaviour mb in running()) if (mb.started) call(mb, "Update", null);
            mainthread.run();
            stepcoroutines(Coroutine.Phase.Update);
            foreach (MonoBehaviour mb in running()) if (mb.started) call(mb, "LateUpdate", null);
            GUI.labels.Clear();
            foreach (MonoBehaviour mb in running()) if (mb.started) call(mb, "OnGUI", null);
            stepcoroutines(Coroutine.Phase.EndOfFrame);
            stepdestroys();
            Input.endframe();
        }

        static List<MonoBehaviour> running()
        {
            var list = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in behaviours)
                if (!mb.destroyed && mb.awoken && mb.isActiveAndEnabled) list.Add(mb);
            return list;
        }
        static void stepcoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || mb.coroutines.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine c in mb.coroutines.ToArray()) guard(() => c.step(phase));
            }
        }
        static void stepdestroys()
        {
            foreach (var d in destroys.ToArray())
            {
                if (Time.time + 1e-6f < d.time) continue;
                destroys.Remove(d);
                if (!d.obj.destroyed) d.obj.destroynow();
            }
        }

        internal static void scheduleDestroy(Object obj, float t) { destroys.Add((obj, Time.time + t)); }

        // calls a message method by name (any visibility, with or without its one argument); exceptions are logged as Unity does
        internal static object call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = find(mb.GetType(), name);
            if (m == null) return null;
            object result = null;
            guard(() => result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }));
            return result;
        }
        static MethodInfo find(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; if (mi.GetParameters().Length == 0) break; }
            methods[(t, name)] = m;
            return m;
        }
        static void guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void register(GameObject go) { if (!objects.Contains(go)) objects.Add(go); }
        internal static void unregister(GameObject go) { objects.Remove(go); }

        // a MonoBehaviour was added: Awake and OnEnable at once when its object is active
        internal static void added(Component c)
        {
            c.onadded();
            Physics.register(c);
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) wake(mb);
        }
        static void wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; call(mb, "Awake", null); }
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) call(mb, "OnEnable", null);
        }
        internal static void activechanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active) { if (mb.gameObject.activeInHierarchy) wake(mb); continue; }
                // objects below go that were inactive themselves were not active before either
                bool was = true;
                for (Transform t = mb.transform; t != null && t != go.transform; t = t.parentraw) was &= t.gameObject.activeSelf;
                if (!was) continue;
                mb.StopAllCoroutines();
                if (mb.awoken && mb.enabled) call(mb, "OnDisable", null);
            }
        }
        internal static void enablechanged(MonoBehaviour mb, bool enabled)
        {
            if (enabled) wake(mb);
            else call(mb, "OnDisable", null);
        }
        internal static void componentdestroyed(Component c, bool wasactive)
        {
            if (c is MonoBehaviour mb)
            {
                if (wasactive && mb.enabled && mb.awoken) call(mb, "OnDisable", null);
                if (mb.awoken) call(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
            }
            Physics.unregister(c);
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }
        // after Instantiate: the copies join the scene and wake
        internal static void activatetree(Object copy)
        {
            GameObject root = copy as GameObject ?? (copy as Component)?.gameObject;
            if (root == null) return;
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) register(t.gameObject);
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Physics.register(c);
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                mb.awoken = false; mb.started = false;
                mb.coroutines.Clear();
                behaviours.Add(mb);
                if (mb.gameObject.activeInHierarchy) wake(mb);
            }
        }

        internal static List<T> findall<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (g is T tg) { list.Add(tg); continue; }
                foreach (Component c in g.components) if (!c.destroyed && c is T t) list.Add(t);
            }
            return list;
        }
        internal static GameObject findgameobject(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject g in objects) if (!g.destroyed && g.transform.parentraw == null && g.name == parts[0] && g.activeInHierarchy)
                    { Transform t = g.transform.Find(parts[1]); if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                return null;
            }
            foreach (GameObject g in objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        // engine types: those of this stand-in's assemblies, not the game's own
        internal static bool isenginetype(Type t) => t.Assembly == typeof(Engine).Assembly;
        internal static Transform placeholderchild(Transform parent, string name)
        {
            GameObject g = new GameObject(name) { placeholder = true };
            g.transform.setparentraw(parent);
            return g.transform;
        }
        // a blank object standing in for scene or prefab content
        public static GameObject Placeholder(string name)
        {
            GameObject g = new GameObject(name) { placeholder = true };
            return g;
        }

        // a scene object sits in containers of the scene (as the templates of lists do), made on request
        static GameObject sceneplaceholder(string name)
        {
            GameObject g = Placeholder(name);
            g.sceneobject = true;
            return g;
        }
        internal static void placeholderparent(Transform t)
        {
            GameObject p = sceneplaceholder(t.gameObject.name + "-parent");
            t.setparentraw(p.transform);
            t.gameObject.sceneobject = false;
        }

        // fills a scene object's references as the scene file would have them (the player stand-in and tests):
        // each empty serialized field of a Unity object type gets a blank placeholder, and so do those inside
        // [Serializable] holders (made when missing) and in arrays and lists (kept at their length; missing
        // ones become empty). The game's own MonoBehaviours are never made up: such fields stay empty.
        public static void FillReferences(MonoBehaviour behaviour) => fill(behaviour, behaviour.GetType(), 0);
        static void fill(object obj, Type t, int depth)
        {
            foreach (FieldInfo f in Serial.fields(t))
            {
                object v = f.GetValue(obj);
                object nv = fillvalue(v, f.FieldType, f.Name, depth);
                if (!ReferenceEquals(nv, v) || f.FieldType.IsValueType) f.SetValue(obj, nv);
            }
        }
        static object fillvalue(object v, Type t, string name, int depth)
        {
            Type e = Serial.elementtype(t);
            if (e != null)
            {
                System.Collections.IList list = (System.Collections.IList)v ?? (t.IsArray ? Array.CreateInstance(e, 0) : (System.Collections.IList)Activator.CreateInstance(t));
                for (int i = 0; i < list.Count; i++) list[i] = fillvalue(list[i], e, name + i, depth);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t)) return v is Object o && o ? v : (object)PlaceholderOf(t, name) ?? v;
            if (!Serial.holder(t) || depth >= Serial.maxdepth) return v;
            object h = v ?? Serial.create(t);
            fill(h, t, depth + 1);
            return h;
        }
        // a blank object of an engine type (a component on a placeholder object of its own); null for the
        // game's own types and the bases a game's script may stand behind
        public static Object PlaceholderOf(Type type, string name)
        {
            if (!isenginetype(type) || type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            if (type == typeof(GameObject)) return sceneplaceholder(name);
            if (typeof(Component).IsAssignableFrom(type)) return sceneplaceholder(name).GetComponent(type);
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float _time, _unscaled, _dt = 0.02f;
        internal static bool infixed;

        public static float time => infixed ? fixedTime : _time;
        public static float unscaledTime => _unscaled;
        public static float deltaTime => infixed ? fixedDeltaTime : _dt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void advance(float dt)
        {
            frameCount++;
            _unscaled += dt;
            _dt = dt * timeScale; _time += _dt;
        }
        internal static void reset()
        {
            _time = 0; _unscaled = 0; _dt = 0.02f; frameCount = 0; fixedTime = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }
}
