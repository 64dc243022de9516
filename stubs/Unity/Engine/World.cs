// Stand-in for the Unity engine's player loop: the live objects, the lifecycle calls (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, deferred Destroy and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        public static MethodInfo FindMethod(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            return cache[(type, name)] = m;
        }

        public static void Call(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour mb)) return;
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
    }

    static class World
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<Component> awoken = new HashSet<Component>();
        internal static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<Object> assets = new List<Object>();

        public static IEnumerable<GameObject> Objects() => objects.Where(g => !g.destroyed).ToList();
        public static void Register(GameObject go) => objects.Add(go);
        internal static bool constructingAssets;
        public static void MakeAsset(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants()) { objects.Remove(t.gameObject); t.gameObject.isAsset = true; }
        }

        public static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>();
        public static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in Objects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            }
            return found;
        }

        public static GameObject FindByName(string name)
        {
            if (name.Contains('/'))
            {
                string trimmed = name.TrimStart('/');
                string first = trimmed.Split('/')[0];
                foreach (GameObject root in Objects().Where(g => g.transform.parent == null && g.name == first && g.activeInHierarchy))
                {
                    Transform t = trimmed.Length > first.Length ? root.transform.Find(trimmed.Substring(first.Length + 1)) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Objects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        static bool Enabled(Component c) => !(c is Behaviour b) || b.enabled;

        public static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.destroyed) return;
            if (awoken.Add(c)) Lifecycle.Call(c, "Awake");
            if (!c.destroyed && c.gameObject.activeInHierarchy && Enabled(c)) Lifecycle.Call(c, "OnEnable");
        }

        public static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (Transform t in go.transform.SelfAndDescendants().ToList())
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                if (!IsUnder(t, go.transform)) continue;
                foreach (Component c in t.gameObject.components.ToList())
                {
                    if (now) Activate(c);
                    else
                    {
                        if (Enabled(c) && awoken.Contains(c)) Lifecycle.Call(c, "OnDisable");
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        static bool IsUnder(Transform t, Transform top)
        {
            for (Transform p = t; p != null && p != top; p = p.parent)
                if (!p.gameObject.activeSelf) return false;
            return true;
        }

        public static void EnabledChanged(Behaviour b, bool was)
        {
            bool now = b.isActiveAndEnabled;
            if (now == was) return;
            if (now) Activate(b);
            else if (awoken.Contains(b)) Lifecycle.Call(b, "OnDisable");
        }

        public static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        public static void FlushDestroy(bool all = false)
        {
            var due = pendingDestroy.Where(p => all || p.at <= Time.time).ToList();
            foreach (var p in due) pendingDestroy.Remove(p);
            foreach (var p in due) if (!p.obj.destroyed) DestroyNow(p.obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().Reverse().ToList();
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.components.ToList())
                    {
                        if (t.gameObject.activeInHierarchy && Enabled(c) && awoken.Contains(c)) Lifecycle.Call(c, "OnDisable");
                    }
                foreach (Transform t in all)
                {
                    foreach (Component c in t.gameObject.components.ToList()) Teardown(c);
                    t.gameObject.destroyed = true;
                }
                go.transform.parent?.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform does nothing here and logs nothing. Unity also refuses,
                // but it logs an error saying to destroy the GameObject instead.
                if (c is Transform) return;
                if (c.gameObject.activeInHierarchy && Enabled(c) && awoken.Contains(c)) Lifecycle.Call(c, "OnDisable");
                Teardown(c);
                c.gameObject.RemoveComponent(c);
            }
            else obj.destroyed = true;
        }

        // OnDestroy, then the component's coroutines and invokes end and it compares equal to null
        static void Teardown(Component c)
        {
            if (awoken.Contains(c)) Lifecycle.Call(c, "OnDestroy");
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
            c.destroyed = true;
        }

        public static void RunStarts()
        {
            foreach (GameObject go in Objects())
                foreach (Component c in go.components.ToList())
                    if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled && awoken.Contains(c) && started.Add(c))
                        Lifecycle.Call(c, "Start");
        }

        public static void CallAll(string name)
        {
            foreach (GameObject go in Objects())
                foreach (Component c in go.components.ToList())
                    if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled && started.Contains(c))
                        Lifecycle.Call(c, name);
        }

        // Unity's mouse events: on the frame the left button goes down, OnMouseDown goes to the scripts on the object
        // whose collider the ray of Camera.main through Input.mousePosition hits first.
        public static void SendMouseEvents()
        {
            // Only OnMouseDown for the left button is sent here. Unity also sends OnMouseUp,
            // OnMouseUpAsButton, OnMouseDrag, OnMouseEnter, OnMouseOver and OnMouseExit.
            if (!Input.GetMouseButtonDown(0)) return;
            Camera cam = Camera.main;
            if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit)) return;
            foreach (Component c in hit.collider.gameObject.components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(c, "OnMouseDown");
        }

        public static void UnloadScene()
        {
            foreach (GameObject go in Objects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
                if (!go.destroyed) DestroyNow(go);
        }

        public static void Reset()
        {
            foreach (GameObject go in Objects().Where(g => g.transform.parent == null).ToList())
                if (!go.destroyed) DestroyNow(go);
            objects.Clear(); awoken.Clear(); started.Clear(); pendingDestroy.Clear();
            Coroutines.Clear(); Invokes.Clear();
        }

        // ---------- Instantiate ----------
        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                GameObject copy = (GameObject)Clone(comp.gameObject, parent, position, rotation);
                int index = comp.gameObject.components.IndexOf(comp);
                return copy.components[index];
            }
            if (original is Material material) return new Material(material) { name = material.name + "(Clone)" };
            if (!(original is GameObject source))
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, new Dictionary<object, object>());
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = CopyTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParentSilently(parent);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (!position.HasValue && parent == null) clone.transform.localPosition = source.transform.position;
            // lifecycle: everything Awake/OnEnable as the copy comes alive
            foreach (Transform t in clone.transform.SelfAndDescendants().ToList())
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components.ToList()) Activate(c);
            return clone;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.activeSelfValue = source.activeSelfValue;
            if (source.transform is RectTransform srt)
            {
                copy.AddComponent(typeof(RectTransform));
                var rt = (RectTransform)copy.transform;
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(copy);
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParentSilently(copy.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool OwnEngineState(FieldInfo f) => f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(GameObject);

        // Unity copies serialized state: of the game's scripts the public and [SerializeField] fields, while the
        // engine's own components (these stand-ins) carry all their state. Runtime listeners are not copied.
        static readonly object Skip = new object();
        static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsNotSerialized && !OwnEngineState(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                if (!Serialized(f)) continue;
                object v = CopyValue(f.GetValue(src), map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            Type t = value.GetType();
            if (value is Object) return value;                      // references outside the copied tree stay
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
            // A UnityEvent is copied as a new empty event, so listeners set up in the Inspector
            // are lost on Instantiate, whereas Unity serializes those persistent listeners and
            // copies them.
            if (value is UnityEngine.Events.UnityEventBase) return Activator.CreateInstance(t);
            if (value is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { object v = CopyValue(arr.GetValue(i), map); na.SetValue(v == Skip ? null : v, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)value) { object v = CopyValue(o, map); nl.Add(v == Skip ? null : v); }
                return nl;
            }
            if (t.IsSerializable && !(value is IDictionary) && !(value is Delegate)) return CloneFields(value, map);
            return Skip;
        }

        static object CloneFields(object value, Dictionary<object, object> map)
        {
            Type t = value.GetType();
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return Skip;
            object copy = Activator.CreateInstance(t, true);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
    }

    // ---------- Coroutines ----------
    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(MonoBehaviour owner, Coroutine co) { if (co != null) Finish(co); }
        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running.Where(c => c.owner == owner && (c.root == routine || c.stack.Contains(routine))).ToList()) Finish(co);
        }
        public static void StopByName(MonoBehaviour owner, string name)
        {
            foreach (var co in running.Where(c => c.owner == owner && c.root.GetType().Name.Contains("<" + name + ">")).ToList()) Finish(co);
        }
        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(co);
        }
        public static void Clear() { foreach (var c in running.ToList()) Finish(c); running.Clear(); }
        static void Finish(Coroutine co) { co.done = true; co.stack.Clear(); running.Remove(co); }

        public static void Tick()
        {
            foreach (var co in running.ToList())
            {
                if (co.done || co.lastFrame == Time.frameCount) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (!Ready(co)) continue;
                Advance(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= co.resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                // WaitForEndOfFrame and WaitForFixedUpdate land here and resume on the next Tick.
                // Unity resumes the first after rendering of the same frame and the second after
                // the next physics step.
                default: return true;
            }
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.wait = null;
            while (co.stack.Count > 0 && !co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = current;
                if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            Finish(co);
        }
    }

    // ---------- Invoke / InvokeRepeating ----------
    static class Invokes
    {
        class Entry { public MonoBehaviour owner; public string method; public float at; public float repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        public static void Add(MonoBehaviour owner, string method, float delay, float repeat)
            => entries.Add(new Entry { owner = owner, method = method, at = Time.time + delay, repeat = repeat });
        public static void Cancel(MonoBehaviour owner, string method) => entries.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        public static bool IsInvoking(MonoBehaviour owner, string method) => entries.Any(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        public static void Clear() => entries.Clear();

        public static void Tick()
        {
            foreach (var e in entries.Where(x => x.at <= Time.time).ToList())
            {
                if (!entries.Contains(e)) continue;
                if (e.owner == null) { entries.Remove(e); continue; }
                if (e.repeat > 0) e.at += e.repeat; else entries.Remove(e);
                // A method name with no matching method is skipped silently through
                // Lifecycle.Call, whereas Unity logs an error that the invoked method couldn't be
                // called.
                Lifecycle.Call(e.owner, e.method);
            }
        }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneCheck = () => true;
        public bool isDone => doneCheck();
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// allowSceneActivation is never read here, so setting it to false does not hold a load
        /// back. In Unity, isDone then stays false and progress stops at 0.9 until it is set to
        /// true again.
        /// </summary>
        public bool allowSceneActivation = true;
        public int priority;
        public event Action<AsyncOperation> completed;
        internal void RaiseCompleted() => completed?.Invoke(this);
    }
}
