/*
 * A lazily created engine object that survives scene loads and runs work on the engine's thread
 * for code on other threads. RunOnMainThread queues an action under a lock, and Update empties the
 * queue each frame. RunDelay runs an action after a delay through a coroutine, so it has to be
 * called from the engine's thread, like any StartCoroutine call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CYRARIX
{
    /// <summary>
    /// The SDK's one engine object: coroutines, delays, and work handed to the engine's main thread.
    /// </summary>
    public class FNPCGlobalBehaviour : MonoBehaviour
    {
        private static readonly object _lock = new object();
        private static FNPCGlobalBehaviour _instance;
        private readonly Queue<Action> _mainThreadActions = new Queue<Action>();

        public static FNPCGlobalBehaviour Instance
        {
            get
            {
                lock (_lock)
                {
                    // The engine's overloaded == treats a destroyed object as null, so a destroyed
                    // instance is also replaced with a new object.
                    if (_instance == null)
                    {
                        var go = new GameObject("FNPCGlobalBehaviour");
                        // Keeps the object across scene changes so that queued actions and running
                        // coroutines are not lost.
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<FNPCGlobalBehaviour>();
                    }
                    return _instance;
                }
            }
        }

        public void Init()
        {
            FNPCLog.Log("FNPCGlobalBehaviour init: " + name);
        }

        public void RunDelay(float seconds, Action action)
        {
            StartCoroutine(CoRunDelay(seconds, action));
        }

        private IEnumerator CoRunDelay(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action?.Invoke();
        }

        public void RunOnMainThread(Action action)
        {
            lock (_mainThreadActions)
            {
                _mainThreadActions.Enqueue(action);
            }
        }

        private void Update()
        {
            // Runs every queued action in one frame, including actions queued while the queue is
            // being emptied. The lock is released before each action runs, so an action can queue
            // more work. An action that throws is logged, and the rest still run.
            while (true)
            {
                Action action;
                lock (_mainThreadActions)
                {
                    if (_mainThreadActions.Count == 0)
                    {
                        return;
                    }
                    action = _mainThreadActions.Dequeue();
                }
                try
                {
                    action?.Invoke();
                }
                catch (Exception e)
                {
                    FNPCLog.Error("RunOnMainThread error: " + e);
                }
            }
        }
    }
}
