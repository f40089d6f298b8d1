// Stand-in for the Unity engine: the frame loop. Engine is the stand-in's own entry point (not a
// Unity type): the host and the tests call Reset to clear the world and Frame/Run to play frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public readonly string method; public float at; public readonly float repeat;
            public Invocation(string method, float at, float repeat) { this.method = method; this.at = at; this.repeat = repeat; }
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;
        internal static Scene? pendingScene;

        /// <summary>Every scene load asked for since the last Reset, in order.</summary>
        public static readonly List<Scene> SceneLoads = new List<Scene>();
        /// <summary>Hooks that other parts of the stand-in run at points of the frame.</summary>
        public static event Action OnReset, OnFixedStep, OnFrameEnd;

        /// <summary>Ends every object and resets time, scenes and the hooks' state.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            foreach (GameObject go in objects.ToList()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear();
            pendingDestroy.Clear();
            SceneLoads.Clear();
            pendingScene = null;
            fixedAccumulator = 0;
            Time.ResetClock();
            SceneManager.Reset();
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            PhysicsWorld.Reset();
            OnReset?.Invoke();
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.BeginFrame(dt);
            StartNew();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Behaviours()) Call(mb, "FixedUpdate", null, false);
                PhysicsWorld.Step(Time.fixedDeltaTime);
                OnFixedStep?.Invoke();
            }
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "Update", null, false);
            foreach (MonoBehaviour mb in Behaviours(true)) RunInvokes(mb);
            foreach (MonoBehaviour mb in Behaviours(true)) RunCoroutines(mb, false);
            // The animation step: each enabled animator's IK pass (base layer) calls OnAnimatorIK on its object's scripts.
            foreach (MonoBehaviour mb in Behaviours()) if (mb.GetComponent<Animator>() is Animator a && a.enabled) Call(mb, "OnAnimatorIK", 0);
            StartNew();
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "LateUpdate", null, false);
            // The GUI pass: one event for every script's OnGUI, the one a test set or a plain one.
            Event.current ??= new Event();
            // OnGUI runs once per frame here, with one event, whereas Unity calls it several times
            // per frame, at least once for layout and once for repaint, each time with its own
            // event.
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnGUI", null, false);
            Event.current = null;
            StartNew();
            foreach (MonoBehaviour mb in Behaviours(true)) RunCoroutines(mb, true);
            OnFrameEnd?.Invoke();
            foreach (var d in pendingDestroy.ToList())
                if (d.at <= Time.time) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            if (pendingScene.HasValue) FinishSceneLoad();
        }

        // Scripts woken and not yet started get Start: at the frame's beginning, before LateUpdate and before the end of the frame.
        static void StartNew()
        {
            foreach (MonoBehaviour mb in Behaviours()) if (!mb.started) { mb.started = true; Call(mb, "Start", null, false); }
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < n; i++) Frame(dt);
        }

        /// <summary>Runs frames until the condition holds, at most maxSeconds; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f, float dt = 1f / 60f)
        {
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (condition()) return true;
                Frame(dt);
            }
            return condition();
        }

        internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed).ToList();

        // Scripts that may run this frame, in the order their objects were made.
        static List<MonoBehaviour> Behaviours(bool includeDisabled = false)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && (includeDisabled || mb.enabled)) list.Add(mb);
            }
            return list;
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (Invocation inv in mb.invokes.ToList())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
                if (inv.at > Time.time || !mb.invokes.Contains(inv)) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else mb.invokes.Remove(inv);
                Call(mb, inv.method, null, false);
            }
        }

        static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
        {
            foreach (Coroutine c in mb.coroutines.ToList())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
                if (c.Ready(endOfFrame)) c.Step();
            }
        }

        internal static void Register(GameObject go)
        {
            if (!objects.Contains(go)) objects.Add(go);
            foreach (Transform c in go.transform.children) Register(c.gameObject);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy && objects.Contains(c.gameObject)) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null, false);
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null, false);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (nowActive && !g.activeInHierarchy) continue;
                if (!nowActive && !g.activeSelf && g != go) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (nowActive) Wake(mb);
                    else
                    {
                        foreach (Coroutine co in mb.coroutines.ToList()) co.Stop();
                        if (mb.awoken && mb.enabled) Call(mb, "OnDisable", null, false);
                    }
                }
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToList())
                foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (enabled) Wake(mb);
            else if (mb.awoken) Call(mb, "OnDisable", null, false);
        }

        internal static void AwakeTree(this GameObject go)
        {
            if (go.activeInHierarchy) ActivationChanged(go, true);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0 && !(obj is GameObject) && !(obj is Component)) { obj.destroyed = true; return; }
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in Subtree(go).Reverse().ToList())
                {
                    foreach (Component c in g.components.ToList()) EndComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.SetParentRaw(null);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                EndComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void EndComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null, false);
                foreach (Coroutine co in mb.coroutines.ToList()) co.Stop();
                mb.invokes.Clear();
                Call(mb, "OnDestroy", null, false);
            }
            c.destroyed = true;
        }

        internal static void RequestScene(Scene scene)
        {
            SceneLoads.Add(scene);
            pendingScene = scene;
        }

        static void FinishSceneLoad()
        {
            Scene scene = pendingScene.Value;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.destroyed).ToList()) DestroyNow(go);
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnLevelWasLoaded", scene.buildIndex, false);
            SceneManager.RaiseLoaded(scene);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls an engine message on a script, as the engine would; says whether it has one.</summary>
        public static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = true)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 1 ? new[] { withArg || arg != null ? arg : null } : null;
            // Unity only logs an exception from a script's message and goes on with the other
            // scripts; this stub does that only when ThrowOnError is cleared.
            try
            {
                object r = m.Invoke(mb, args);
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // whereas Unity allows that for Start and some others but refuses it for Update,
                // LateUpdate and FixedUpdate.
                if (r is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); if (ThrowOnError) throw e.InnerException; }
            return true;
        }

        /// <summary>When set, an exception in a script stops the frame and reaches the caller.</summary>
        public static bool ThrowOnError { get; set; } = true;
    }
}
