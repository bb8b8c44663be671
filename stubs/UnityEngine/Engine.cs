// Stand-in for Unity's player loop: the runner that loads a scene built in code and steps frames (stand-in only API:
// Engine.Reset, Engine.Load, Engine.Frame, Engine.Frames), plus the scene registry, lifecycle calls, coroutines, destroys
// and Instantiate's hierarchy cloning.
// Frame order: Time advances; audio clocks advance; Start; fixed steps (FixedUpdate, physics step with OnTriggerStay2D)
// while fixed time lags behind; Update; ECS world update; coroutines; LateUpdate; OnGUI; WaitForEndOfFrame coroutines;
// due delayed destroys; Input's Down/Up flags reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        internal static int nextId, suspend;
        internal static bool live;
        internal static float fixedTime;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Reset() {
            if (live) foreach (var g in objects.ToArray()) if (g.transform.par == null) DestroyNow(g);
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear(); coroutines.Clear();
            live = false; suspend = 0; fixedTime = 0;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0;
            Time.fixedDeltaTime = 0.02f; Time.timeScale = 1f; Time.frameCount = 0;
            // Screen size resets to a fixed 1920x1080 here and changes only when code sets it;
            // Unity reports the real display or window.
            Input.Reset(); Screen.width = 1920; Screen.height = 1080;
            SceneManager.active = new Scene { buildIndex = 0, name = "Scene" };
            Resources.registry.Clear(); PlayerPrefs.prefs.Clear(); LayerMask.Reset(); Random.InitState(0); GUI.drawn.Clear();
            Application.isPlaying = false; Application.targetFrameRate = -1;
            Unity.Entities.World.Active = null;
        }

        public static void Load(params Assembly[] assemblies) {
            Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0; Time.frameCount = 0; fixedTime = 0;
            Unity.Entities.World.Active = Unity.Entities.World.CreateWithSystems(assemblies);
            var inits = assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            // Only BeforeSceneLoad and AfterSceneLoad methods are called here; Unity also runs
            // methods marked SubsystemRegistration, AfterAssembliesLoaded or BeforeSplashScreen
            // earlier in startup.
            foreach (var x in inits) if (x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) Invoke(x.m, null, null);
            live = true; Application.isPlaying = true;
            foreach (var b in behaviours.ToArray()) Refresh(b);
            foreach (var g in objects.ToArray()) foreach (var c in g.comps.ToArray()) if (!(c is MonoBehaviour)) Refresh(c);
            foreach (var x in inits) if (x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) Invoke(x.m, null, null);
        }

        public static void Frames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) Frame(deltaTime); }

        public static void Frame(float deltaTime = 1f / 60f) {
            Time.unscaledDeltaTime = deltaTime; Time.deltaTime = deltaTime * Time.timeScale;
            // realtimeSinceStartup advances only by the stepped deltaTime, so it stands still
            // between frames and ignores wall-clock time, unlike Unity's.
            Time.time += Time.deltaTime; Time.unscaledTime += deltaTime; Time.realtimeSinceStartup += deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime; Time.frameCount++;
            foreach (var g in SceneObjects()) foreach (var a in g.comps) if (a is AudioSource s && s.on) s.Advance(deltaTime);
            Each(null);
            float t = Time.time, dt = Time.deltaTime;
            // No cap like Unity's Time.maximumDeltaTime applies: one Frame(1f) with fixedDeltaTime
            // 0.02 runs about 50 fixed steps, where Unity would limit the catch-up (by default to
            // about a third of a second per frame).
            while (fixedTime + Time.fixedDeltaTime <= t + 1e-5f) {
                fixedTime += Time.fixedDeltaTime; Time.time = fixedTime; Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate"); Physics2D.Step();
            }
            Time.time = t; Time.deltaTime = dt;
            Each("Update");
            Unity.Entities.World.Active?.Update();
            RunCoroutines(false);
            Each("LateUpdate");
            // OnGUI is sent once per frame here; Unity calls it at least twice each frame, for the
            // layout and repaint events, and again for each input event.
            GUI.drawn.Clear(); Each("OnGUI");
            RunCoroutines(true);
            foreach (var d in pendingDestroy.ToArray()) if (d.due <= Time.time) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
        }

        static void Each(string method) {
            foreach (var b in behaviours.ToArray()) {
                if (!b.on || b.destroyed) continue;
                if (!b.started) { b.started = true; Send(b, "Start"); if (!b.on || b.destroyed) continue; }
                if (method != null) Send(b, method);
            }
        }

        internal static void Register(MonoBehaviour b) {
            var a = b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true);
            b.order = a?.order ?? 0;
            behaviours.Insert(behaviours.FindLastIndex(x => x.order <= b.order) + 1, b);
        }

        // Awake once when first active in the scene, then OnEnable/OnDisable as active-and-enabled changes.
        internal static void Refresh(Component c) {
            if (!live || suspend > 0 || c.destroyed || c.go.IsAsset) return;
            var b = c as MonoBehaviour;
            if (!c.awoken && c.go.activeInHierarchy) { c.awoken = true; if (b != null) Send(b, "Awake"); if (c.destroyed) return; }
            bool want = c.awoken && c.go.activeInHierarchy && (!(c is Behaviour h) || h.enabled);
            if (want == c.on) return;
            c.on = want;
            if (b != null) Send(b, want ? "OnEnable" : "OnDisable"); else c.Enabled(want);
        }

        internal static void RefreshHierarchy(GameObject g) {
            foreach (var c in g.comps.ToArray()) Refresh(c);
            foreach (var k in g.transform.kids.ToArray()) RefreshHierarchy(k.go);
        }

        internal static bool Send(Object target, string name, object arg = null) {
            var t = target.GetType();
            if (!methods.TryGetValue((t, name), out var m)) {
                for (var bt = t; m == null && bt != null && bt != typeof(Object); bt = bt.BaseType)
                    m = bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(t, name)] = m;
            }
            if (m == null) return false;
            Invoke(m, target, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        static void Invoke(MethodInfo m, object target, object[] args) {
            try { if (m.Invoke(target, args) is IEnumerator e && target is MonoBehaviour b) StartCoroutine(b, e); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static List<GameObject> SceneObjects() => objects.FindAll(g => !g.destroyed && g.activeInHierarchy && !g.IsAsset);

        internal static IEnumerable<Component> SceneComponents(Type t) {
            foreach (var g in SceneObjects()) foreach (var c in g.comps.ToArray()) if (t.IsInstanceOfType(c) && !c.destroyed) yield return c;
        }

        internal static void DestroyNow(Object o) {
            if (o is null || o.destroyed) return;
            if (o is GameObject g) {
                var all = new List<GameObject>(); void Walk(GameObject x) { all.Add(x); foreach (var k in x.transform.kids) Walk(k.go); }
                Walk(g);
                foreach (var x in all) foreach (var c in x.comps.ToArray()) if (c.on) { c.on = false; if (c is MonoBehaviour b) Send(b, "OnDisable"); else c.Enabled(false); }
                foreach (var x in all) foreach (var c in x.comps.ToArray()) RemoveComponent(c);
                g.transform.par?.kids.Remove(g.transform);
                foreach (var x in all) { x.destroyed = true; objects.Remove(x); }
            } else if (o is Component c) {
                // Destroying a Transform is silently ignored here; Unity logs an error instead.
                if (c is Transform) return;
                if (c.on) { c.on = false; if (c is MonoBehaviour b) Send(b, "OnDisable"); else c.Enabled(false); }
                RemoveComponent(c);
                c.go.comps.Remove(c);
            } else o.destroyed = true;
        }

        static void RemoveComponent(Component c) {
            if (c is MonoBehaviour b) { if (b.awoken) Send(b, "OnDestroy"); behaviours.Remove(b); }
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine); coroutines.Add(c); Step(c);
            return c;
        }

        static void Step(Coroutine c) {
            while (c.stack.Count > 0 && !c.done) {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); } catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                if (e.Current is IEnumerator n) { c.stack.Push(n); continue; }
                c.wait = e.Current; c.frame = Time.frameCount;
                c.until = c.wait is WaitForSeconds w ? Time.time + w.seconds : c.wait is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0;
                return;
            }
            c.done = true;
        }

        static void RunCoroutines(bool endOfFrame) {
            foreach (var c in coroutines.ToArray()) {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                // Any yielded value other than these, such as WaitForFixedUpdate or a
                // CustomYieldInstruction, resumes on the next frame just like null; Unity would
                // wait on that object's own condition.
                bool ready = c.wait is WaitForEndOfFrame ? endOfFrame : !endOfFrame && (c.wait is Coroutine n ? n.done : Time.frameCount > c.frame
                    && (c.wait is WaitForSeconds ? Time.time >= c.until : c.wait is WaitForSecondsRealtime ? Time.realtimeSinceStartup >= c.until : true));
                if (ready) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Instantiate: copies the hierarchy, then the serialized fields with references into the hierarchy pointed at the copies.
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion rotation) {
            if (!(original is GameObject) && !(original is Component)) { var a = original.CloneAsset(); a.id = ++nextId; a.destroyed = false; a.name = original.name + "(Clone)"; return a; }
            var src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            suspend++;
            GameObject root;
            try {
                root = CloneObject(src, map);
                foreach (var kv in map.ToArray()) if (kv.Key is Component sc) CopyFields(sc, kv.Value, sc.GetType(), map, 0);
            } finally { suspend--; }
            root.name = src.name + "(Clone)";
            var t = root.transform;
            if (position.HasValue) { t.SetParent(parent, false); t.position = position.Value; t.rotation = rotation; }
            else if (parent == null || worldSpace) { t.position = src.transform.position; t.rotation = src.transform.rotation; if (parent != null) t.SetParent(parent, true); }
            else t.SetParent(parent, false);
            RefreshHierarchy(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map) {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
            map[src] = g;
            foreach (var c in src.comps) {
                if (c is Transform) { map[c] = g.AddComponent(c.GetType()); continue; }
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; g.comps.Add(n); map[c] = n;
                if (n is MonoBehaviour b) Register(b);
            }
            foreach (var k in src.transform.kids) { var kt = CloneObject(k.go, map).transform; kt.par = g.transform; g.transform.kids.Add(kt); }
            return g;
        }

        static bool Builtin(Type t) => t.Assembly == typeof(Object).Assembly && t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));
        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth) {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                bool builtin = Builtin(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || (!builtin && !type.IsValueType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))))) continue;
                    var v = CopyValue(f.GetValue(src), map, builtin, depth);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool builtin, int depth) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return Skip;
            if (v is Array arr) {
                var n = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { var e = CopyValue(arr.GetValue(i), map, builtin, depth + 1); n.SetValue(e == Skip ? null : e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { var e = CopyValue(x, map, builtin, depth + 1); n.Add(e == Skip ? null : e); }
                return n;
            }
            if (t.IsValueType || SerializableClass(t)) {
                if (t.IsValueType && !HasRefs(t)) return v;
                var n = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
                CopyFields(v, n, t, map, depth + 1);
                return n;
            }
            return Skip;
        }

        static bool SerializableClass(Type t) => !t.IsValueType && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;

        // What Unity's serializer does for a new script: serialized strings, arrays, lists and serializable classes start non-null.
        internal static void InitSerialized(object o, Type type, int depth) {
            for (var t = type; t != null && t != typeof(object) && !Builtin(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var ft = f.FieldType;
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || ft.IsValueType || f.GetValue(o) != null) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (SerializableClass(ft) && depth < 7 && ft.GetConstructor(Type.EmptyTypes) != null) { var v = Activator.CreateInstance(ft); InitSerialized(v, ft, depth + 1); f.SetValue(o, v); }
                }
        }

        static readonly Dictionary<Type, bool> refs = new Dictionary<Type, bool>();
        static bool HasRefs(Type t) {
            if (refs.TryGetValue(t, out var r)) return r;
            refs[t] = false;
            r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasRefs(f.FieldType)));
            return refs[t] = r;
        }
    }
}
