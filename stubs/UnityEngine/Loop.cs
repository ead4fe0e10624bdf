// Stand-in for the engine's player loop, written from this project's calls: messages by reflection, the frame
// in Unity's order, coroutines, the SynchronizationContext, Time, Application and Debug.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: Frame() runs one frame, Reset() empties the scene.</summary>
    public static class Loop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly FrameContext context = new FrameContext();
        /// <summary>Exceptions thrown by game code during frames; logged and skipped, as the engine does.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        // Work that game code hands to the thread pool starts at once, as on the engine's many worker threads.
        static Loop() => ThreadPool.SetMinThreads(16, 16);

        public static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // Repeated, so what a Start creates (a placeholder's character) starts before any Update.
                for (bool any = true; any;)
                {
                    any = false;
                    foreach (var c in Live()) if (!c.started && (!(c is Behaviour b) || b.enabled)) { c.started = any = true; Send(c, "Start"); }
                }
                // FixedUpdate and the physics step run exactly once a frame, and each frame adds
                // exactly fixedDeltaTime to Time.time, whereas Unity runs zero or more fixed steps
                // per frame depending on elapsed time.
                Broadcast("FixedUpdate");
                Guard(Physics.Step);
                Broadcast("Update");
                context.Drain();
                // A coroutine whose owner is disabled or inactive stays queued and resumes once it
                // is active again; in Unity disabling the behaviour alone does not pause it, and
                // deactivating the object stops it for good.
                foreach (var co in coroutines.ToList())
                    if (co.owner.isActiveAndEnabled && Time.time >= co.resumeAt) Resume(co);
                Guard(Playables.PlayableDirector.Step);
                Guard(Animator.Step);
                Broadcast("LateUpdate");
                GUILayout.BeginFrame();
                Broadcast("OnGUI");
                DestroyPending();
                Time.time += Time.fixedDeltaTime;
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>Runs frames for the given span of game time.</summary>
        public static void Run(float seconds)
        {
            for (float end = Time.time + seconds - Time.fixedDeltaTime / 2; Time.time < end;) Frame();
        }

        /// <summary>Destroys every object and asset and sets the clock back, so the next scene starts clean.</summary>
        public static void Reset()
        {
            foreach (var o in gameObjects.Concat<Object>(components).Concat(assets)) o.destroyed = true;
            gameObjects.Clear(); components.Clear(); assets.Clear(); pendingDestroys.Clear(); coroutines.Clear(); exceptions.Clear(); context.Clear();
            Time.time = 0;
            GUILayout.BeginFrame();
        }

        internal static IEnumerable<Component> Live()
            => components.ToList().Where(c => c && c.awoken && c.gameObject.inScene && c.gameObject.activeInHierarchy);

        internal static void Broadcast(string message)
        {
            foreach (var c in Live()) if (c is MonoBehaviour b && b.enabled && c.started) Send(c, message);
        }

        internal static void Activate(Component c)
        {
            if (!c || !c.gameObject.inScene || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
        }

        /// <summary>Calls the named message on the target if its type (or a base) declares it.</summary>
        internal static void Send(object target, string message, object[] args = null)
        {
            var key = (target.GetType(), message, args?.Length ?? 0);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == key.Item3
                            && (args == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])));
                methods[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Log(e.InnerException); }
        }

        private static void Guard(Action step)
        {
            try { step?.Invoke(); } catch (Exception e) { Log(e); }
        }

        internal static void Log(Exception e)
        {
            exceptions.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Resume((owner, routine, 0f));
            return new Coroutine();
        }

        private static void Resume((MonoBehaviour owner, IEnumerator routine, float resumeAt) co)
        {
            coroutines.Remove(co);
            bool more;
            try { more = co.routine.MoveNext(); } catch (Exception e) { Log(e); return; }
            // Only WaitForSeconds sets a delay; any other yielded value, including the Coroutine
            // of a nested StartCoroutine, resumes next frame, whereas Unity waits for the nested
            // coroutine to finish.
            if (more)
                coroutines.Add((co.owner, co.routine, co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time + Time.fixedDeltaTime / 2));
        }

        private static void DestroyPending()
        {
            var list = pendingDestroys.ToList();
            pendingDestroys.Clear();
            foreach (var o in list)
            {
                if (!o) continue;
                var parent = (o as GameObject)?.transform.parent;
                var doomed = o is GameObject g ? g.GetComponentsInChildren<Transform>(true).SelectMany(t => t.gameObject.components.Prepend<Object>(t.gameObject)).ToList()
                    : o is Transform ? new List<Object>() : new List<Object> { o };
                foreach (var c in doomed.OfType<Component>())
                    if (c.awoken && c.gameObject.activeInHierarchy)
                    {
                        if (c is Behaviour b && b.enabled) Send(c, "OnDisable");
                        Send(c, "OnDestroy");
                    }
                foreach (var d in doomed)
                {
                    if (d is ScriptableObject) Send(d, "OnDestroy");
                    d.destroyed = true;
                }
                parent?.children.RemoveAll(t => !t);
            }
            components.RemoveAll(c => !c);
            gameObjects.RemoveAll(g => !g);
            assets.RemoveAll(a => !a);
            coroutines.RemoveAll(co => !co.owner);
        }

        private class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            private readonly TaskWatch watch = new TaskWatch();
            internal void Clear() { queue.Clear(); watch.running.Clear(); }

            /// <summary>Runs what was posted, after waiting (half a second at most) for the tasks that game code
            /// started in this frame to finish and post their continuations.</summary>
            internal void Drain()
            {
                if (!SpinWait.SpinUntil(() => watch.running.IsEmpty, 500)) watch.running.Clear();
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); } catch (Exception e) { Log(e); }
                }
            }
        }

        /// <summary>Keeps the ids of the tasks scheduled from the loop's thread until they complete; a task
        /// posts its await continuation before it reports completion.</summary>
        private sealed class TaskWatch : EventListener
        {
            internal readonly ConcurrentDictionary<int, bool> running = new ConcurrentDictionary<int, bool>();

            protected override void OnEventSourceCreated(EventSource source)
            {
                // Keywords Tasks (0x2) and TaskStops (0x40): TaskScheduled and TaskCompleted.
                if (source.Name == "System.Threading.Tasks.TplEventSource") EnableEvents(source, EventLevel.Informational, (EventKeywords)0x42);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "TaskScheduled" && SynchronizationContext.Current is FrameContext) running[(int)e.Payload[2]] = true;
                else if (e.EventName == "TaskCompleted") running.TryRemove((int)e.Payload[2], out _);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Settable and moved forward only by Frame, so game time ignores real time; in Unity it is
        /// read-only.
        /// </summary>
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Always fixedDeltaTime here; in Unity, inside Update, it is the measured length of the
        /// last frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public static class Application
    {
        /// <summary>
        /// Always true here; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
