// Stand-in for the Unity engine's player loop (Time, coroutines, Invoke, Input); not the engine.
// EngineHost is the host's side: the example and the tests run frames, hold keys and reset the world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s per frame in this stub, where Unity's deltaTime follows the real frame
        /// time. Time here is frameCount × 0.02 s.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => EngineHost.frameCount * 0.02f;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool stopped;
        internal float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds its time.</summary>
        internal void Step()
        {
            if (!routine.MoveNext()) { stopped = true; return; }
            resumeAt = Time.time + (routine.Current is WaitForSeconds w ? w.seconds : Time.deltaTime);
        }
    }

    public enum KeyCode { Return, Space, F, UpArrow, DownArrow, LeftArrow, RightArrow, W, A, S, D }

    public static class Input
    {
        /// <summary>The keys the host holds down; read at the start of each frame.</summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        internal static void NextFrame() { before = now; now = new HashSet<KeyCode>(heldKeys); }
        internal static void Reset() { heldKeys.Clear(); now.Clear(); before.Clear(); }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !now.Contains(key) && before.Contains(key);

        /// <summary>-1, 0 or 1 from the arrows and WASD.</summary>
        public static float GetAxis(string axisName)
        {
            // Returns the raw -1, 0 or 1 at once, unlike Unity's GetAxis, which eases keyboard
            // axes over several frames. Any name other than Horizontal reads the vertical keys
            // here, while Unity throws for an axis it does not define.
            bool h = axisName == "Horizontal";
            float plus = GetKey(h ? KeyCode.RightArrow : KeyCode.UpArrow) || GetKey(h ? KeyCode.D : KeyCode.W) ? 1f : 0f;
            float minus = GetKey(h ? KeyCode.LeftArrow : KeyCode.DownArrow) || GetKey(h ? KeyCode.A : KeyCode.S) ? 1f : 0f;
            return plus - minus;
        }
    }

    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static int frameCount { get; private set; }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.inScene && !g.destroyed);

        /// <summary>Takes an object and its children out of the running scene, as a prefab asset.</summary>
        public static void RemoveFromScene(GameObject go)
        {
            go.inScene = false;
            foreach (var child in go.transform.children) RemoveFromScene(child.gameObject);
        }

        public static void Reset()
        {
            objects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            Physics.Reset(); Input.Reset(); AudioSource.played.Clear(); Gizmos.lines.Clear();
            frameCount = 0;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--) Step();
        }

        /// <summary>One frame: Start, FixedUpdate, physics, Update, coroutines, Invoke, LateUpdate, Destroy.</summary>
        public static void Step()
        {
            Input.NextFrame();
            foreach (var mb in Behaviours().Where(b => !b.started && b.enabled))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            // FixedUpdate runs exactly once per frame here, while Unity runs it as many times as
            // fixed steps fit the elapsed time, zero included.
            Broadcast("FixedUpdate");
            Physics.Step();
            Broadcast("Update");

            foreach (var c in coroutines.ToList())
                if (!c.stopped && !c.owner.destroyed && c.resumeAt <= Time.time + 1e-4f) c.Step();
            coroutines.RemoveAll(c => c.stopped || c.owner.destroyed);

            foreach (var inv in invokes.Where(i => i.at <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Call(inv.owner, inv.method);
            }
            Broadcast("LateUpdate");

            foreach (var o in pendingDestroy.ToList()) DestroyNow(o);
            pendingDestroy.Clear();
            frameCount++;
        }

        static IEnumerable<MonoBehaviour> Behaviours() => Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);

        static void Broadcast(string message)
        {
            // A behaviour switched off earlier in the pass is skipped.
            foreach (var mb in Behaviours().Where(b => b.started))
                if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, message);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                return;
            }
            o.destroyed = true;
            if (o is MonoBehaviour mb) Call(mb, "OnDestroy");
            if (o is Component comp && o is not Transform) comp.gameObject.components.Remove(comp);
        }

        /// <summary>Finds a message by name, private or public, as the engine does.</summary>
        internal static void Call(MonoBehaviour target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
