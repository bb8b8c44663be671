// Stand-in for Unity's rendering objects: Camera (screen/viewport/world mapping), Texture2D with real pixels (PNG decoding by
// StbImageSharp), RenderTexture, Sprite, Material, Shader, renderers (sprite, mesh, line, trail) and Mesh/MeshFilter.
// Nothing is drawn: each keeps the state set on it so it can be read back.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, depth;
        public Rect rect = new Rect(0, 0, 1, 1);
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        [NonSerialized] float setAspect;
        public static Camera main {
            get { foreach (var g in Engine.SceneObjects()) if (g.tag == "MainCamera") foreach (var c in g.comps) if (c is Camera k && k.enabled) return k; return null; }
        }
        float W => targetTexture != null ? targetTexture.width : Screen.width;
        float H => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => (int)(W * rect.width);
        public int pixelHeight => (int)(H * rect.height);
        public float aspect { get => setAspect > 0 ? setAspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; set => setAspect = value; }
        /// <summary>
        /// The depth buffer is ignored, and the colour buffer's texture becomes targetTexture, so
        /// pixelWidth, aspect and the point conversions follow that texture's size. Unity's
        /// SetTargetBuffers renders into the given buffers without assigning targetTexture.
        /// </summary>
        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) => targetTexture = colorBuffer.texture;
        float HalfHeight(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 WorldToViewportPoint(Vector3 p) {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position); float h = HalfHeight(l.z);
            return new Vector3(l.x / (2 * h * aspect) + 0.5f, l.y / (2 * h) + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) {
            float h = HalfHeight(v.z);
            return transform.rotation * new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, v.z) + transform.position;
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3((s.x - rect.x * W) / pixelWidth, (s.y - rect.y * H) / pixelHeight, s.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Ray ScreenPointToRay(Vector3 s) {
            Vector3 v = ScreenToViewportPoint(s); v.z = nearClipPlane;
            Vector3 o = ViewportToWorldPoint(v);
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object {
        internal int w, h;
        public int width => w;
        public int height => h;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    // Pixels are stored bottom row first, as Unity does; coordinates outside the texture repeat or clamp by wrapMode.
    public sealed class Texture2D : Texture {
        Color[] px;
        public TextureFormat format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; format = textureFormat; px = new Color[w * h]; }
        int Wrap(int v, int n) => wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, n - 1) : (v % n + n) % n;
        public Color GetPixel(int x, int y) => px[Wrap(y, h) * w + Wrap(x, w)];
        public void SetPixel(int x, int y, Color color) => px[Wrap(y, h) * w + Wrap(x, w)] = color;
        public Color GetPixelBilinear(float u, float v) {
            float x = u * w - 0.5f, y = v * h - 0.5f; int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y); float fx = x - x0, fy = y - y0;
            return Color.LerpUnclamped(Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }
        public Color[] GetPixels() => (Color[])px.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, px, Math.Min(colors.Length, px.Length));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++)
                if (x + i >= 0 && x + i < w && y + j >= 0 && y + j < h) px[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
        /// <summary>
        /// Empty body: GetPixel reads the same array that SetPixel writes, so there is nothing to
        /// upload. makeNoLongerReadable is ignored, so pixels stay readable here, unlike Unity,
        /// where the texture can no longer be read from script afterwards.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { w = width; h = height; px = new Color[w * h]; return true; }
        /// <summary>
        /// format keeps its old value, whereas Unity's LoadImage changes the texture's format to
        /// suit the decoded image. On a decode failure this stub returns false and leaves size and
        /// pixels untouched, while Unity replaces the texture with a small placeholder image.
        /// </summary>
        public bool LoadImage(byte[] data) {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); } catch (Exception) { return false; }
            Resize(img.Width, img.Height);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) {
                int i = ((h - 1 - y) * w + x) * 4;
                px[y * w + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
            }
            return true;
        }
        internal override Object CloneAsset() { var t = (Texture2D)MemberwiseClone(); t.px = (Color[])px.Clone(); return t; }
    }

    public struct RenderBuffer { internal RenderTexture texture; }
    public sealed class RenderTexture : Texture {
        public int depth;
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public RenderBuffer colorBuffer => new RenderBuffer { texture = this };
        public RenderBuffer depthBuffer => new RenderBuffer { texture = this };
    }

    public sealed class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            Vector2 p = Vector2.Scale(pivot, rect.size);
            return new Sprite { texture = texture, rect = rect, pivot = p, pixelsPerUnit = pixelsPerUnit,
                bounds = new Bounds((rect.size / 2 - p) / pixelsPerUnit, rect.size / pixelsPerUnit) };
        }
    }

    public sealed class Shader : Object {
        /// <summary>
        /// Any name, even an unknown one, gives a new Shader carrying that name, unlike Unity,
        /// which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Properties not yet set read as white / 0 / null.
    public class Material : Object {
        public Shader shader;
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        internal override Object CloneAsset() => new Material(this);
    }

    // material/materials make per-renderer copies of the shared materials on first use, as Unity does.
    public class Renderer : Component {
        public bool enabled = true;
        [SerializeField] Material[] mats = new Material[0];
        [NonSerialized] readonly List<Material> own = new List<Material>();
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        Material Own(int i) {
            if (mats.Length == 0) mats = new Material[1];
            if (mats[i] == null || !own.Contains(mats[i])) { mats[i] = mats[i] == null ? new Material((Shader)null) : new Material(mats[i]) { name = mats[i].name + " (Instance)" }; own.Add(mats[i]); }
            return mats[i];
        }
        public Material material { get => Own(0); set => sharedMaterial = value; }
        public Material[] materials { get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); } set => mats = (Material[])value.Clone(); }
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => Bounds.Transformed(transform.localToWorldMatrix, LocalBounds());
        internal virtual Bounds LocalBounds() => new Bounds();
    }

    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : new Bounds();
    }

    public sealed class MeshRenderer : Renderer {
        internal override Bounds LocalBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(); }
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh;
        [NonSerialized] bool own;
        public Mesh mesh {
            get { if (!own) { sharedMesh = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh); own = true; } return sharedMesh; }
            set { sharedMesh = value; own = true; }
        }
    }

    public sealed class Mesh : Object {
        Vector3[] v = new Vector3[0];
        int[] tris = new int[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
        public Bounds bounds;
        public Vector3[] vertices { get => (Vector3[])v.Clone(); set { v = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public void Clear() { v = new Vector3[0]; tris = new int[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; bounds = new Bounds(); }
        public void RecalculateBounds() {
            if (v.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(v[0], Vector3.zero); foreach (var p in v) b.Encapsulate(p); bounds = b;
        }
    }

    // startWidth/endWidth and startColor/endColor read and rewrite widthCurve and colorGradient, as in Unity.
    public sealed class LineRenderer : Renderer {
        [SerializeField] List<Vector3> pts = new List<Vector3>();
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;
        public AnimationCurve widthCurve = AnimationCurve.Constant(0, 1, 1);
        public Gradient colorGradient = new Gradient();
        public int positionCount {
            get => pts.Count;
            set { while (pts.Count < value) pts.Add(Vector3.zero); if (value < pts.Count) pts.RemoveRange(value, pts.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) => pts[index] = position;
        public Vector3 GetPosition(int index) => pts[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < Math.Min(positions.Length, pts.Count); i++) pts[i] = positions[i]; }
        public float startWidth { get => widthCurve.Evaluate(0) * widthMultiplier; set => SetWidths(value, endWidth); }
        public float endWidth { get => widthCurve.Evaluate(1) * widthMultiplier; set => SetWidths(startWidth, value); }
        void SetWidths(float a, float b) { widthMultiplier = 1f; widthCurve = AnimationCurve.Linear(0, a, 1, b); }
        public Color startColor { get => colorGradient.Evaluate(0); set => SetColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1); set => SetColors(startColor, value); }
        void SetColors(Color a, Color b) {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(a, 0), new GradientColorKey(b, 1) }, new[] { new GradientAlphaKey(a.a, 0), new GradientAlphaKey(b.a, 1) });
            colorGradient = g;
        }
        Vector3 World(Vector3 p) => useWorldSpace ? p : transform.TransformPoint(p);
        internal override Bounds WorldBounds() {
            if (pts.Count == 0) return new Bounds(transform.position, Vector3.zero);
            var b = new Bounds(World(pts[0]), Vector3.zero); foreach (var p in pts) b.Encapsulate(World(p));
            b.Expand(Math.Max(startWidth, endWidth)); return b;
        }
        // A flat strip in the x/y plane: two vertices per point, half the width to each side.
        public void BakeMesh(Mesh mesh, bool useTransform = false) {
            int n = pts.Count; var v = new Vector3[n * 2]; var t = new List<int>();
            for (int i = 0; i < n; i++) {
                Vector3 p = useTransform ? World(pts[i]) : pts[i], d = pts[Math.Min(i + 1, n - 1)] - pts[Math.Max(i - 1, 0)];
                Vector3 side = new Vector3(-d.y, d.x, 0).normalized * (widthCurve.Evaluate(n > 1 ? i / (n - 1f) : 0) * widthMultiplier / 2);
                v[2 * i] = p + side; v[2 * i + 1] = p - side;
                if (i > 0) t.AddRange(new[] { 2 * i - 2, 2 * i - 1, 2 * i, 2 * i - 1, 2 * i + 1, 2 * i });
            }
            // Clear empties uv and uv2, and no colours or normals are set, so the baked mesh holds
            // only positions and triangles. Unity's BakeMesh also bakes colours and texture
            // coordinates.
            mesh.Clear(); mesh.vertices = v; mesh.triangles = t.ToArray();
        }
    }

    public sealed class TrailRenderer : Renderer {
        public float time = 5f, widthMultiplier = 1f;
        public Gradient colorGradient = new Gradient();
    }
}
