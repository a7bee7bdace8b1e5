/*
 * Keeps timers in a static table keyed by a counter that starts at 1, and Update runs the action
 * of each timer whose due time Time.time has reached. Delays and intervals arrive in milliseconds
 * and are stored as seconds, and nothing locks the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 主线程计时器，每帧由Main.Update检查
    /// </summary>
    public static class EventQueue
    {
        /// <summary>
        /// next is the due time in Time.time seconds; an interval of 0 or less marks a one-shot
        /// timer.
        /// </summary>
        private class Timer
        {
            public float next;
            public float interval;
            public Action action;
        }

        private static readonly Dictionary<uint, Timer> _timers = new Dictionary<uint, Timer>();
        private static uint _lastKey;

        /// <summary>
        /// 添加计时器，interval为0时只执行一次
        /// </summary>
        /// <returns>计时器key</returns>
        public static uint AddTimer(int delay, int interval, Action action)
        {
            // For example, AddTimer(500, 1000, a) at Time.time 2.0 gives next 2.5 and interval
            // 1.0.
            _timers[++_lastKey] = new Timer { next = Time.time + delay / 1000f, interval = interval / 1000f, action = action };
            return _lastKey;
        }

        public static void DelTimer(uint key)
        {
            _timers.Remove(key);
        }

        public static void Update()
        {
            float now = Time.time;
            // Iterating a copy lets actions add or delete timers during the pass; a timer added
            // now waits for a later Update.
            foreach (KeyValuePair<uint, Timer> pair in _timers.ToArray())
            {
                Timer timer = pair.Value;
                // Also skips a timer that an earlier action in this same pass deleted.
                if (now < timer.next || !_timers.ContainsKey(pair.Key))
                {
                    continue;
                }
                if (timer.interval > 0)
                {
                    // Counts from this frame's time, so a late frame also pushes later runs back.
                    timer.next = now + timer.interval;
                }
                else
                {
                    // Removed before the action runs, so a DelTimer call from inside the action
                    // does no harm.
                    _timers.Remove(pair.Key);
                }
                timer.action();
            }
        }
    }
}
