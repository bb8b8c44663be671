// Stand-in for Unity's physics: LayerMask (stand-in only: LayerMask.SetLayerName), 2D colliders, Rigidbody2D, Physics2D queries
// over the enabled colliders of active scene objects, OnTriggerStay2D each physics step; 3D Collider/MeshCollider,
// Rigidbody and Physics.Raycast. Bodies move by velocity each step; no gravity or collision response.
// Trigger messages go to both objects of every overlapping pair with a trigger in it (no rigidbody needed here).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public struct LayerMask {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        static string[] names = new string[32];
        internal static void Reset() { names = new string[32]; names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
        public static void SetLayerName(int layer, string name) => names[layer] = name;
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        static LayerMask() => Reset();
    }

    // A collider in world space: capsules (segment + radius; circles have a == b; polygon edges have r == 0) and solid polygons.
    internal sealed class Shape {
        internal struct Cap { public Vector2 a, b; public float r; }
        public readonly List<Cap> caps = new List<Cap>();
        public readonly List<Vector2[]> polys = new List<Vector2[]>();
        public void Add(Vector2 a, Vector2 b, float r) => caps.Add(new Cap { a = a, b = b, r = r });
        public void AddPoly(Vector2[] p) { polys.Add(p); for (int i = 0; i < p.Length; i++) Add(p[i], p[(i + 1) % p.Length], 0); }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static float PointSeg(Vector2 p, Vector2 a, Vector2 b) {
            Vector2 e = b - a; float l = e.sqrMagnitude, t = l > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, e) / l) : 0;
            return (p - (a + e * t)).magnitude;
        }
        static float SegSeg(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2) {
            float d1 = Cross(q2 - p2, p1 - p2), d2 = Cross(q2 - p2, q1 - p2), d3 = Cross(q1 - p1, p2 - p1), d4 = Cross(q1 - p1, q2 - p1);
            if (d1 * d2 < 0 && d3 * d4 < 0) return 0;
            return Math.Min(Math.Min(PointSeg(p1, p2, q2), PointSeg(q1, p2, q2)), Math.Min(PointSeg(p2, p1, q1), PointSeg(q2, p1, q1)));
        }
        bool Inside(Vector2 p) {
            foreach (var poly in polys) {
                bool c = false;
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                    if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) c = !c;
                if (c) return true;
            }
            return false;
        }
        public bool Overlaps(Shape o) {
            foreach (var a in caps) foreach (var b in o.caps) if (SegSeg(a.a, a.b, b.a, b.b) <= a.r + b.r) return true;
            foreach (var a in caps) if (o.Inside(a.a)) return true;
            foreach (var b in o.caps) if (Inside(b.a)) return true;
            return false;
        }
        public Bounds Bounds(float z) {
            Vector2 mn = Vector2.one * float.PositiveInfinity, mx = Vector2.one * float.NegativeInfinity;
            foreach (var c in caps) { var r = Vector2.one * c.r; mn = Vector2.Min(mn, Vector2.Min(c.a, c.b) - r); mx = Vector2.Max(mx, Vector2.Max(c.a, c.b) + r); }
            if (caps.Count == 0) mn = mx = Vector2.zero;
            var b = new Bounds(); b.SetMinMax(new Vector3(mn.x, mn.y, z), new Vector3(mx.x, mx.y, z)); return b;
        }

        // Sweeps a circle of radius R from o along unit d; distance and normal of the first contact.
        public bool Cast(Vector2 o, Vector2 d, float max, float R, out float dist, out Vector2 normal) {
            var probe = new Shape(); probe.Add(o, o, R);
            dist = 0; normal = -d;
            if (Overlaps(probe)) return true;
            dist = float.PositiveInfinity;
            foreach (var c in caps) {
                float r = c.r + R;
                Circle(o, d, c.a, r, ref dist, ref normal);
                if (c.a == c.b) continue;
                Circle(o, d, c.b, r, ref dist, ref normal);
                Vector2 n = Vector2.Perpendicular(c.b - c.a).normalized;
                Seg(o, d, c.a + n * r, c.b + n * r, ref dist, ref normal);
                if (r > 0) Seg(o, d, c.a - n * r, c.b - n * r, ref dist, ref normal);
            }
            return dist <= max;
        }
        static void Circle(Vector2 o, Vector2 d, Vector2 c, float r, ref float dist, ref Vector2 normal) {
            if (r <= 0) return;
            Vector2 m = o - c; float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - r * r, disc = b * b - cc;
            if (disc < 0 || (cc > 0 && b > 0)) return;
            float t = Math.Max(0, -b - (float)Math.Sqrt(disc));
            if (t < dist) { dist = t; normal = (o + d * t - c).normalized; }
        }
        static void Seg(Vector2 o, Vector2 d, Vector2 a, Vector2 b, ref float dist, ref Vector2 normal) {
            Vector2 e = b - a; float den = Cross(d, e);
            if (Math.Abs(den) < 1e-9f) return;
            float t = Cross(a - o, e) / den, u = Cross(a - o, d) / den;
            if (t < 0 || u < 0 || u > 1 || t >= dist) return;
            Vector2 n = Vector2.Perpendicular(e).normalized;
            dist = t; normal = Vector2.Dot(n, d) > 0 ? -n : n;
        }
    }

    public class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public Bounds bounds => Shape().Bounds(transform.position.z);
        internal virtual void Build(Shape s) { }
        internal Shape Shape() { var s = new Shape(); Build(s); return s; }
        internal Vector2 P(Vector2 local) => transform.TransformPoint(local + offset);
        internal Vector2 AbsScale { get { var s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => Physics2D.OverlapCollider(this, contactFilter, results);
    }

    public sealed class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        internal override void Build(Shape s) {
            Vector2 h = size / 2;
            s.AddPoly(new[] { P(new Vector2(-h.x, -h.y)), P(new Vector2(h.x, -h.y)), P(new Vector2(h.x, h.y)), P(new Vector2(-h.x, h.y)) });
        }
    }

    public sealed class CircleCollider2D : Collider2D {
        public float radius = 0.5f;
        internal override void Build(Shape s) { Vector2 c = P(Vector2.zero); s.Add(c, c, radius * Math.Max(AbsScale.x, AbsScale.y)); }
    }

    public enum CapsuleDirection2D { Vertical, Horizontal }
    public sealed class CapsuleCollider2D : Collider2D {
        public Vector2 size = new Vector2(0.5f, 1f);
        public CapsuleDirection2D direction;
        internal override void Build(Shape s) {
            Vector2 ss = Vector2.Scale(size, AbsScale), c = P(Vector2.zero);
            bool v = direction == CapsuleDirection2D.Vertical;
            float r = (v ? ss.x : ss.y) / 2, h = Math.Max(0, (v ? ss.y : ss.x) / 2 - r);
            Vector2 axis = transform.rotation * (v ? Vector3.up : Vector3.right);
            s.Add(c + axis * h, c - axis * h, r);
        }
    }

    public sealed class PolygonCollider2D : Collider2D {
        [SerializeField] List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };
        public Vector2[] points { get => (Vector2[])paths[0].Clone(); set => paths[0] = (Vector2[])value.Clone(); }
        public int pathCount { get => paths.Count; set { while (paths.Count < value) paths.Add(new Vector2[0]); if (value < paths.Count) paths.RemoveRange(value, paths.Count - value); } }
        public void SetPath(int index, Vector2[] points) { pathCount = Math.Max(pathCount, index + 1); paths[index] = (Vector2[])points.Clone(); }
        internal override void Build(Shape s) { foreach (var p in paths) if (p.Length > 2) s.AddPoly(Array.ConvertAll(p, P)); }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public sealed class Rigidbody2D : Component {
        [NonSerialized] public Vector2 velocity;
        public RigidbodyType2D bodyType;
        public float mass = 1, gravityScale = 1;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        /// <summary>
        /// Changes velocity at once, by force divided by mass, scaled by fixedDeltaTime for Force
        /// mode, and does so whatever the body type. Unity accumulates forces and applies them
        /// during the next physics step, and there forces do not move kinematic or static bodies.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
    }

    public struct RaycastHit2D {
        public Vector2 point, normal;
        public float distance, fraction;
        public Collider2D collider;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactFilter2D {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public ContactFilter2D NoFilter() { this = new ContactFilter2D { useTriggers = true, layerMask = -1 }; return this; }
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
    }

    public static class Physics2D {
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;

        static List<Collider2D> Colliders(int mask, bool triggers) {
            var l = new List<Collider2D>();
            foreach (var c in Engine.SceneComponents(typeof(Collider2D)))
                if (c is Collider2D k && k.enabled && (mask & (1 << c.go.layer)) != 0 && (triggers || !k.isTrigger)) l.Add(k);
            return l;
        }
        static List<RaycastHit2D> CastAll(Vector2 o, Vector2 dir, float max, float radius, int mask) {
            var hits = new List<RaycastHit2D>(); Vector2 d = dir.normalized;
            foreach (var c in Colliders(mask, true))
                if (c.Shape().Cast(o, d, max, radius, out float t, out Vector2 n))
                    hits.Add(new RaycastHit2D { collider = c, distance = t, fraction = float.IsInfinity(max) ? 0 : t / max, normal = n, point = o + d * t - n * radius });
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
        static int Fill<T>(List<T> l, T[] results) { int n = Math.Min(l.Count, results.Length); l.CopyTo(0, results, 0, n); return n; }
        static RaycastHit2D First(List<RaycastHit2D> l) => l.Count > 0 ? l[0] : default;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => First(CastAll(origin, direction, distance, 0, layerMask));
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Fill(CastAll(origin, direction, distance, 0, layerMask), results);
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers) => Fill(CastAll(start, end - start, (end - start).magnitude, 0, layerMask), results);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => First(CastAll(origin, direction, distance, radius, layerMask));
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => CastAll(origin, direction, distance, radius, layerMask).ToArray();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) {
            var probe = new Shape(); probe.Add(point, point, radius);
            return Colliders(layerMask, true).FindAll(c => c.Shape().Overlaps(probe)).ToArray();
        }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) { var a = OverlapCircleAll(point, radius, layerMask); return a.Length > 0 ? a[0] : null; }
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results) {
            if (!collider.enabled || !collider.go.activeInHierarchy) return 0;
            var s = collider.Shape();
            return Fill(Colliders(contactFilter.useLayerMask ? (int)contactFilter.layerMask : -1, contactFilter.useTriggers).FindAll(c => c != collider && c.Shape().Overlaps(s)), results);
        }

        // One physics step: bodies move by their velocity, then trigger-stay messages for overlapping pairs.
        internal static void Step() {
            float dt = Time.fixedDeltaTime;
            foreach (var c in Engine.SceneComponents(typeof(Component))) {
                if (c is Rigidbody2D b && b.bodyType != RigidbodyType2D.Static) b.position += b.velocity * dt;
                if (c is Rigidbody r && !r.isKinematic) r.transform.position += r.velocity * dt;
            }
            var all = Colliders(-1, true); var shapes = all.ConvertAll(c => c.Shape());
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].go != all[j].go && shapes[i].Overlaps(shapes[j])) {
                        Stay(all[i], all[j]); Stay(all[j], all[i]);
                    }
        }
        static void Stay(Collider2D self, Collider2D other) {
            if (self.destroyed || other.destroyed) return;
            // Only OnTriggerStay2D is sent from here. Unity also sends OnTriggerEnter2D when an
            // overlap begins and OnTriggerExit2D when it ends.
            foreach (var c in self.go.comps.ToArray()) if (c is MonoBehaviour b && b.awoken && !b.destroyed) Engine.Send(b, "OnTriggerStay2D", other);
        }
    }

    public class Collider : Component {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds => Bounds.Transformed(transform.localToWorldMatrix, LocalBounds());
        internal virtual Bounds LocalBounds() => new Bounds();
        internal virtual bool Raycast(Ray r, float max, out RaycastHit hit) { hit = default; return false; }
    }

    public sealed class MeshCollider : Collider {
        public Mesh sharedMesh;
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds();
        // Moller-Trumbore over the mesh's triangles in world space; texture coordinates interpolated at the hit.
        internal override bool Raycast(Ray r, float max, out RaycastHit hit) {
            hit = default; if (sharedMesh == null) return false;
            var m = transform.localToWorldMatrix; var v = Array.ConvertAll(sharedMesh.vertices, m.MultiplyPoint3x4); var tri = sharedMesh.triangles;
            float best = max; bool got = false;
            for (int i = 0; i + 2 < tri.Length; i += 3) {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, pv = Vector3.Cross(r.direction, e2);
                // Taking the absolute value of the determinant lets a ray hit a triangle from
                // either side. Unity's Physics.Raycast ignores back faces of mesh colliders by
                // default, because Physics.queriesHitBackfaces starts out false.
                float det = Vector3.Dot(e1, pv); if (Math.Abs(det) < 1e-9f) continue;
                Vector3 tv = r.origin - a, qv = Vector3.Cross(tv, e1);
                float u = Vector3.Dot(tv, pv) / det, w = Vector3.Dot(r.direction, qv) / det, t = Vector3.Dot(e2, qv) / det;
                if (u < 0 || w < 0 || u + w > 1 || t < 0 || t > best) continue;
                best = t; got = true;
                Vector2 UV(Vector2[] uv) => uv.Length == v.Length ? uv[tri[i]] * (1 - u - w) + uv[tri[i + 1]] * u + uv[tri[i + 2]] * w : Vector2.zero;
                var uv2 = sharedMesh.uv2.Length > 0 ? sharedMesh.uv2 : sharedMesh.uv;
                hit = new RaycastHit { point = r.GetPoint(t), distance = t, normal = Vector3.Cross(e1, e2).normalized, collider = this, triangleIndex = i / 3, textureCoord = UV(sharedMesh.uv), textureCoord2 = UV(uv2) };
            }
            return got;
        }
    }

    public sealed class Rigidbody : Component {
        [NonSerialized] public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1;
    }

    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Vector2 textureCoord, textureCoord2;
        public int triangleIndex;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default; bool got = false;
            foreach (var c in Engine.SceneComponents(typeof(Collider)))
                if (c is Collider k && k.enabled && (layerMask & (1 << c.go.layer)) != 0 && k.Raycast(ray, maxDistance, out var h) && (!got || h.distance < hitInfo.distance)) { hitInfo = h; got = true; }
            return got;
        }
    }
}
