// Stand-in for the Unity engine (UnityEngine): cameras, renderers, materials, textures, sprites, lights, colliders
// and Physics.Raycast. Nothing is drawn; values are kept, camera conversions and ray tests are computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name returns a new Shader, unlike Unity, which returns null when no shader has that
        /// name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        internal static string NameOf(int id) => ids.FirstOrDefault(p => p.Value == id).Key;
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? "Material"; }
        /// <summary>
        /// Keywords and renderQueue are not copied from the source, unlike Unity's copy
        /// constructor, which copies them.
        /// </summary>
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue = 2000;
        /// <summary>
        /// Any name counts as present once a shader is set, whereas Unity answers true only for
        /// properties the shader declares.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n) || shader != null;
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string n, int v) => props[n] = (float)v;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        public Vector4 GetVector(string n) => props.TryGetValue(n, out var v) && v is Vector4 c ? c : Vector4.zero;
        public Vector4 GetVector(int id) => GetVector(Shader.NameOf(id));
        public void SetTexture(string n, Texture t) => props[n] = t;
        public void SetTexture(int id, Texture t) => SetTexture(Shader.NameOf(id), t);
        public Texture GetTexture(string n) => props.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST_Offset"] = (Vector4)v;
        public void SetTextureScale(string n, Vector2 v) => props[n + "_ST_Scale"] = (Vector4)v;
        public Vector2 GetTextureOffset(string n) { Vector4 v = GetVector(n + "_ST_Offset"); return new Vector2(v.x, v.y); }
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public bool SetPass(int pass) => true;
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.props) props[p.Key] = p.Value; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB24 = 3 }
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// Each read makes a new 4x4 texture whose pixels are left at default(Color), not white as
        /// Unity's is.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        /// <summary>
        /// Out-of-range coordinates are always clamped, ignoring wrapMode. Unity repeats them under
        /// TextureWrapMode.Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void Apply() { }
        /// <summary>
        /// No image is decoded: any non-empty array returns true, and width, height and pixels stay
        /// as they were, unlike Unity.
        /// </summary>
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
    }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; } public void Release() { } }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// The box is always centred on the origin, ignoring pivot, whereas Unity shifts the
        /// sprite's bounds by its pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "Sprite" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        /// <summary>
        /// normals and colors are kept, unlike Unity's Clear, which drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// The submesh argument is ignored, and the triangles always replace the one list.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
    public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh { get => mesh; set => mesh = value; } }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        public bool enabled = true;
        /// <summary>
        /// Unity means seen by some camera; here it is only enabled and active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>The renderer's local bounds (a unit cube unless the host or a mesh sets another).</summary>
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
        /// <summary>
        /// Rotation is not applied to the extents, so a cube turned 45 degrees keeps a 1-wide box
        /// where Unity's world bounds would be about 1.41 wide.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Bounds lb = localBounds;
                var mf = GetComponent<MeshFilter>();
                if (mf != null && mf.mesh != null && mf.mesh.vertices.Length > 0) lb = mf.mesh.bounds;
                Vector3 c = transform.TransformPoint(lb.center);
                Vector3 s = Vector3.Scale(transform.lossyScale, lb.size);
                return new Bounds(c, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
        public Material[] sharedMaterials { get => mats; set => mats = value ?? new Material[0]; }
        public Material material
        {
            get { if (!instanced && mats.Length > 0 && mats[0] != null) { mats[0] = new Material(mats[0]); instanced = true; } return mats.Length > 0 ? mats[0] : null; }
            set { mats = new[] { value }; instanced = true; }
        }
        public Material[] materials { get { if (!instanced) { mats = mats.Select(m => m != null ? new Material(m) : null).ToArray(); instanced = true; } return mats; } set => mats = value; }
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        /// <summary>
        /// Both calls are empty: GetPropertyBlock leaves the block unfilled, and values set on a
        /// block never reach the renderer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock block) { }
        public void SetPropertyBlock(MaterialPropertyBlock block) { }
    }
    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetColor(string n, Color c) => values[n] = c;
        public void SetColor(int id, Color c) => values[Shader.NameOf(id)] = c;
        public void SetFloat(string n, float f) => values[n] = f;
        public void SetFloat(int id, float f) => values[Shader.NameOf(id)] = f;
        public void Clear() => values.Clear();
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; public bool flipX, flipY; }
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public Gradient colorGradient = new Gradient();
        public LineTextureMode textureMode;
        public bool receiveShadows = true;
        public AnimationCurve widthCurve = new AnimationCurve();
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] p) { points = (Vector3[])p.Clone(); }
        public int GetPositions(Vector3[] p) { Array.Copy(points, p, Math.Min(p.Length, points.Length)); return points.Length; }
    }
    public class TrailRenderer : Renderer { public float time = 5f; public bool emitting = true; public void Clear() { } }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float colorTemperature = 6570f;
        public bool useColorTemperature;
        public LightShadows shadows;
        public float shadowStrength = 1f;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public static Camera current => main;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // view space: x right, y up, z forward (distance from the camera)
        Vector3 ToView(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.rotation * view;

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 v = ToView(world);
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
            float halfW = halfH * aspect;
            if (halfH == 0) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(0.5f + v.x / (2f * halfW), 0.5f + v.y / (2f * halfH), v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 vp)
        {
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * vp.z;
            float halfW = halfH * aspect;
            return FromView(new Vector3((vp.x - 0.5f) * 2f * halfW, (vp.y - 0.5f) * 2f * halfH, vp.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 world) { Vector3 vp = WorldToViewportPoint(world); return new Vector3(vp.x * pixelWidth, vp.y * pixelHeight, vp.z); }
        public Vector3 ScreenToWorldPoint(Vector3 sp) => ViewportToWorldPoint(new Vector3(sp.x / pixelWidth, sp.y / pixelHeight, sp.z));
        public Vector3 ScreenToViewportPoint(Vector3 sp) => new Vector3(sp.x / pixelWidth, sp.y / pixelHeight, sp.z);
        public Vector3 ViewportToScreenPoint(Vector3 vp) => new Vector3(vp.x * pixelWidth, vp.y * pixelHeight, vp.z);
        public Ray ViewportPointToRay(Vector3 vp)
        {
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(vp.x, vp.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(vp.x, vp.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 sp) => ViewportPointToRay(ScreenToViewportPoint(sp));
        public void Render() { }
        /// <summary>
        /// projectionMatrix stays identity unless set, and worldToCameraMatrix is always identity.
        /// Unity derives both from the camera's settings and transform.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.identity;
    }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public struct Matrix4x4
    {
        public float m00, m11, m22, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }

    /// <summary>Immediate-mode drawing: nothing is drawn here.</summary>
    public static class GL
    {
        public const int QUADS = 7, LINES = 1, TRIANGLES = 4;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void LoadProjectionMatrix(Matrix4x4 m) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex(Vector3 v) { }
    }

    /// <summary>Frustum planes of a camera (its view volume from near to far clip plane), tested for real.</summary>
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera cam)
        {
            Vector3 C(float x, float y, float z) => cam.ViewportToWorldPoint(new Vector3(x, y, z));
            float n = cam.nearClipPlane, f = cam.farClipPlane;
            Vector3 nbl = C(0, 0, n), ntl = C(0, 1, n), ntr = C(1, 1, n), nbr = C(1, 0, n);
            Vector3 fbl = C(0, 0, f), ftl = C(0, 1, f), ftr = C(1, 1, f), fbr = C(1, 0, f);
            Vector3 inside = C(0.5f, 0.5f, (n + f) / 2f);
            Plane P(Vector3 a, Vector3 b, Vector3 c)
            {
                Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
                if (Vector3.Dot(normal, inside - a) < 0) normal = -normal;
                return new Plane(normal, a);
            }
            return new[] { P(nbl, ntl, fbl), P(nbr, ntr, fbr), P(nbl, nbr, fbl), P(ntl, ntr, ftl), P(nbl, ntl, nbr), P(fbl, ftl, fbr) };
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 e = bounds.extents;
                float r = e.x * Mathf.Abs(p.normal.x) + e.y * Mathf.Abs(p.normal.y) + e.z * Mathf.Abs(p.normal.z);
                if (Vector3.Dot(p.normal, bounds.center) + p.distance + r < 0) return false;
            }
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds
        {
            get
            {
                var r = GetComponent<Renderer>();
                return r != null ? r.bounds : new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one));
            }
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
            // The ray is tested only against the bounding box, and normal is left zero, unlike
            // Unity's surface normal.
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size);
                return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }
    /// <summary>
    /// radius and center are not used; the bounds come from the base Collider, that is the
    /// renderer's box or the scaled unit box.
    /// </summary>
    public class SphereCollider : Collider { public float radius = 0.5f; public Vector3 center; }
    public class MeshCollider : Collider { public Mesh sharedMesh; public bool convex; }
    public class CapsuleCollider : Collider { public float radius = 0.5f, height = 2f; }
    public class Rigidbody : Component { public bool isKinematic, useGravity = true; public Vector3 velocity; public float mass = 1f; }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.GetComponent<Rigidbody>() : null;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// An unknown non-empty name is appended as a new layer and its index returned, unlike
        /// Unity, which returns -1.
        /// </summary>
        public static int NameToLayer(string layerName) { int i = names.IndexOf(layerName); if (i < 0 && !string.IsNullOrEmpty(layerName)) { names.Add(layerName); i = names.Count - 1; } return i; }
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : "";
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                // isTrigger, queriesHitTriggers and the QueryTriggerInteraction argument are never
                // consulted, so trigger colliders are always hit.
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
    }
}
