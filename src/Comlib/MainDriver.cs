/*
 * Collects actions from any thread in a concurrent queue, and Update runs them in arrival order on
 * the thread that calls it.
 */
using System;
using System.Collections.Concurrent;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 把任意线程的调用转到主线程，每帧由Main.Update执行
    /// </summary>
    public class MainDriver
    {
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        public void Invoke(Action action)
        {
            _actions.Enqueue(action);
        }

        public void Update()
        {
            Action action;
            // Actions queued during the loop, even by a running action, run in this same pass; a
            // throwing action leaves the rest for the next Update.
            while (_actions.TryDequeue(out action))
            {
                action();
            }
        }
    }
}
