// Engine control for the headless Unity stand-in (not Unity API): the frame loop, lifecycle dispatch, registry and Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class StubRuntime
    {
        private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_MethodCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Lazy<Action> s_InputEndFrame = new Lazy<Action>(() => FindStaticHook("UnityEngine.InputSystem.StubInput", "EndFrame"));
        private static readonly Lazy<Action> s_InputReset = new Lazy<Action>(() => FindStaticHook("UnityEngine.InputSystem.StubInput", "Reset"));
        private static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();
        private static readonly StubSynchronizationContext s_Context = new StubSynchronizationContext();
        private static readonly Stopwatch s_Wall = Stopwatch.StartNew();
        private static double s_LastStepWall;
        private static int s_NextOrder;
        private static long s_FrameIndex;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Next;
            public float Repeat;
        }

        /// <summary>Seconds of game time one Step advances (default 1/60).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Messages logged through Debug.Log* since the last Reset (type and text; at most the last 10000).</summary>
        public static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

        internal static void RecordLog(LogType type, string text)
        {
            lock (Logs)
            {
                if (Logs.Count >= 10000)
                {
                    Logs.RemoveRange(0, 1000);
                }
                Logs.Add(new KeyValuePair<LogType, string>(type, text));
            }
        }

        /// <summary>Raised by Reset after every object is destroyed (and after StubInput.Reset()), so other stub parts clear their statics.</summary>
        public static event Action OnReset;

        /// <summary>Number of Steps run since the last Reset.</summary>
        public static long FrameIndex
        {
            get { return s_FrameIndex; }
        }

        /// <summary>Installs the main-loop SynchronizationContext on the calling thread.</summary>
        public static void EnsureInstalled()
        {
            if (!ReferenceEquals(SynchronizationContext.Current, s_Context))
            {
                SynchronizationContext.SetSynchronizationContext(s_Context);
                s_Context.MainThread = Thread.CurrentThread;
            }
        }

        // ------------------------------------------------------------------ frame loop

        /// <summary>Runs one frame: Time advance (frameCount, time, deltaTime), pending Start calls, Update,
        /// the SynchronizationContext queue (async continuations), Invoke timers, coroutines, Start for objects made this
        /// frame, LateUpdate, WaitForEndOfFrame coroutines, Destroy at end of frame, StubInput.EndFrame.
        /// While async void methods are pending, it waits so frames do not outrun real time
        /// (lets `await Task.Delay(ms)` finish after about ms of game time).</summary>
        public static void Step()
        {
            EnsureInstalled();
            s_FrameIndex++;
            // Game time moves by a fixed FrameTime each Step, whereas Unity's deltaTime follows
            // elapsed real time.
            Time.BeginFrame(FrameTime);

            if (s_Context.Outstanding > 0)
            {
                double target = s_LastStepWall + FrameTime;
                double now = s_Wall.Elapsed.TotalSeconds;
                if (now < target && s_Context.QueueCount == 0)
                {
                    s_Context.WaitForWork(TimeSpan.FromSeconds(target - now));
                }
            }
            s_LastStepWall = s_Wall.Elapsed.TotalSeconds;

            RunPendingStarts();
            // Step sends only Update and LateUpdate to behaviours and has no FixedUpdate pass,
            // which Unity runs on its own fixed timestep.
            CallOnRunning("Update");
            s_Context.Pump();
            RunInvokes();
            CoroutineScheduler.RunUpdatePass(s_FrameIndex);
            RunPendingStarts();
            CallOnRunning("LateUpdate");
            CoroutineScheduler.RunEndOfFramePass(s_FrameIndex);
            // Objects destroyed this frame are removed only after the WaitForEndOfFrame pass,
            // whereas Unity removes them before rendering, so end-of-frame coroutines there no
            // longer see them.
            ProcessDestroys();
            s_InputEndFrame.Value?.Invoke();
        }

        // The input stand-in (stubs/Unity/Misc) is driven through its static EndFrame/Reset, looked up by name.
        private static Action FindStaticHook(string typeName, string methodName)
        {
            Type t = typeof(StubRuntime).Assembly.GetType(typeName);
            MethodInfo m = t == null ? null : t.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), m);
        }

        /// <summary>Destroys every object and clears the engine's statics (time, PlayerPrefs, logs, pending work).</summary>
        public static void Reset()
        {
            EnsureInstalled();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    try
                    {
                        DestroyGameObject(go);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            CoroutineScheduler.Clear();
            s_Context.Clear();
            s_FrameIndex = 0;
            QuitRequested = false;
            Time.ResetTime();
            PlayerPrefs.ClearAll();
            Screen.ResetDefaults();
            Application.ResetState();
            Random.InitState(0);
            try
            {
                s_InputReset.Value?.Invoke();
                OnReset?.Invoke();
            }
            finally
            {
                lock (Logs)
                {
                    Logs.Clear();
                }
            }
        }

        // ------------------------------------------------------------------ registry

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (wantGo)
                {
                    result.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result;
        }

        // ------------------------------------------------------------------ components & lifecycle

        internal static Component AddComponent(GameObject go, Type type)
        {
            EnsureInstalled();
            if (type == null)
            {
                throw new ArgumentNullException("componentType");
            }
            if (go.m_Destroyed)
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type.FullName);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                Component existing = go.GetComponent(type);
                if (existing != null)
                {
                    return existing;
                }
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
                    {
                        AddComponent(go, t);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            SerializationDefaults.Fill(c);
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                RegisterBehaviour(b);
                if (go.activeInHierarchy)
                {
                    RefreshBehaviour(b);
                }
            }
            return c;
        }

        internal static void RegisterBehaviour(Behaviour b)
        {
            b.m_Order = s_NextOrder++;
            int order = ExecutionOrder(b.GetType());
            int index = s_Behaviours.Count;
            // Behaviours with equal execution order keep their registration order here, while
            // Unity leaves their relative order undefined.
            while (index > 0 && ExecutionOrder(s_Behaviours[index - 1].GetType()) > order)
            {
                index--;
            }
            s_Behaviours.Insert(index, b);
        }

        private static int ExecutionOrder(Type t)
        {
            int order;
            if (!s_ExecutionOrder.TryGetValue(t, out order))
            {
                DefaultExecutionOrder attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                order = attr == null ? 0 : attr.order;
                s_ExecutionOrder[t] = order;
            }
            return order;
        }

        // Brings every Behaviour under go in line with its active state (Awake, OnEnable, OnDisable).
        internal static void RefreshHierarchy(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            CollectSubtree(go, list);
            foreach (GameObject g in list)
            {
                if (g.m_Destroyed)
                {
                    continue;
                }
                foreach (Component c in g.m_Components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null)
                    {
                        RefreshBehaviour(b);
                    }
                }
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                CollectSubtree(child.m_GameObject, list);
            }
        }

        internal static void RefreshBehaviour(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || b.m_GameObject.m_Destroyed)
            {
                return;
            }
            GameObject go = b.m_GameObject;
            if (!b.m_Awoken && go.activeInHierarchy)
            {
                b.m_Awoken = true;
                CallMessage(b, "Awake");
                if (b.m_Destroyed)
                {
                    return;
                }
            }
            bool active = go.activeInHierarchy;
            bool shouldEnable = active && b.m_Enabled && b.m_Awoken;
            if (shouldEnable && !b.m_EnabledState)
            {
                b.m_EnabledState = true;
                if (!b.m_Started)
                {
                    s_PendingStart.Add(b);
                }
                CallMessage(b, "OnEnable");
            }
            else if (!shouldEnable && b.m_EnabledState)
            {
                b.m_EnabledState = false;
                CallMessage(b, "OnDisable");
                if (!go.activeInHierarchy && b is MonoBehaviour mb)
                {
                    CoroutineScheduler.StopWhere(co => co.m_Owner == mb);
                }
            }
        }

        private static void RunPendingStarts()
        {
            int guard = 0;
            while (s_PendingStart.Count > 0 && guard++ < 100)
            {
                Behaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.m_Destroyed || b.m_Started || !b.m_EnabledState)
                    {
                        continue;
                    }
                    b.m_Started = true;
                    object result = CallMessage(b, "Start");
                    if (result is IEnumerator routine && b is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        // As Unity does, a behaviour enabled during the pass gets its first call in the next frame.
        private static void CallOnRunning(string message)
        {
            foreach (Behaviour b in s_Behaviours.Where(x => x.m_EnabledState && x.m_Started).ToArray())
            {
                if (b.m_EnabledState && !b.m_Destroyed)
                {
                    MethodInfo m = FindLifecycleMethod(b.GetType(), message);
                    if (m != null)
                    {
                        Invoke(b, m, null);
                    }
                }
            }
        }

        internal static object CallMessage(Object c, string message)
        {
            MethodInfo m = FindLifecycleMethod(c.GetType(), message);
            if (m == null)
            {
                return null;
            }
            return Invoke(c, m, null);
        }

        private static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Logs an exception from game code as Unity does.</summary>
        public static void ReportException(Exception e)
        {
            Debug.LogException(e);
        }

        internal static MethodInfo FindLifecycleMethod(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo m;
            if (s_MethodCache.TryGetValue(key, out m))
            {
                return m;
            }
            m = null;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo found = t.GetMethods(MessageFlags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                if (found != null)
                {
                    m = found;
                    break;
                }
            }
            s_MethodCache[key] = m;
            return m;
        }

        // Finds the method SendMessage / StartCoroutine(string) / Invoke would call: 0 or 1 parameter, any visibility, inherited.
        internal static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            MethodInfo zero = null;
            MethodInfo one = null;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo x in t.GetMethods(MessageFlags))
                {
                    if (x.Name != name || x.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = x.GetParameters();
                    if (ps.Length == 0 && zero == null)
                    {
                        zero = x;
                    }
                    else if (ps.Length == 1 && one == null)
                    {
                        Type pt = ps[0].ParameterType;
                        if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
                        {
                            one = x;
                        }
                    }
                }
                if (zero != null || one != null)
                {
                    break;
                }
            }
            if (value != null)
            {
                return one ?? zero;
            }
            return zero ?? one;
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            if (go == null || go.m_Destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo m = FindMessageMethod(c.GetType(), methodName, value);
                if (m == null)
                {
                    continue;
                }
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
                object result = Invoke(c, m, args);
                if (result is IEnumerator routine && !c.m_Destroyed)
                {
                    ((MonoBehaviour)c).StartCoroutine(routine);
                }
            }
            return received;
        }

        // ------------------------------------------------------------------ Invoke timers

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            if (FindMessageMethod(target.GetType(), method, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Next = Time.time + Math.Max(0f, delay), Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(e => e.Target == target && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e))
                {
                    continue;
                }
                if (e.Target.m_Destroyed)
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (Time.time < e.Next || !e.Target.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Next += e.Repeat;
                }
                else
                {
                    s_Invokes.Remove(e);
                }
                MethodInfo m = FindMessageMethod(e.Target.GetType(), e.Method, null);
                if (m != null)
                {
                    object[] args = m.GetParameters().Length == 0 ? null : new object[] { null };
                    Invoke(e.Target, m, args);
                }
            }
        }

        // ------------------------------------------------------------------ destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f)
            {
                if (obj.m_DestroyPending)
                {
                    return;
                }
                obj.m_DestroyPending = true;
            }
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroys()
        {
            if (s_PendingDestroy.Count == 0)
            {
                return;
            }
            float now = Time.time;
            KeyValuePair<Object, float>[] due = s_PendingDestroy.Where(p => p.Value <= now).ToArray();
            s_PendingDestroy.RemoveAll(p => p.Value <= now);
            foreach (KeyValuePair<Object, float> p in due)
            {
                if (!p.Key.m_Destroyed)
                {
                    DestroyNow(p.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                DestroyComponent(c, true);
                if (c.m_GameObject != null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c, bool callDisable)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                if (callDisable && b.m_EnabledState)
                {
                    b.m_EnabledState = false;
                    CallMessage(b, "OnDisable");
                }
                MonoBehaviour mb = b as MonoBehaviour;
                if (mb != null)
                {
                    CoroutineScheduler.StopWhere(co => co.m_Owner == mb);
                    s_Invokes.RemoveAll(e => e.Target == mb);
                }
                if (b.m_Awoken)
                {
                    CallMessage(b, "OnDestroy");
                }
                s_Behaviours.Remove(b);
                s_PendingStart.Remove(b);
            }
            c.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            CollectSubtree(go, list);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.m_EnabledState && !b.m_Destroyed)
                    {
                        b.m_EnabledState = false;
                        CallMessage(b, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    DestroyComponent(c, false);
                }
            }
            Transform parent = go.transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.transform);
            }
            foreach (GameObject g in list)
            {
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
            }
        }
    }
}
