// Stand-in for Unity (stubs/): EngineHost internals: object registry, waking (Awake/OnEnable/OnDisable),
// the frame loop, end-of-frame destruction and message dispatch by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static bool building = true;
        internal static readonly List<GameObject> allGameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        /// <summary>Sends OnApplicationQuit to every live MonoBehaviour, as Unity does when play stops.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in LiveBehaviours()) SendMessageTo(mb, "OnApplicationQuit", null);
        }

        // ---- registry ----

        internal static void CollectSubtree(Transform t, List<Component> into)
        {
            into.AddRange(t.gameObjectRef.components);
            foreach (Transform c in t.children.ToArray()) CollectSubtree(c, into);
        }

        static void CollectObjects(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObjectRef);
            foreach (Transform c in t.children) CollectObjects(c, into);
        }

        internal static IEnumerable<T> FindLive<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in allGameObjects.ToArray())
            {
                if (go.destroyed || go.IsAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && c is T t) yield return t;
            }
            foreach (ScriptableObject so in scriptableObjects.ToArray())
                if (!so.destroyed && so is T t) yield return t;
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in allGameObjects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            }
            SortByExecutionOrder(list);
            return list;
        }

        // ---- waking ----

        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        internal static int ExecutionOrder(Type t)
        {
            if (!executionOrders.TryGetValue(t, out int order))
            {
                order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                executionOrders[t] = order;
            }
            return order;
        }

        static void SortByExecutionOrder<T>(List<T> list) where T : Component
        {
            list.Sort((a, b) =>
            {
                // Types with the same execution order fall back to instanceId, so the order
                // repeats from run to run; Unity does not specify the order among equal values.
                int c = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
                return c != 0 ? c : a.instanceId.CompareTo(b.instanceId);
            });
        }

        /// <summary>Brings the components under root in line with their objects' state: OnDisable for those
        /// turned off, then Awake/OnEnable for those turned on.</summary>
        internal static void Refresh(GameObject root)
        {
            if (root == null || root.destroyed) return;
            List<Component> comps = new List<Component>();
            CollectSubtree(root.transformComponent, comps);
            foreach (Component c in comps)
            {
                if (c.destroyed) continue;
                bool live = c.gameObjectRef.IsLive;
                if (!live && c is MonoBehaviour m) m.StopAllCoroutines();
                if (c is Behaviour b && b.onEnableCalled && (!live || !b.enabledFlag))
                {
                    b.onEnableCalled = false;
                    SendMessageTo(b, "OnDisable", null);
                }
            }
            Wake(comps);
        }

        internal static void Wake(List<Component> comps)
        {
            // In building mode nothing wakes, so Awake and OnEnable wait for LoadScene; in a
            // playing Unity scene, a component added to an active object gets Awake at once.
            if (building) return;
            List<Component> todo = new List<Component>();
            foreach (Component c in comps)
                if (!c.destroyed && c.gameObjectRef.IsLive &&
                    (!c.awoken || (c is Behaviour b && b.enabledFlag && !b.onEnableCalled)))
                    todo.Add(c);
            SortByExecutionOrder(todo);
            foreach (Component c in todo)
            {
                if (c.destroyed || !c.gameObjectRef.IsLive) continue;
                if (!c.awoken)
                {
                    c.awoken = true;
                    SendMessageTo(c, "Awake", null);
                }
                if (c is Behaviour b && !b.destroyed && b.enabledFlag && !b.onEnableCalled && b.gameObjectRef.IsLive)
                {
                    b.onEnableCalled = true;
                    SendMessageTo(b, "OnEnable", null);
                }
            }
        }

        // ---- frame ----

        static void RunFrame()
        {
            int frame = Time.frameCount;
            List<MonoBehaviour> list = LiveBehaviours();
            foreach (MonoBehaviour mb in list)
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    SendMessageTo(mb, "Start", null);
                }
            foreach (MonoBehaviour mb in list)
                if (mb.started && mb.isActiveAndEnabled) SendMessageTo(mb, "Update", null);
            foreach (MonoBehaviour mb in LiveBehaviours())
                foreach (Coroutine co in mb.coroutines.ToArray())
                    if (co.lastStepFrame != frame && co.Ready && mb.gameObjectRef.IsLive) co.Step();
            foreach (MonoBehaviour mb in list)
                if (mb.started && mb.isActiveAndEnabled) SendMessageTo(mb, "LateUpdate", null);
            // Physics is stepped here, after LateUpdate, with the frame's deltaTime; in Unity the
            // fixed-timestep physics step and its callbacks come before Update.
            Physics2D.Step(Time.deltaTime);
            FlushDestroys();
            UI.LayoutRebuilder.RebuildAll();
            Input.EndFrame();
        }

        static void FlushDestroys()
        {
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    o.destroyPending = false;
                    if (!o.destroyed) o.DestroyNow();
                }
            }
        }

        // ---- destruction ----

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            List<Component> comps = new List<Component>();
            CollectSubtree(go.transformComponent, comps);
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                if (c is Behaviour b && b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    SendMessageTo(b, "OnDisable", null);
                }
            }
            foreach (Component c in comps)
                if (c.awoken && !c.destroyed) SendMessageTo(c, "OnDestroy", null);
            List<GameObject> objects = new List<GameObject>();
            CollectObjects(go.transformComponent, objects);
            foreach (Component c in comps) c.destroyed = true;
            foreach (GameObject o in objects)
            {
                o.destroyed = true;
                allGameObjects.Remove(o);
            }
            go.transformComponent.parentTransform?.children.Remove(go.transformComponent);
            go.transformComponent.parentTransform = null;
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            if (c is Behaviour b && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                SendMessageTo(b, "OnDisable", null);
            }
            if (c.awoken) SendMessageTo(c, "OnDestroy", null);
            c.destroyed = true;
            c.gameObjectRef?.components.Remove(c);
        }

        static void DestroyQuietly(GameObject go) => DestroyGameObject(go);

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            messageCache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message method by name (private and inherited too); exceptions are logged as Unity does.</summary>
        internal static void SendMessageTo(Object target, string name, object arg)
        {
            if (!(target is MonoBehaviour) && !(target is ScriptableObject)) return;
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return;
            object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine(e);
        }
    }
}
