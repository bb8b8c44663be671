// Stand-in for Unity's object model: Object (fake null, Destroy, Instantiate, Find*), GameObject, Component, Behaviour,
// MonoBehaviour (coroutines), Transform, RectTransform, ScriptableObject.
// Stand-in only: GameObject.CreatePrefab(name) makes a prefab (an asset, not in the scene): it and every object under it get no
// lifecycle calls and Find* doesn't see them; Instantiate(prefab) makes scene copies. Add a child's components after parenting it
// to the prefab (components added while it is still a scene object after Engine.Load get their lifecycle at once).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        [NonSerialized] internal int id = ++Engine.nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName = "";
        public string name {
            get => this is Component c ? c.go?.name : objName;
            set { if (this is Component c) c.go.name = value; else objName = value; }
        }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => id;
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0f) { if (!(obj is null)) Engine.pendingDestroy.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Does nothing in this stub. In Unity it keeps the target's root object alive when a new
        /// scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Engine.Clone(original, parent, instantiateInWorldSpace, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, true, position, rotation);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type t) { foreach (var c in Engine.SceneComponents(t)) return c; return null; }
        public static T[] FindObjectsOfType<T>() where T : Object => new List<Component>(Engine.SceneComponents(typeof(T))).ConvertAll(c => (T)(Object)c).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public sealed class GameObject : Object {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool active = true, prefab;
        public string tag = "Untagged";
        public int layer;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) {
            this.name = name; Engine.objects.Add(this);
            comps.Add(new Transform { go = this });
            foreach (var t in components) AddComponent(t);
        }
        public static GameObject CreatePrefab(string name) => new GameObject(name) { prefab = true };
        internal bool IsAsset => transform.root.go.prefab;
        public GameObject gameObject => this;
        public Transform transform => (Transform)comps[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.par == null || transform.par.go.activeInHierarchy);
        public void SetActive(bool value) { if (active != value) { active = value; Engine.RefreshHierarchy(this); } }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t) {
            if (typeof(Transform).IsAssignableFrom(t)) return ReplaceTransform(t);
            if (Engine.suspend == 0)
                foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                        if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(t, true);
            Engine.InitSerialized(c, t, 0);
            c.go = this; comps.Add(c);
            if (c is MonoBehaviour b) Engine.Register(b);
            Engine.Refresh(c);
            return c;
        }
        Transform ReplaceTransform(Type t) {
            var old = transform; if (old.GetType() == t) return old;
            var n = (Transform)Activator.CreateInstance(t, true);
            n.go = this; n.lp = old.lp; n.lr = old.lr; n.ls = old.ls; n.par = old.par; n.kids.AddRange(old.kids);
            foreach (var k in n.kids) k.par = n;
            if (n.par != null) n.par.kids[n.par.kids.IndexOf(old)] = n;
            old.destroyed = true; comps[0] = n; return n;
        }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type t) { foreach (var c in comps) if (t.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (c is T t) l.Add(t); return l.ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
        void Collect<T>(List<T> l, bool inactive) {
            if (!inactive && !activeInHierarchy) return;
            foreach (var c in comps) if (c is T t) l.Add(t);
            foreach (var k in transform.kids) k.go.Collect(l, inactive);
        }
        /// <summary>
        /// Walks up from this object through every parent without checking whether those objects
        /// are active. Unity's form without an includeInactive argument returns only components on
        /// active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() { for (var t = transform; t != null; t = t.par) { var c = t.go.GetComponent<T>(); if (c != null) return c; } return default; }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool got = false;
            if (activeInHierarchy)
                foreach (var c in comps.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed) got |= Engine.Send(b, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        /// <summary>
        /// Gives the first scene object whose tag matches, or null when none does. This stub checks
        /// no tag list, whereas Unity throws when the tag is not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.SceneObjects().Find(g => g.tag == tag);
    }

    public class Component : Object {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, on;
        internal virtual void Enabled(bool value) { }
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set { if (m_Enabled != value) { m_Enabled = value; Engine.Refresh(this); } } }
    }

    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool started;
        [NonSerialized] internal int order;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) {
            var s = (ScriptableObject)Activator.CreateInstance(t, true);
            Engine.InitSerialized(s, t, 0);
            Engine.Send(s, "Awake"); Engine.Send(s, "OnEnable");
            return s;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    /// <summary>
    /// Derives from YieldInstruction in this stub. Unity's WaitForSecondsRealtime derives from
    /// CustomYieldInstruction and is itself an IEnumerator.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner; internal IEnumerator root; internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait; internal float until; internal int frame; internal bool done;
    }

    public class Transform : Component {
        [SerializeField] internal Vector3 lp, ls = Vector3.one;
        [SerializeField] internal Quaternion lr = Quaternion.identity;
        [NonSerialized] internal Transform par;
        [NonSerialized] internal readonly List<Transform> kids = new List<Transform>();
        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Matrix4x4 localToWorldMatrix => par == null ? Matrix4x4.TRS(lp, lr, ls) : par.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position {
            get => par == null ? lp : par.localToWorldMatrix.MultiplyPoint3x4(lp);
            set => lp = par == null ? value : par.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation {
            get => par == null ? lr : par.rotation * lr;
            set => lr = (par == null ? value : Quaternion.Inverse(par.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => par == null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public void SetParent(Transform p, bool worldPositionStays = true) {
            if (p == par) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation; bool was = go.activeInHierarchy;
            par?.kids.Remove(this); par = p; p?.kids.Add(this);
            if (worldPositionStays) {
                position = wp; rotation = wr;
                Vector3 s = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(s.x != 0 ? ws.x / s.x : 0, s.y != 0 ? ws.y / s.y : 0, s.z != 0 ? ws.z / s.z : 0);
            }
            if (was != go.activeInHierarchy) Engine.RefreshHierarchy(go);
        }
        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/')) { t = t.kids.Find(k => k.go.name == part); if (t == null) return null; }
            return t;
        }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(float x, float y, float z) => InverseTransformVector(new Vector3(x, y, z));
        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
            if (relativeTo == Space.Self) axis = TransformDirection(axis);
            rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 p) => LookAt(p, Vector3.up);
        public void LookAt(Vector3 p, Vector3 worldUp) { if (p != position) rotation = Quaternion.LookRotation(p - position, worldUp); }
    }

    // Layout is not computed: sizeDelta is the rect's size.
    public sealed class RectTransform : Transform {
        public Vector2 sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
