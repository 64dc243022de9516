// Stand-in for the Unity engine (UnityEngine): ScriptableObject, TextAsset, Resources (reading src/Assets/Resources,
// copied beside the game), Animator parameters, ParticleSystem state, AnimationCurve and Gradient (evaluated for real).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Call("Awake");
            so.Call("OnEnable");
            return so;
        }
        internal void Call(string method)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public long dataSize => data.Length;
    }

    /// <summary>
    /// Unity's Resources folder: src/Assets/Resources, copied to "Resources" beside the game.
    /// Text files (.csv .txt .json .bytes) load as TextAsset; images (.png .jpg) as blank Sprites/Texture2D;
    /// .prefab files as GameObjects (empty file: a blank object named after the file; JSON: name, tag, layer,
    /// components by class name, optionally with field values, and children); .asset files as ScriptableObjects
    /// from a JSON of their fields (the type from the caller's T or a "$type" class name); .wav/.mp3/.ogg as AudioClips.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        static IEnumerable<string> Files(string pathWithoutExtension)
        {
            if (!Directory.Exists(Folder)) return Enumerable.Empty<string>();
            string want = pathWithoutExtension.Replace('\\', '/').Trim('/');
            return Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories)
                .Where(f => string.Equals(Relative(f), want, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f);
        }
        static string Relative(string file)
        {
            string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
            return rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (path.Contains('\\')) return null;   // Unity's paths use '/'
            if (hostAssets.TryGetValue(path, out Object hosted) && type.IsInstanceOfType(hosted)) return hosted;
            foreach (string file in Files(path))
            {
                if (cache.TryGetValue((file, type), out Object cached)) return cached;
                Object asset = LoadFile(file, type);
                if (asset != null && type.IsInstanceOfType(asset)) return cache[(file, type)] = asset;
            }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Folder, path.Replace('\\', '/'));
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => Load(Relative(f), typeof(T)) as T).Where(a => a != null).Distinct().ToArray();
        }
        public static Object[] LoadAll(string path) => LoadAll<Object>(path);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, whose version unloads assets nothing references
        /// and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        // ---- host side (not part of Unity) ----
        static readonly Dictionary<string, Object> hostAssets = new Dictionary<string, Object>();
        /// <summary>Host: Load(path) returns this asset in place of the shipped file (as another build's Resources folder would), until Host.Reset.</summary>
        public static void SetHostAsset(string path, Object asset) => hostAssets[path] = asset;
        internal static void ResetHostAssets() => hostAssets.Clear();

        static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string ext = Path.GetExtension(file).ToLowerInvariant();
            switch (ext)
            {
                case ".csv": case ".txt": case ".json": case ".bytes": case ".xml":
                    if (typeof(ScriptableObject).IsAssignableFrom(type)) return LoadScriptable(file, type, name);
                    return new TextAsset(File.ReadAllBytes(file)) { name = name };
                case ".png": case ".jpg": case ".jpeg":
                    // Images load as a blank 1×1 texture here, unlike Unity, which loads the
                    // file's real pixels and size.
                    var tex = new Texture2D(1, 1) { name = name };
                    if (type == typeof(Texture2D) || type == typeof(Texture)) return tex;
                    return Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                case ".wav": case ".mp3": case ".ogg":
                    // Gives a clip with no samples and the default length of 1, unlike Unity,
                    // which decodes the audio file.
                    return new AudioClip { name = name };
                case ".prefab":
                    return Host.BuildAsset(() => BuildPrefab(File.ReadAllText(file), name));
                case ".asset":
                    return LoadScriptable(file, type, name);
            }
            return null;
        }

        static Object LoadScriptable(string file, Type type, string name)
        {
            string json = File.ReadAllText(file);
            JObject o = json.Trim().Length > 0 ? JObject.Parse(json) : new JObject();
            if (o["$type"] != null) type = FindType((string)o["$type"]) ?? type;
            if (!typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            o.Remove("$type");
            ScriptableObject so = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(o.ToString(), so);
            so.name = name;
            return so;
        }

        internal static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .FirstOrDefault(t => t.Name == name || t.FullName == name);

        static GameObject BuildPrefab(string json, string name)
        {
            if (json.Trim().Length == 0)
            {
                var blank = new GameObject(name);
                blank.AddComponent<MeshRenderer>();
                return blank;
            }
            return Build(JObject.Parse(json), name);
        }

        static GameObject Build(JObject o, string fallbackName)
        {
            var go = new GameObject((string)o["name"] ?? fallbackName);
            if (o["tag"] != null) go.tag = (string)o["tag"];
            if (o["layer"] != null) go.layer = (int)o["layer"];
            if (o["active"] != null) go.SetActive((bool)o["active"]);
            if (o["position"] is JArray p) go.transform.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            foreach (JToken c in (JArray)o["components"] ?? new JArray())
            {
                string typeName = c.Type == JTokenType.String ? (string)c : (string)c["type"];
                Type t = FindType(typeName) ?? throw new InvalidOperationException($"Prefab {fallbackName}: unknown component {typeName}");
                Component comp = t == typeof(Transform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
                if (c is JObject co && co["fields"] is JObject fields) JsonUtility.FromJsonOverwrite(fields.ToString(), comp);
            }
            foreach (JObject child in (JArray)o["children"] ?? new JArray())
                Build(child, "Child").transform.SetParent(go.transform, false);
            return go;
        }
    }

    public class RuntimeAnimatorController : Object { }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>Triggers set and not yet reset (the host reads them).</summary>
        public readonly HashSet<string> Triggers = new HashSet<string>();
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public string CurrentState { get; private set; }
        /// <summary>
        /// Setting or reading a parameter the controller does not define just stores it or gives
        /// the default here, where Unity logs a warning.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        /// <summary>
        /// A trigger stays set until ResetTrigger, unlike Unity, where a transition that uses it
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) => Triggers.Add(name);
        public void ResetTrigger(string name) => Triggers.Remove(name);
        /// <summary>
        /// Only records the state name; no animation runs, unlike Unity.
        /// </summary>
        public void Play(string stateName) => CurrentState = stateName;
        public void Play(string stateName, int layer) => CurrentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
        public void Rebind() => parameters.Clear();
        /// <summary>
        /// Does nothing here, unlike Unity, where it advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped => !isPlaying && !isPaused;
        public bool isEmitting => isPlaying;
        public int particleCount { get; private set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; isPaused = false; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; isPaused = false; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) => particleCount = 0;
        /// <summary>
        /// Emit only adds to a counter and particles never die, so the count drops only on Clear;
        /// Simulate does nothing, unlike Unity.
        /// </summary>
        public void Emit(int count) => particleCount += count;
        public void Simulate(float t) { }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode, postWrapMode;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];
        /// <summary>
        /// A key at a time that already has one is added again here, whereas Unity adds nothing and
        /// returns -1.
        /// </summary>
        public int AddKey(float time, float value) { keys = keys.Append(new Keyframe(time, value)).OrderBy(k => k.time).ToArray(); return Array.FindIndex(keys, k => k.time == time); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        // Hermite evaluation between keys, as Unity does
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            // Outside the keys the first or last value is held whatever preWrapMode and
            // postWrapMode say, unlike Unity, which loops or ping-pongs when set to.
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (time > keys[i + 1].time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }

    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    public enum GradientMode { Blend, Fixed }
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float time)
        {
            // mode is not read, so Fixed still blends, unlike Unity, where Fixed steps from key to
            // key without blending.
            Color c = Blend(colorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.Lerp);
            float a = Blend(alphaKeys.Select(k => (k.time, k.alpha)).ToArray(), time, Mathf.Lerp);
            c.a = a;
            return c;
        }
        static T Blend<T>((float time, T value)[] keys, float t, Func<T, T, float, T> lerp)
        {
            if (keys.Length == 0) return default;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 0; i < keys.Length - 1; i++)
                if (t <= keys[i + 1].time) return lerp(keys[i].value, keys[i + 1].value, (t - keys[i].time) / (keys[i + 1].time - keys[i].time));
            return keys[keys.Length - 1].value;
        }
    }
}
