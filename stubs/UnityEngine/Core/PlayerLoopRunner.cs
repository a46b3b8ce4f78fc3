// Stand-in for Unity's player loop (not the engine): messages, coroutines, Invoke and Destroy in Unity's order, a fixed step a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frames for the host and tests. A frame: Start for new components, Update, coroutines, awaits resumed, Invoke,
    /// LateUpdate, WaitForEndOfFrame coroutines, then the destroys due. Messages are found by name, private or public.
    /// </summary>
    public static class PlayerLoopRunner
    {
        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeatRate;
            public bool cancelled;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> live = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double time)> doomed = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), Func<object, object>> callers = new Dictionary<(Type, string), Func<object, object>>();
        static readonly Dictionary<Assembly, List<(MethodInfo, RuntimeInitializeLoadType)>> loadMethods = new Dictionary<Assembly, List<(MethodInfo, RuntimeInitializeLoadType)>>();
        static readonly RuntimeInitializeLoadType[] loadOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad,
        };
        static readonly HashSet<Assembly> assembliesRun = new HashSet<Assembly>();
        static int assembliesSeen;
        static bool inFrame, inEndOfFrame, quitSent;

        /// <summary>Set by Application.Quit; RunFrames stops after the frame (which sends OnApplicationQuit).</summary>
        public static bool quitRequested { get; internal set; }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
                if (quitRequested) return;
            }
        }

        public static void RunFrame()
        {
            RunLoadMethods();
            UnitySynchronizationContext.Install();
            Time.Step();
            inFrame = true;
            try
            {
                // Start, Update, LateUpdate and OnApplicationQuit go out in the order components
                // first joined the live list; Unity orders scripts by script execution order,
                // [DefaultExecutionOrder] included, and nothing here reads that order.
                foreach (Component c in LiveSnapshot())
                {
                    if (!c.enabledSent || c.started) continue;
                    c.started = true;
                    if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
                }
                // This loop sends no FixedUpdate or OnGUI, both of which Unity's player loop calls
                // on scripts that define them.
                SendToStarted("Update");
                ResumeCoroutines();
                UnitySynchronizationContext.main.ExecuteTasks();
                RunInvokes();
                SendToStarted("LateUpdate");
                inEndOfFrame = true;
                ResumeCoroutines();
                inEndOfFrame = false;
                DestroyDue();
                if (quitRequested && !quitSent)
                {
                    // After OnApplicationQuit, Unity goes on to disable and destroy the scene's
                    // objects, sending OnDisable and OnDestroy; here quitting destroys nothing and
                    // RunFrames just stops.
                    quitSent = true;
                    foreach (Component c in LiveSnapshot()) Send(c, "OnApplicationQuit");
                }
            }
            finally
            {
                inFrame = inEndOfFrame = false;
            }
        }

        /// <summary>Destroys every object at once, forgets coroutines, invokes and the PlayerPrefs cache, and restarts time and the random sequence.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray()) DestroyNow(go);
            roots.Clear();
            live.Clear();
            coroutines.Clear();
            invokes.Clear();
            doomed.Clear();
            quitRequested = quitSent = false;
            Time.Reset();
            Random.InitState(0);
            PlayerPrefs.ClearCache();
            UnitySynchronizationContext.main.Clear();
            UnitySynchronizationContext.Install();
            assembliesRun.Clear();
            assembliesSeen = 0;
            RunLoadMethods();
        }

        /// <summary>A GameObject kept out of the scene: it and its children get no messages until Instantiate clones them.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        /// <summary>
        /// An object standing in for one whose asset is not here: it carries what the host adds to it.
        /// With no parent it is a prefab; with one, a child in the parent's hierarchy.
        /// </summary>
        public static GameObject NewPlaceholder(string name, Transform parent)
        {
            GameObject go = parent == null ? NewPrefab(name) : new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.isPlaceholder = true;
            return go;
        }

        /// <summary>
        /// Called with each ScriptableObject made at run time, before it wakes. Here such objects stand in
        /// for asset files, so the host gives their empty asset references blank placeholders.
        /// </summary>
        public static Action<ScriptableObject> onScriptableObjectCreated;

        /// <summary>Called with each component a placeholder takes on, before it wakes.</summary>
        public static Action<Component> onPlaceholderComponent;

        internal static void AddRoot(GameObject go)
        {
            if (assembliesSeen == 0) RunLoadMethods();
            roots.Add(go);
        }

        /// <summary>Active objects of the scene (prefabs left out), each followed by its components.</summary>
        internal static IEnumerable<Object> SceneObjects()
        {
            var stack = new Stack<GameObject>();
            for (int i = roots.Count - 1; i >= 0; i--)
                if (!roots[i].isPrefab) stack.Push(roots[i]);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (go.destroyed || !go.activeSelf) continue;
                yield return go;
                foreach (Component c in go.components.ToArray()) yield return c;
                List<Transform> children = go.transform.children;
                for (int i = children.Count - 1; i >= 0; i--) stack.Push(children[i].owner);
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }

        /// <summary>Calls the parameterless method of that name if the type has one; an exception is logged and the loop goes on.</summary>
        internal static object Send(object target, string message)
        {
            Type type = target.GetType();
            if (!callers.TryGetValue((type, message), out Func<object, object> call))
            {
                MethodInfo method = FindMethod(type, message);
                if (method != null)
                {
                    // Compiled once per type and message: much faster than MethodInfo.Invoke every frame.
                    ParameterExpression p = Expression.Parameter(typeof(object));
                    Expression body = Expression.Call(Expression.Convert(p, method.DeclaringType), method);
                    body = method.ReturnType == typeof(void) ? Expression.Block(body, Expression.Constant(null)) : Expression.Convert(body, typeof(object));
                    call = Expression.Lambda<Func<object, object>>(body, p).Compile();
                }
                callers[(type, message)] = call;
            }
            if (call == null) return null;
            try { return call(target); }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>Only components with a per-frame message are kept in the list the frames go over.</summary>
        static bool HasFrameMessages(Type type) =>
            FindMethod(type, "Start") != null || FindMethod(type, "Update") != null || FindMethod(type, "LateUpdate") != null || FindMethod(type, "OnApplicationQuit") != null;

        static Component[] LiveSnapshot()
        {
            foreach (Component c in live)
                if (!c.enabledSent) c.listed = false;
            live.RemoveAll(c => !c.listed);
            return live.ToArray();
        }

        static void SendToStarted(string message)
        {
            foreach (Component c in LiveSnapshot())
                if (c.enabledSent && c.started) Send(c, message);
        }

        /// <summary>Brings a component in line with its object: Awake once it first lives, then OnEnable or OnDisable as it turns on or off.</summary>
        internal static void Refresh(Component c)
        {
            GameObject go = c.gameObject;
            bool isLive = !c.dying && !c.destroyed && !(go is null) && go.IsLive;
            if (isLive && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                isLive = !c.dying && !c.destroyed && go.IsLive;
            }
            bool on = isLive && (!(c is Behaviour b) || b.enabledValue);
            if (on && !c.enabledSent)
            {
                c.enabledSent = true;
                if (!c.listed && HasFrameMessages(c.GetType()))
                {
                    c.listed = true;
                    live.Add(c);
                }
                Send(c, "OnEnable");
            }
            else if (!on && c.enabledSent)
            {
                c.enabledSent = false;
                Send(c, "OnDisable");
            }
            if (!isLive && c is MonoBehaviour mb && coroutines.Count > 0) StopCoroutines(mb, co => true);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.owner);
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj != null) doomed.Add((obj, Time.exactTime + delay));
        }

        static void DestroyDue()
        {
            var due = doomed.Where(d => Time.Reached(d.time)).ToList();
            doomed.RemoveAll(d => Time.Reached(d.time));
            foreach ((Object obj, double _) in due) DestroyNow(obj);
        }

        /// <summary>OnDisable for all first, then OnDestroy for those that were awake; children go with their parent.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.dying) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Gather(go, all);
                    foreach (GameObject g in all)
                    {
                        g.dying = true;
                        foreach (Component c in g.components) c.dying = true;
                    }
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray()) Refresh(c);
                    foreach (GameObject g in all)
                        foreach (Component c in g.components.ToArray())
                            if (c.awoken) Send(c, "OnDestroy");
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components) Forget(c);
                        g.destroyed = true;
                    }
                    Transform t = go.transform;
                    if (t.parentRef is null) roots.Remove(go);
                    else t.parentRef.children.Remove(t);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead.");
                    break;
                case Component component:
                    component.dying = true;
                    Refresh(component);
                    if (component.awoken) Send(component, "OnDestroy");
                    component.gameObject?.components.Remove(component);
                    Forget(component);
                    break;
                case ScriptableObject _:
                    obj.dying = true;
                    Send(obj, "OnDisable");
                    Send(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children) Gather(child.owner, all);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                CancelInvokes(mb, null);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner) && which(co)) co.done = true;
        }

        /// <summary>Runs the coroutine to its next yield. A yielded IEnumerator runs first, then its caller goes on.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = top.Current;
                co.yieldTime = Time.exactTime;
                co.yieldRealtime = Time.exactUnscaledTime;
                // A WaitForEndOfFrame yielded before this frame's end runs at this frame's end.
                co.yieldFrame = co.waitingOn is WaitForEndOfFrame && inFrame && !inEndOfFrame ? Time.frameCount - 1 : Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.yieldFrame) return false;
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _: return inEndOfFrame;
                case WaitForSeconds s: return !inEndOfFrame && Time.Reached(co.yieldTime + s.seconds);
                case WaitForSecondsRealtime r: return !inEndOfFrame && Time.exactUnscaledTime + 1e-9 >= co.yieldRealtime + r.seconds;
                case Coroutine other: return !inEndOfFrame && other.done;
                default: return !inEndOfFrame;
            }
        }

        /// <summary>A coroutine ends when its MonoBehaviour is destroyed or its object is no longer active.</summary>
        static void ResumeCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.IsLive) co.done = true;
                else if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeatRate) =>
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.exactTime + delay, repeatRate = repeatRate });

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (Invocation inv in invokes)
                if (ReferenceEquals(inv.owner, owner) && (method == null || inv.method == method)) inv.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Any(inv => !inv.cancelled && ReferenceEquals(inv.owner, owner) && (method == null || inv.method == method));

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.cancelled || !Time.Reached(inv.due)) continue;
                if (inv.owner == null)
                {
                    inv.cancelled = true;
                    continue;
                }
                if (inv.repeatRate > 0f) inv.due += inv.repeatRate;
                else inv.cancelled = true;
                if (FindMethod(inv.owner.GetType(), inv.method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                    inv.cancelled = true;
                }
                else Send(inv.owner, inv.method);
            }
            invokes.RemoveAll(inv => inv.cancelled);
        }

        // ---- [RuntimeInitializeOnLoadMethod] ----

        /// <summary>
        /// Calls the marked static methods, by load type, of each loaded assembly that uses the engine: once per start or
        /// Reset (at the first object or frame), and for an assembly loaded later, before the next frame.
        /// </summary>
        static void RunLoadMethods()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length == assembliesSeen) return;
            assembliesSeen = assemblies.Length;
            string engineName = typeof(Object).Assembly.GetName().Name;
            var found = new List<(MethodInfo method, RuntimeInitializeLoadType type)>();
            foreach (Assembly assembly in assemblies)
            {
                if (!assembliesRun.Add(assembly)) continue;
                if (!loadMethods.TryGetValue(assembly, out var marked))
                {
                    marked = new List<(MethodInfo, RuntimeInitializeLoadType)>();
                    if (!assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(n => n.Name == engineName))
                    {
                        Type[] types;
                        try { types = assembly.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                        foreach (Type type in types.Where(t => !t.ContainsGenericParameters))
                            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a) marked.Add((m, a.loadType));
                    }
                    loadMethods[assembly] = marked;
                }
                found.AddRange(marked);
            }
            foreach (var (method, _) in found.OrderBy(f => Array.IndexOf(loadOrder, f.type)))
            {
                try { method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
