// Stand-in for the main-thread dispatcher script the game uses: actions queued from any thread run in Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static UnityMainThreadDispatcher instance;

        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Gives null when no dispatcher has woken yet in this stub, where the real dispatcher
        /// throws.
        /// </summary>
        public static UnityMainThreadDispatcher Instance() => instance;

        private void Awake()
        {
            instance = this;
        }

        public void Enqueue(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }

        private void Update()
        {
            lock (queue)
            {
                while (queue.Count > 0)
                {
                    queue.Dequeue()();
                }
            }
        }
    }
}
