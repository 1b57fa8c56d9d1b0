// Stand-in for the Unity engine: MonoBehaviour, its messages (Awake, OnEnable, Start, Update...) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        bool awoken;
        internal bool started;
        bool enabledCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal void OnActivated()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.behaviours.Add(this);
                Send("Awake");
            }
            if (enabled && !enabledCalled && gameObject.activeInHierarchy)
            {
                enabledCalled = true;
                Send("OnEnable");
            }
        }

        internal void OnDeactivated()
        {
            coroutines.Clear();
            if (enabledCalled)
            {
                enabledCalled = false;
                Send("OnDisable");
            }
        }

        internal void OnEnabledChanged()
        {
            if (gameObject == null || !gameObject.activeInHierarchy) return;
            if (enabled) OnActivated();
            else if (enabledCalled)
            {
                enabledCalled = false;
                Send("OnDisable");
            }
        }

        internal void OnDestroyed()
        {
            if (destroyed) return;
            if (enabledCalled)
            {
                enabledCalled = false;
                Send("OnDisable");
            }
            coroutines.Clear();
            if (awoken) Send("OnDestroy");
            EngineLoop.behaviours.Remove(this);
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the message method of this name if the behaviour's class declares one.</summary>
        internal void Send(string message)
        {
            MethodInfo method;
            lock (messages)
            {
                if (!messages.TryGetValue((GetType(), message), out method))
                {
                    for (Type t = GetType(); t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                    {
                        method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    messages[(GetType(), message)] = method;
                }
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(this, null);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when the GameObject is inactive; Unity instead logs an
            // error and starts nothing on an inactive GameObject.
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            if (coroutine.finished) coroutines.Remove(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.finished = true;
            coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.finished) c.Step();
                if (c.finished) coroutines.Remove(c);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        float resumeTime;
        internal bool finished;

        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
        }

        /// <summary>Runs the routine up to its next yield, unless it is still waiting.</summary>
        internal void Step()
        {
            if (Time.time < resumeTime) return;
            while (routines.Count > 0)
            {
                IEnumerator top = routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    return;
                }
                if (!more)
                {
                    routines.Pop();
                    continue;
                }
                object current = top.Current;
                // Any other yielded value, a Coroutine included, just waits one frame here; in
                // Unity, yielding a Coroutine waits until that coroutine has finished.
                if (current is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
                else if (current is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                return;
            }
            finished = true;
        }
    }

    /// <summary>
    /// The stand-in's player loop: what Unity's player does each frame for the live behaviours. The host
    /// (or a test) calls RunFrame once per frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] live = behaviours.ToArray();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    mb.Send("Start");
                }
            }
            // FixedUpdate runs exactly once per frame with the frame's deltaTime; Unity runs it
            // zero or more times per frame on its fixed timestep, with Time.deltaTime reading the
            // fixed step.
            Run(live, "FixedUpdate");
            Run(live, "Update");
            foreach (MonoBehaviour mb in live)
            {
                if (mb.coroutines.Count > 0 && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StepCoroutines();
            }
            Run(live, "LateUpdate");
            foreach (GameObject go in destroyQueue)
            {
                go.transform.SetParent(null, false);
            }
            destroyQueue.Clear();
            Input.EndFrame();
        }

        static void Run(MonoBehaviour[] live, string message)
        {
            foreach (MonoBehaviour mb in live)
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Send(message);
            }
        }

        /// <summary>Forgets every live behaviour, as loading a new scene does.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            destroyQueue.Clear();
            Time.time = 0;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Writable fields that RunFrame advances; in Unity, Time.deltaTime and Time.time are
        /// read-only properties.
        /// </summary>
        public static float deltaTime;
        public static float time;
    }
}
