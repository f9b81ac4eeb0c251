// Stand-in for the game engine (Unity): objects, components and coroutines, run by a frame loop
// on a background thread (about 60 frames a second) that starts with the first GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Empty body: in Unity this keeps the object alive across scene loads, while here nothing
        /// happens.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
            FrameLoop.Start();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            if (component is MonoBehaviour behaviour)
            {
                FrameLoop.AddBehaviour(behaviour);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step())
            {
                FrameLoop.AddCoroutine(coroutine);
            }
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private DateTime _due;

        internal bool IsDone { get; private set; }

        internal Coroutine(IEnumerator routine)
        {
            _stack.Push(routine);
        }

        // Runs the routine up to its next wait; false once it has ended.
        internal bool Step()
        {
            // Waits on wall-clock UtcNow, whereas Unity's WaitForSeconds counts scaled game time.
            if (_waitFor is WaitForSeconds && DateTime.UtcNow < _due) return true;
            if (_waitFor is AsyncOperation op && !op.isDone) return true;
            if (_waitFor is Coroutine inner && !inner.IsDone) return true;
            _waitFor = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    _stack.Clear();
                    break;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    _due = DateTime.UtcNow.AddSeconds(wait.seconds);
                }
                _waitFor = current;
                return true;
            }
            IsDone = true;
            return false;
        }
    }

    internal static class FrameLoop
    {
        private static readonly object _lock = new object();
        private static readonly List<KeyValuePair<MonoBehaviour, MethodInfo>> _updates = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static Thread _thread;

        internal static void Start()
        {
            lock (_lock)
            {
                if (_thread != null) return;
                _thread = new Thread(Run) { IsBackground = true, Name = "FrameLoop" };
                _thread.Start();
            }
        }

        internal static void AddBehaviour(MonoBehaviour behaviour)
        {
            // Only Update is looked up. Unlike Unity, which also calls Awake, Start and other
            // messages, this stub never calls them.
            MethodInfo update = behaviour.GetType().GetMethod("Update",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (update == null) return;
            lock (_lock)
            {
                _updates.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(behaviour, update));
            }
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            lock (_lock)
            {
                _coroutines.Add(coroutine);
            }
        }

        private static void Run()
        {
            while (true)
            {
                KeyValuePair<MonoBehaviour, MethodInfo>[] updates;
                Coroutine[] coroutines;
                lock (_lock)
                {
                    updates = _updates.ToArray();
                    coroutines = _coroutines.ToArray();
                }
                foreach (var pair in updates)
                {
                    try
                    {
                        pair.Value.Invoke(pair.Key, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.InnerException ?? e);
                    }
                }
                foreach (Coroutine coroutine in coroutines)
                {
                    if (!coroutine.Step())
                    {
                        lock (_lock)
                        {
                            _coroutines.Remove(coroutine);
                        }
                    }
                }
                // Unity paces frames by rendering and vSync; this loop just sleeps a fixed 16 ms
                // after each pass.
                Thread.Sleep(16);
            }
        }
    }
}
