// The host's side of the Unity engine stand-in: what the Unity player does around the game's scripts.
// It steps frames, calls [RuntimeInitializeOnLoadMethod] methods, collects the log and holds the settings
// (environment variables) that the stand-ins read. Nothing in src/ calls it; the example, the tests and tries do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace UnityStandIn
{
    public static class Host
    {
        public sealed class LogEntry { public LogType type; public string message; public override string ToString() => $"{type}: {message}"; }

        /// <summary>Everything Debug wrote since the last Reset.</summary>
        public static readonly List<LogEntry> Log = new List<LogEntry>();
        /// <summary>Write the log to the console (the example does; tests may turn it off).</summary>
        public static bool EchoLog = true;
        public static bool QuitRequested;

        /// <summary>Setting GAME_PLAYERPREFS_DIR: the folder that holds PlayerPrefs.</summary>
        public static string PlayerPrefsFolder => Environment.GetEnvironmentVariable("GAME_PLAYERPREFS_DIR") is string d && d.Length > 0
            ? d : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HeldenVanMorgen");
        public static string DataFolder => Path.Combine(PlayerPrefsFolder, "data");

        static readonly FrameContext context = new FrameContext();

        internal static void RecordLog(LogType type, string message)
        {
            lock (Log) Log.Add(new LogEntry { type = type, message = message });
            if (EchoLog)
            {
                string prefix = type == LogType.Log ? "" : type + ": ";
                Console.WriteLine(prefix + message);
            }
            Application.RaiseLog(message, type);
        }

        public static IEnumerable<string> Messages(LogType? type = null) { lock (Log) return Log.Where(l => type == null || l.type == type).Select(l => l.message).ToList(); }

        /// <summary>Calls every [RuntimeInitializeOnLoadMethod] method of the assembly as Unity does after the first scene loads.</summary>
        public static void RunInitializers(Assembly game)
        {
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            foreach (RuntimeInitializeLoadType phase in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                         RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                foreach (var x in methods.Where(x => x.a.loadType == phase)) x.m.Invoke(null, null);
        }

        /// <summary>One frame: Start for new scripts, Update, coroutines, Invoke, LateUpdate, then deferred Destroy.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                context.Drain();
                Time.frameCount++;
                Time.unscaledDeltaTime = deltaTime;
                Time.unscaledTime += deltaTime;
                Time.realtimeSinceStartup += deltaTime;
                Time.deltaTime = deltaTime * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.timeSinceLevelLoad += Time.deltaTime;
                World.RunStarts();
                World.SendMouseEvents();
                World.CallAll("Update");
                Coroutines.Tick();
                Invokes.Tick();
                World.CallAll("LateUpdate");
                World.FlushDestroy();
                context.Drain();
                Input.EndFrame();
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>A left click at a screen point: the button goes down for one frame (OnMouseDown on the collider hit), then up.</summary>
        public static void Click(Vector3 screenPoint)
        {
            Input.mousePosition = screenPoint;
            Input.Press(KeyCode.Mouse0);
            Step();
            Input.Release(KeyCode.Mouse0);
        }

        /// <summary>Steps frames of the given length until the given (unscaled) seconds have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / deltaTime));
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Steps frames until the condition holds or the (unscaled) time runs out; waits a little for network replies.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f, float deltaTime = 1f / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            float passed = 0;
            while (!condition())
            {
                if (passed > timeoutSeconds && clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Step(deltaTime);
                passed += deltaTime;
                if (passed > timeoutSeconds) Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and resets time, input, log and scenes: a fresh start.</summary>
        public static void Reset()
        {
            World.Reset();
            PhotonHost.Reset();
            context.Drain();
            lock (Log) Log.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.timeSinceLevelLoad = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            QuitRequested = false;
            Input.ResetState();
            PlayerPrefs.Reload();
            Resources.ResetHostAssets();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            AudioSource.ClipsPlayedAtPoint.Clear();
            UnityEngine.SceneManagement.SceneManager.ResetState();
            RenderSettings.ResetState();
            QualitySettings.ResetState();
            UnityEngine.Rendering.GraphicsSettings.ResetState();
        }

        /// <summary>Reads PlayerPrefs from its file again, as a new run of the game does.</summary>
        public static void ReloadPlayerPrefs() => PlayerPrefs.Reload();

        /// <summary>Turns a GameObject built by the host into a prefab asset: out of the scene, instantiated by copying.</summary>
        public static T MakePrefab<T>(T obj) where T : UnityEngine.Object
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) World.MakeAsset(go);
            return obj;
        }

        /// <summary>Builds objects as assets (not in the scene, no lifecycle) while the action runs.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            World.constructingAssets = true;
            try { return build(); } finally { World.constructingAssets = false; }
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Drain()
            {
                while (true)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.d(item.s); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
