// Stand-in for the Unity engine's player loop: Engine (stand-in-only) steps frames and resets the world; World keeps the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Stand-in-only entry: steps frames and resets the world, for the host and the tests.</summary>
    public static class Engine
    {
        /// <summary>Raised once per fixed step, after FixedUpdate (physics, triggers).</summary>
        public static event Action FixedStepped;
        /// <summary>Raised each frame after Update and before coroutines resume (tweens, network dispatch).</summary>
        public static event Action Updated;
        /// <summary>Raised at the end of each frame, after LateUpdate.</summary>
        public static event Action FrameEnded;
        /// <summary>Raised by Reset, so each subsystem clears its own state.</summary>
        public static event Action WorldReset;

        static float _fixedAccumulator;

        /// <summary>Runs one frame of deltaTime seconds (unscaled).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            World.RunPendingStarts();

            _fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                World.Broadcast("FixedUpdate");
                FixedStepped?.Invoke();
                Coroutines.ResumeFixed();
                Time.EndFixedStep();
            }

            World.RunPendingStarts();
            World.Broadcast("Update");
            Updated?.Invoke();
            Invokes.Run();
            Coroutines.ResumeFrame();
            World.Broadcast("LateUpdate");

            Coroutines.ResumeEndOfFrame();
            FrameEnded?.Invoke();
            World.RunDestroys();
            SceneManager.RunPendingLoad();
            Input.EndFrame();
        }

        /// <summary>Destroys everything without messages, resets time, scene, input and registries, then raises WorldReset.</summary>
        public static void Reset()
        {
            World.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            _fixedAccumulator = 0f;
            Time.Reset();
            Random.Reset();
            Input.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            WorldReset?.Invoke();
        }
    }

    /// <summary>The live objects of the one global world.</summary>
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Component> PendingStart = new List<Component>();
        internal static readonly List<KeyValuePair<Object, float>> DestroyQueue = new List<KeyValuePair<Object, float>>();
        static int _nextId = 1;

        internal static int NextId() { return _nextId++; }

        internal static void Add(GameObject go) { Objects.Add(go); }

        internal static void Add(Component c)
        {
            Components.Add(c);
            PendingStart.Add(c);
        }

        internal static void Remove(GameObject go) { Objects.Remove(go); }

        internal static void Remove(Component c)
        {
            Components.Remove(c);
            PendingStart.Remove(c);
        }

        internal static void Clear()
        {
            foreach (var go in Objects) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
            Objects.Clear();
            Components.Clear();
            PendingStart.Clear();
            DestroyQueue.Clear();
        }

        internal static void RunPendingStarts()
        {
            if (PendingStart.Count == 0) return;
            foreach (var c in PendingStart.ToArray())
            {
                if (c.m_destroyed) { PendingStart.Remove(c); continue; }
                if (!c.m_awoken || !c.IsRunning) continue;
                PendingStart.Remove(c);
                c.m_started = true;
                Messages.Send(c, "Start");
            }
        }

        /// <summary>Sends a per-frame message to every started, active and enabled component.</summary>
        internal static void Broadcast(string message)
        {
            foreach (var c in Components.ToArray())
            {
                if (c.m_destroyed || !c.m_started || !c.IsRunning) continue;
                Messages.Send(c, message);
            }
        }

        internal static void RunDestroys()
        {
            if (DestroyQueue.Count == 0) return;
            float now = Time.time;
            foreach (var entry in DestroyQueue.ToArray())
            {
                if (entry.Value > now) continue;
                DestroyQueue.Remove(entry);
                Object.DestroyNow(entry.Key);
            }
        }

        /// <summary>Awake and OnEnable for the components of a GameObject that has just become active in the hierarchy, then its children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !go.activeInHierarchy) return;
                if (!c.m_awoken)
                {
                    c.m_awoken = true;
                    Messages.Send(c, "Awake");
                }
                if (!c.m_destroyed && go.activeInHierarchy && c.IsEnabledSelf && !c.m_enabledCalled)
                {
                    c.m_enabledCalled = true;
                    Messages.Send(c, "OnEnable");
                }
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (!child.m_destroyed && child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        /// <summary>OnDisable for the components of a GameObject that has just become inactive in the hierarchy, then its children; stops its coroutines.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                if (c.m_enabledCalled)
                {
                    c.m_enabledCalled = false;
                    Messages.Send(c, "OnDisable");
                }
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (!child.m_destroyed && child.gameObject.m_activeSelf) Deactivate(child.gameObject);
        }
    }

    /// <summary>Unity's messages by name through reflection (public or private, anywhere in the class hierarchy), cached per type.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> Cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Every method of that name with at most one parameter, most derived first.</summary>
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                            && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() && SameParameters(x, m)))
                            list.Add(m);
                found = list.ToArray();
                Cache[(type, name)] = found;
                return found;
            }
        }

        static bool SameParameters(MethodInfo a, MethodInfo b)
        {
            var pa = a.GetParameters(); var pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
            return true;
        }

        /// <summary>Picks the method that takes the argument (or none); null if there is none.</summary>
        internal static MethodInfo Pick(Type type, string name, object arg, bool hasArg)
        {
            MethodInfo noParam = null;
            foreach (var m in Find(type, name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) { if (noParam == null) noParam = m; continue; }
                if (!hasArg) continue;
                var pt = ps[0].ParameterType;
                if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg)) return m;
                if (arg != null && pt.IsEnum && arg is int) return m;
            }
            return noParam;
        }

        static readonly Dictionary<(Type, string), MethodInfo> NoArgCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Sends a parameterless message; returns whether there was a receiver.</summary>
        internal static bool Send(object target, string name)
        {
            var key = (target.GetType(), name);
            MethodInfo m;
            lock (NoArgCache)
                if (!NoArgCache.TryGetValue(key, out m)) NoArgCache[key] = m = Pick(key.Item1, name, null, false);
            if (m == null) return false;
            Call(target, m, null);
            return true;
        }

        internal static bool Send(object target, string name, object arg, bool hasArg)
        {
            var m = Pick(target.GetType(), name, arg, hasArg);
            if (m == null) return false;
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                var pt = m.GetParameters()[0].ParameterType;
                args = new[] { arg != null && pt.IsEnum && !pt.IsInstanceOfType(arg) ? Enum.ToObject(pt, arg) : arg };
            }
            Call(target, m, args);
            return true;
        }

        /// <summary>Calls a message; a returned IEnumerator starts as a coroutine; an exception is logged, as Unity does.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            object result;
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            if (result is IEnumerator routine && target is MonoBehaviour mb) return mb.StartCoroutine(routine);
            return result;
        }
    }
}
