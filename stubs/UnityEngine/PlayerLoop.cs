// Stand-in for the Unity player's loop: it keeps the scene's objects and sends the messages Unity sends
// (Awake and OnEnable on add and activation, Start before the first Update, FixedUpdate once for each fixed step of scaled time, Update/LateUpdate
// each frame, OnDisable/OnDestroy), runs coroutines and Invoke. An exception thrown by one message is
// logged with Debug.LogException and the loop goes on. The host (player/) calls Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly HashSet<Component> enabledSent = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(float at, MonoBehaviour owner, string method, float repeat, Action action)> timers = new List<(float, MonoBehaviour, string, float, Action)>();

        internal static int assetDepth, suspended;
        static double fixedTime;

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0) go.asset = true;
            else objects.Add(go);
        }
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(go => !go.destroyed).ToArray();
        internal static IEnumerable<GameObject> Roots() => AllObjects().Where(go => go.transform.parent == null);

        /// <summary>Runs one frame: Start, FixedUpdate once for each fixed step of scaled time, Update, coroutines, Invoke, LateUpdate, end of frame.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            var live = Live().ToArray();
            foreach (var c in live)
                if (!started.Contains(c) && Runs(c)) { started.Add(c); Send(c, "Start", null); }
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime - 1e-6; fixedTime -= Time.fixedDeltaTime)
            {
                Time.fixedStep = true;
                Time.fixedSteps++;
                foreach (var c in live) if (Runs(c)) Send(c, "FixedUpdate", null);
                Time.fixedStep = false;
            }
            GameObject clicked = Input.clicked;
            Input.clicked = null;
            // For a click, all three mouse messages go out in the same frame, before Update. Unity
            // sends them as the cursor enters, presses and releases. It also sends OnMouseOver,
            // OnMouseDrag, OnMouseUpAsButton and OnMouseExit, which this stub never sends.
            if (clicked != null && clicked.activeInHierarchy && clicked.GetComponent<Collider>() != null)
                foreach (string message in new[] { "OnMouseEnter", "OnMouseDown", "OnMouseUp" })
                    foreach (var c in clicked.GetComponents<MonoBehaviour>()) if (Runs(c)) Send(c, message, null);
            foreach (var c in live) if (Runs(c)) Send(c, "Update", null);
            RunTimers();
            StepCoroutines(false);
            foreach (var c in live) if (Runs(c)) Send(c, "LateUpdate", null);
            StepCoroutines(true);
            // what is destroyed here may destroy more (OnDisable/OnDestroy): that goes too, in the same frame
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var obj in batch) if (obj) Destroy(obj);
            }
        }

        static IEnumerable<Component> Live() =>
            AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.ToArray()).Where(c => !c.destroyed && c is MonoBehaviour);

        static bool Runs(Component c) => !c.destroyed && c is Behaviour b && b.isActiveAndEnabled;

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static object Send(object target, string method, object arg)
        {
            if (!messages.TryGetValue((target.GetType(), method), out MethodInfo m))
            {
                for (var type = target.GetType(); type != null && m == null; type = type.BaseType)
                    m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
                messages[(target.GetType(), method)] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        internal static void LogException(Exception e) => Debug.LogException(e);

        internal static void Added(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (suspended > 0 || c.gameObject.asset) return;
            if (awoken.Add(c) && c is MonoBehaviour) Send(c, "Awake", null);
            if (!c.destroyed && Runs(c) && enabledSent.Add(c)) Send(c, "OnEnable", null);
        }

        static void Sleep(Component c)
        {
            if (enabledSent.Remove(c)) Send(c, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            // Disabling a behaviour here also stops its coroutines. In Unity, disabling alone
            // leaves them running; only deactivating the GameObject or destroying the behaviour
            // stops them.
            if (b.enabled) Wake(b);
            else { Sleep(b); StopCoroutines(b as MonoBehaviour, null); }
        }

        /// <summary>
        /// Reparenting does nothing in this stub. Unity sends OnTransformParentChanged, and it
        /// sends OnEnable or OnDisable when the new parent changes whether the object is active in
        /// the hierarchy.
        /// </summary>
        internal static void ParentChanged(GameObject go) { }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var t in Hierarchy(go.transform))
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (now && t.gameObject.activeInHierarchy) Wake(c);
                    else if (!now) { Sleep(c); if (c is MonoBehaviour mb) StopCoroutines(mb, null); }
                }
        }

        static IEnumerable<Transform> Hierarchy(Transform t)
        {
            yield return t;
            foreach (var child in t.children.ToArray())
                foreach (var d in Hierarchy(child)) yield return d;
        }

        static readonly List<Object> pendingDestroy = new List<Object>();
        internal static void DestroyAtEndOfFrame(Object obj) => pendingDestroy.Add(obj);

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var t in Hierarchy(go.transform).Reverse())
                {
                    foreach (var c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) Destroy(c.gameObject);
                else { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Sleep(c);
            if (c is MonoBehaviour mb) StopCoroutines(mb, null);
            if (awoken.Remove(c)) Send(c, "OnDestroy", null);
            started.Remove(c);
            c.destroyed = true;
            timers.RemoveAll(x => x.owner == c);
        }

        /// <summary>Destroys every object not marked DontDestroyOnLoad, as loading a scene does.</summary>
        internal static void Unload()
        {
            foreach (var go in Roots().Where(g => !g.keepOnLoad).ToArray()) Destroy(go);
            objects.RemoveAll(go => go.destroyed);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && (which == null || co == which || co.stack.Contains(which)))
                    { co.done = true; coroutines.Remove(co); }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if ((co.waitFor is WaitForEndOfFrame) != endOfFrame) continue;
                if (co.waitFor is WaitForSeconds w && Time.time < w.until) continue;
                if (co.waitFor is Coroutine inner && !inner.done) continue;
                Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                bool more;
                try { more = co.stack.Peek().MoveNext(); }
                catch (Exception e) { LogException(e); more = false; co.stack.Clear(); }
                if (!more) { co.stack.TryPop(out _); continue; }
                var current = co.stack.Peek().Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (current is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waitFor = current;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) =>
            timers.Add((Time.time + time, owner, method, repeat, null));
        internal static void After(float time, Action action) => timers.Add((Time.time + time, null, null, -1f, action));
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            timers.RemoveAll(x => x.owner == owner && (method == null || x.method == method));

        static void RunTimers()
        {
            foreach (var timer in timers.Where(x => x.at <= Time.time).ToArray())
            {
                timers.Remove(timer);
                if (timer.action != null) { timer.action(); continue; }
                if (timer.owner.destroyed) continue;
                if (timer.repeat >= 0f) timers.Add((timer.at + Mathf.Max(timer.repeat, 0.0001f), timer.owner, timer.method, timer.repeat, null));
                if (timer.owner.isActiveAndEnabled || timer.repeat < 0f) Send(timer.owner, timer.method, null);
            }
        }
    }
}
