// Stand-in for the Unity engine (UnityEngine): the player loop, messages, coroutines, Instantiate, scene and prefab loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<Transform> roots = new List<Transform>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Object> doomed = new List<Object>();
        internal static List<Event> events = new List<Event>();
        internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static Dictionary<string, object> assets = new Dictionary<string, object>();
        internal static AsyncOperation loading;
        internal static string loadName;
        internal static int building;
        internal static double now;
        internal static float dt = 0.02f;
        internal static int frame;
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        public static void Reset()
        {
            foreach (var r in roots.ToArray()) Kill(r.go);
            roots.Clear(); routines.Clear(); doomed.Clear(); events.Clear(); scenes.Clear(); assets.Clear();
            loading = null; building = 0; now = 0; dt = 0.02f; frame = 0;
            Input.Clear(); PlayerPrefs.Clear(); Event.current = null; RenderTexture.active = null;
        }

        public static void SendKey(KeyCode key, EventModifiers modifiers = EventModifiers.None) =>
            events.Add(new Event { type = EventType.KeyDown, rawType = EventType.KeyDown, keyCode = key, modifiers = modifiers });

        public static void Frame(float deltaTime = 0.02f)
        {
            frame++;
            dt = deltaTime;
            now += deltaTime;
            if (loading != null)
            {
                if (loading.allowSceneActivation) Load(); else loading.progress = 0.9f;
            }
            foreach (var b in Behaviours())
                if (!b.started && b.isActiveAndEnabled && !b.dead) { b.started = true; Call(b, "Start"); }
            Send("Update");
            Resume(false);
            Send("LateUpdate");
            // OnGUI gets only the key events queued by SendKey, or one Repaint when none is
            // queued, unlike Unity, which also sends a Layout event before each event.
            var evs = events.Count > 0 ? events.ToList() : new List<Event> { new Event { type = EventType.Repaint, rawType = EventType.Repaint } };
            events.Clear();
            foreach (var e in evs) { Event.current = e; Send("OnGUI"); }
            Resume(true);
            while (doomed.Count > 0) { var d = doomed.ToList(); doomed.Clear(); d.ForEach(Kill); }
            Input.EndFrame();
        }

        static void Send(string m)
        {
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && !b.dead) Call(b, m);
        }

        static List<MonoBehaviour> Behaviours() => Scene(false).SelectMany(g => g.comps.OfType<MonoBehaviour>()).Where(b => b.woke).ToList();

        internal static IEnumerable<GameObject> Scene(bool inc) =>
            roots.ToArray().SelectMany(r => Tree(r.go, inc)).Where(g => inc || g.activeInHierarchy);

        internal static IEnumerable<GameObject> Tree(GameObject g, bool inc)
        {
            yield return g;
            var k = g.transform.kids;
            for (int i = 0; i < k.Count; i++)
                if (inc || k[i].go.self) foreach (var x in Tree(k[i].go, inc)) yield return x;
        }

        internal static bool Live(GameObject g) => !g.transform.root.go.asset;

        internal static MethodInfo Method(Type t, string name)
        {
            if (!methods.TryGetValue((t, name), out var m))
            {
                for (var x = t; x != null && m == null; x = x.BaseType)
                    m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(i => i.Name == name && i.GetParameters().Length <= 1);
                methods[(t, name)] = m;
            }
            return m;
        }

        internal static bool Call(Component c, string name, object arg = null)
        {
            var m = Method(c.GetType(), name);
            if (m == null) return false;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Wake(Component c)
        {
            c.woke = true;
            Call(c, "Awake");
            if (c is Behaviour && c.on && c.go.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Activated(GameObject g, bool on)
        {
            if (building > 0 || !Live(g)) return;
            foreach (var o in Tree(g, false).ToList())
                foreach (var c in o.comps.ToArray())
                    if (on)
                    {
                        if (!o.activeInHierarchy || c.dead) continue;
                        if (!c.woke) Wake(c); else if (c is Behaviour && c.on) Call(c, "OnEnable");
                    }
                    else if (c.woke)
                    {
                        if (c is Behaviour && c.on) Call(c, "OnDisable");
                        if (c is MonoBehaviour m) Stop(m, r => true);
                    }
        }

        internal static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                foreach (var t in g.transform.kids.ToArray()) Kill(t.go);
                foreach (var c in g.comps.ToArray()) Kill(c);
                (g.transform.p?.kids ?? roots).Remove(g.transform);
                g.transform.dead = true;
            }
            else if (o is Component c && !(o is Transform))
            {
                if (c.woke)
                {
                    if (c is Behaviour && c.on && c.go.activeInHierarchy) Call(c, "OnDisable");
                    Call(c, "OnDestroy");
                }
                if (c is MonoBehaviour m) Stop(m, r => true);
                c.go.comps.Remove(c);
            }
            o.dead = true;
        }

        // Coroutines
        internal static Coroutine StartRoutine(MonoBehaviour m, IEnumerator e, string name)
        {
            if (!m.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{m.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = m, e = e, name = name };
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour m, Func<Coroutine, bool> which)
        {
            foreach (var c in routines) if (c.owner == (object)m && which(c)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.e.MoveNext(); }
            catch (Exception x) { Debug.LogException(x); more = false; }
            if (!more)
            {
                c.done = true;
                foreach (var p in routines.ToArray()) if (p.wait == c && !p.done && p.frame < frame) Step(p);
                return;
            }
            object y = c.e.Current;
            if (y is IEnumerator ie) y = c.owner.StartCoroutine(ie);
            if (y is WaitForSeconds w) c.until = now + w.s;
            c.wait = y;
            c.frame = frame;
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                bool eof = c.wait is WaitForEndOfFrame;
                if (eof ? endOfFrame : !endOfFrame && c.frame < frame && c.wait switch
                {
                    WaitForSeconds _ => now >= c.until - 1e-6,
                    Coroutine k => k.done,
                    AsyncOperation a => a.isDone,
                    _ => true
                }) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        // Serialization: which fields Unity serializes, Instantiate's copy, and the fill rule.
        internal static FieldInfo[] Fields(Type t)
        {
            if (!fields.TryGetValue(t, out var r))
            {
                var l = new List<FieldInfo>();
                for (var x = t; x != null; x = x.BaseType)
                    l.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));
                fields[t] = r = l.ToArray();
            }
            return r;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType())
            || IsList(t) && Serializable(t.GetGenericArguments()[0])
            || t.IsValueType && t.Namespace == "UnityEngine"
            || !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in l) n.Add(Copy(x, map));
                return n;
            }
            if (t.IsValueType) return v;
            var d = New(t);
            foreach (var f in Fields(t)) f.SetValue(d, Copy(f.GetValue(v), map));
            return d;
        }

        internal static Object Clone(Object original)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<Component>();
            GameObject Dup(GameObject s, Transform p)
            {
                var d = new GameObject(s.n) { tag = s.tag, layer = s.layer, self = s.self };
                map[s] = d;
                map[s.transform] = d.transform;
                if (p != null) { roots.Remove(d.transform); d.transform.p = p; p.kids.Add(d.transform); }
                d.transform.localPosition = s.transform.localPosition;
                d.transform.localRotation = s.transform.localRotation;
                d.transform.localScale = s.transform.localScale;
                foreach (var c in s.comps)
                {
                    if (c is Transform) continue;
                    var k = (Component)Activator.CreateInstance(c.GetType(), true);
                    k.go = d;
                    k.on = c.on;
                    d.comps.Add(k);
                    map[c] = k;
                    pairs.Add(c);
                }
                foreach (var t in s.transform.kids) Dup(t.go, d.transform);
                return d;
            }
            var src = original as GameObject ?? ((Component)original).go;
            var root = Dup(src, null);
            root.n += "(Clone)";
            foreach (var c in pairs)
                foreach (var f in Fields(c.GetType())) f.SetValue(map[c], Copy(f.GetValue(c), map));
            Activated(root, true);
            return map[original];
        }

        /// <summary>
        /// Null serialized fields are filled here. Strings become "" and arrays and lists become
        /// empty, as in Unity. Null references are also wired, unlike Unity, which leaves
        /// unassigned references null. The stub first tries a component on the same object. A type
        /// outside this assembly then takes the one instance in scope, or stays null when there are
        /// none or several. A GameObject, Transform or other engine type gets a new child named
        /// after the field.
        /// </summary>
        static void Fill(List<GameObject> scope)
        {
            building++;
            var queue = new Queue<GameObject>(scope.SelectMany(r => Tree(r, true)));
            while (queue.Count > 0)
            {
                var g = queue.Dequeue();
                foreach (var c in g.comps.ToArray())
                    foreach (var f in Fields(c.GetType()))
                    {
                        var t = f.FieldType;
                        if (f.GetValue(c) != null) continue;
                        if (t == typeof(string)) f.SetValue(c, "");
                        else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                        else if (IsList(t)) f.SetValue(c, Activator.CreateInstance(t));
                        else if ((t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !t.IsAbstract)
                        {
                            object v = null;
                            if (t != typeof(GameObject) && t != typeof(Transform)) v = g.GetComponent(t);
                            if (v == null && t.Assembly != typeof(Engine).Assembly)
                            {
                                var all = scope.SelectMany(r => Tree(r, true)).SelectMany(o => o.comps).Where(t.IsInstanceOfType).Take(2).ToList();
                                if (all.Count != 1) continue;
                                v = all[0];
                            }
                            if (v == null)
                            {
                                var k = new GameObject(f.Name);
                                k.transform.SetParent(g.transform, false);
                                v = t == typeof(GameObject) ? k : t == typeof(Transform) ? k.transform : k.AddComponent(t);
                                queue.Enqueue(k);
                            }
                            f.SetValue(c, v);
                        }
                    }
            }
            building--;
        }

        static void Load()
        {
            var op = loading;
            loading = null;
            foreach (var r in roots.ToArray()) Kill(r.go);
            building++;
            try { scenes[loadName](); }
            finally { building--; }
            Fill(roots.Select(r => r.go).ToList());
            foreach (var r in roots.ToArray()) Activated(r.go, true);
            op.progress = 1;
            op.isDone = true;
        }

        internal static GameObject Prefab(Func<GameObject> build)
        {
            int n = roots.Count;
            GameObject g;
            building++;
            try { g = build(); }
            finally { building--; }
            var made = roots.Skip(n).Select(r => r.go).ToList();
            roots.RemoveRange(n, roots.Count - n);
            foreach (var m in made) m.asset = true;
            Fill(made);
            return g;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator e;
        internal string name;
        internal object wait;
        internal bool done;
        internal double until;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float s;
        public WaitForSeconds(float seconds) { s = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Time
    {
        public static float deltaTime => Engine.dt;
        /// <summary>
        /// Grows only by the simulated frame times passed to Frame, unlike Unity, which reports
        /// real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.now;
    }

    public static class Resources
    {
        public static void Register(string path, Func<GameObject> build) => Engine.assets[path] = build;
        public static void Register(string path, Object asset) => Engine.assets[path] = asset;
        public static Object Load(string path)
        {
            if (!Engine.assets.TryGetValue(path, out var a)) return null;
            if (a is Func<GameObject> f) Engine.assets[path] = a = Engine.Prefab(f);
            return (Object)a;
        }
        /// <summary>
        /// Done at once and frees nothing, unlike Unity, which actually unloads unused assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void Register(string name, Action build) => Engine.scenes[name] = build;
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.loadName = sceneName;
            return Engine.loading = new AsyncOperation();
        }
    }
}
