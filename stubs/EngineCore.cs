// Stand-in of the Unity engine: the runtime behind the objects (lifecycle messages, destruction,
// scene loads and the frame loop). Internal: games and hosts see it through the engine's API and EngineHost.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal enum Msg
    {
        Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy,
        /// <summary>
        /// No exit messages are listed, so OnTriggerExit2D and OnCollisionExit2D are never found or
        /// sent through these handlers, while Unity calls them when a contact ends.
        /// </summary>
        OnTriggerEnter2D, OnTriggerStay2D, OnCollisionEnter2D, OnCollisionStay2D,
    }

    /// <summary>A message method of a script type, found by name as the engine does (any access level).</summary>
    internal sealed class Handler
    {
        private static readonly Dictionary<Type, Handler[]> cache = new Dictionary<Type, Handler[]>();
        private static readonly string[] Names = Enum.GetNames(typeof(Msg));

        private readonly MethodInfo method;
        private readonly bool takesArgument;

        private Handler(MethodInfo method)
        {
            this.method = method;
            takesArgument = method.GetParameters().Length == 1;
        }

        internal static Handler[] For(Type type)
        {
            if (cache.TryGetValue(type, out Handler[] handlers)) return handlers;
            handlers = new Handler[Names.Length];
            for (int i = 0; i < Names.Length; i++)
            {
                for (Type t = type; t != null && handlers[i] == null; t = t.BaseType)
                {
                    MethodInfo best = null;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != Names[i] || m.IsGenericMethod || m.GetParameters().Length > 1) continue;
                        if (best == null || m.GetParameters().Length == 1) best = m;
                    }
                    if (best != null) handlers[i] = new Handler(best);
                }
            }
            return cache[type] = handlers;
        }

        internal void Invoke(Object target, object argument)
        {
            try
            {
                // Any message method here that returns an IEnumerator is run as a coroutine, not
                // only Start; Unity reports a script error for an Awake or Update written as a
                // coroutine instead of running it.
                object result = method.Invoke(target, takesArgument ? new[] { argument } : null);
                // A Start written as a coroutine runs as one.
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                EngineCore.ReportError(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
            }
        }
    }

    internal static class EngineCore
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>(); // all but Transforms
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Exception> errors = new List<Exception>();
        private static readonly List<(Object target, double due)> pendingDestroys = new List<(Object, double)>();
        internal static string activeScene = string.Empty;
        internal static string pendingScene;
        internal static int frameCount;
        internal static int fixedStepCount;

        internal static void ReportError(Exception e)
        {
            errors.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        // ---- Messages ----

        internal static void Send(Object target, Msg msg, object argument = null)
        {
            Handler[] handlers = target is Component c ? c.handlers : Handler.For(target.GetType());
            handlers[(int)msg]?.Invoke(target, argument);
        }

        /// <summary>Sends a physics message to every script of the object that has awoken (enabled or not).</summary>
        internal static void SendToScripts(GameObject go, Msg msg, object argument)
        {
            for (int i = 0; i < go.components.Count; i++)
            {
                Component c = go.components[i];
                if (c is MonoBehaviour && c.awoken && !c.destroyed) Send(c, msg, argument);
            }
        }

        // ---- Lifecycle ----

        /// <summary>Active in the hierarchy, not destroyed, and not part of a prefab.</summary>
        internal static bool IsLive(GameObject go)
        {
            if (go == null) return false;
            for (Transform t = go.transform; t != null; t = t.parentT)
            {
                GameObject g = t.gameObject;
                if (!g.activeSelfFlag || g.prefabRoot) return false;
            }
            return true;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            c.handlers = Handler.For(c.GetType());
            go.components.Add(c);
            if (c is Transform) return;
            components.Add(c);
            if (c is Collider2D collider) colliders.Add(collider);
            else if (c is Rigidbody2D body) bodies.Add(body);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.destroyed || type == null) return null;
            if (type == typeof(RectTransform)) return MakeRectTransform(go);
            if (type == typeof(Transform)) return go.transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent: {type} is not a component that can be added.");
                return null;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (needed == typeof(RectTransform)) MakeRectTransform(go);
                    else if (needed != null && needed != type && !needed.IsAbstract && go.GetComponent(needed) == null) AddComponent(go, needed);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(go, component);
            if (IsLive(go)) Wake(component);
            return component;
        }

        /// <summary>Swaps a plain Transform for a RectTransform that keeps its place, parent and children.</summary>
        internal static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.transform is RectTransform existing) return existing;
            Transform old = go.transform;
            var rect = new RectTransform { go = go, handlers = Handler.For(typeof(RectTransform)) };
            rect.CopyFrom(old);
            rect.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rect;
            foreach (Transform child in old.children)
            {
                child.parentT = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            old.parentT = null;
            old.destroyed = true;
            go.components[0] = rect;
            return rect;
        }

        /// <summary>Awake once, then OnEnable if enabled, for a component of a live object.</summary>
        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, Msg.Awake);
            }
            if (!c.destroyed && !c.enableCalled && c.IsEnabledFlag && IsLive(c.go))
            {
                c.enableCalled = true;
                Send(c, Msg.OnEnable);
            }
        }

        private static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Send(c, Msg.OnDisable);
        }

        /// <summary>Wakes the components of a newly live object and of its live children, in hierarchy order.</summary>
        private static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!IsLive(go)) return;
                if (c.go == go && !(c is Transform)) Wake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (IsLive(child.gameObject)) Activate(child.gameObject);
            }
        }

        /// <summary>OnDisable for an object that stopped being live, and its children; their coroutines stop.</summary>
        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            }
            foreach (Transform child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        internal static void LivenessChanged(GameObject go, bool wasLive)
        {
            bool live = IsLive(go);
            if (live && !wasLive) Activate(go);
            else if (!live && wasLive) Deactivate(go);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.destroyed || go.activeSelfFlag == value) return;
            bool wasLive = IsLive(go);
            go.activeSelfFlag = value;
            LivenessChanged(go, wasLive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.destroyed) return;
            if (!b.enabled) Disable(b);
            else if (!b.enableCalled && IsLive(b.go))
            {
                b.enableCalled = true;
                Send(b, Msg.OnEnable);
            }
        }

        internal static void MakePrefab(GameObject go)
        {
            bool wasLive = IsLive(go);
            go.prefabRoot = true;
            LivenessChanged(go, wasLive);
        }

        // ---- Destruction ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target == null) return;
            pendingDestroys.Add((target, Time.now + Math.Max(0f, delay)));
        }

        private static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    DestroyTree(go);
                    break;
                case Transform t:
                    if (!t.destroyed) Debug.LogError("Can't destroy a Transform: destroy its GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    // Other Objects are only marked destroyed here, with no message, while Unity
                    // calls OnDisable and OnDestroy on a destroyed ScriptableObject.
                    target.destroyed = true;
                    break;
            }
        }

        /// <summary>OnDisable, then OnDestroy (where Awake ran), for the object and its children; then they are gone.</summary>
        private static void DestroyTree(GameObject root)
        {
            if (root.destroyed) return;
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.awoken && !c.destroyed) Send(c, Msg.OnDestroy);
                }
            }
            root.transform.parentT?.children.Remove(root.transform);
            root.transform.parentT = null;
            foreach (GameObject go in tree)
            {
                go.destroyed = true;
                foreach (Component c in go.components) Gone(c);
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) CollectTree(child.gameObject, tree);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Disable(c);
            if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            if (c.awoken) Send(c, Msg.OnDestroy);
            c.go.components.Remove(c);
            Gone(c);
        }

        private static void Gone(Component c)
        {
            c.destroyed = true;
            c.enableCalled = false;
            if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            if (c is Collider2D collider) Physics2D.Forget(collider);
        }

        /// <summary>Destroys the due objects, including those destroyed by their OnDestroy.</summary>
        private static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].due > Time.now + 1e-7) continue;
                Object target = pendingDestroys[i].target;
                pendingDestroys.RemoveAt(i);
                DestroyNow(target);
                i = -1;
            }
        }

        private static void DestroyRoots(Predicate<GameObject> which)
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var roots = objects.FindAll(go => !go.destroyed && go.transform.parentT == null && which(go));
                if (roots.Count == 0) return;
                foreach (GameObject go in roots) DestroyTree(go);
            }
        }

        private static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            pendingDestroys.RemoveAll(p => p.target.destroyed);
        }

        // ---- Finding ----

        /// <summary>The scene's objects in creation order: never prefabs, inactive ones only when asked.</summary>
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            for (int i = 0, n = objects.Count; i < n; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed) continue;
                if (includeInactive ? IsPrefabPart(go) : !IsLive(go)) continue;
                yield return go;
            }
        }

        private static bool IsPrefabPart(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parentT)
            {
                if (t.gameObject.prefabRoot) return true;
            }
            return false;
        }

        internal static List<T> FindAll<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in SceneObjects(includeInactive))
            {
                if (go is T self) found.Add(self);
                foreach (Component c in go.components)
                {
                    if (c is T t) found.Add(t);
                }
                if (firstOnly && found.Count > 0) break;
            }
            return found;
        }

        // ---- Frame loop ----

        private static void CallAll(Msg msg)
        {
            for (int i = 0, n = components.Count; i < n; i++)
            {
                Component c = components[i];
                if (c.enableCalled && c.started && !c.destroyed) c.handlers[(int)msg]?.Invoke(c, null);
            }
        }

        /// <summary>Start, once, for each live and enabled component that has not had it.</summary>
        private static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                for (int i = 0, n = components.Count; i < n; i++)
                {
                    Component c = components[i];
                    if (c.started || !c.enableCalled || c.destroyed) continue;
                    c.started = true;
                    any = true;
                    Send(c, Msg.Start);
                }
            }
        }

        private static void RunCoroutines(bool fixedStep)
        {
            for (int i = 0, n = coroutines.Count; i < n; i++)
            {
                Coroutine c = coroutines[i];
                if (!c.done && (fixedStep ? c.ReadyInFixedStep() : c.ReadyInFrame())) c.Step();
            }
        }

        internal static void Frame(float seconds)
        {
            frameCount++;
            Input.BeginFrame();
            Time.BeginFrame(seconds);
            RunStarts();
            while (Time.NextFixedStep())
            {
                fixedStepCount++;
                Time.inFixedStep = true;
                CallAll(Msg.FixedUpdate);
                Physics2D.Step(Time.fixedDeltaTime);
                RunCoroutines(true);
                Time.inFixedStep = false;
            }
            RunStarts();
            CallAll(Msg.Update);
            RunCoroutines(false);
            CallAll(Msg.LateUpdate);
            ProcessDestroys();
            if (pendingScene != null) LoadPendingScene();
            Compact();
            Input.EndFrame();
        }

        private static void LoadPendingScene()
        {
            string sceneName = pendingScene;
            pendingScene = null;
            DestroyRoots(go => !go.keepOnLoad && !go.prefabRoot);
            activeScene = sceneName;
            EngineHost.SceneBuilder?.Invoke(sceneName);
            SceneManagement.SceneManager.RaiseSceneLoaded(sceneName);
        }

        internal static void Reset(string sceneName)
        {
            DestroyRoots(go => true);
            Compact();
            objects.Clear();
            components.Clear();
            colliders.Clear();
            bodies.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            errors.Clear();
            pendingScene = null;
            activeScene = sceneName ?? string.Empty;
            frameCount = fixedStepCount = 0;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            PlayerPrefs.Drop();
        }
    }
}
