// Stand-in device (not part of Android): the UI thread's queue, pumped by the host.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Host
{
    public static class MainThread
    {
        private static readonly List<(DateTime due, Action action)> queue = new List<(DateTime, Action)>();

        /// <summary>The UI thread; the host sets it to the thread that pumps the queue.</summary>
        public static Thread Thread { get; set; }

        public static bool IsCurrent => Thread == null || Thread == Thread.CurrentThread;

        public static void Post(Action action, long delayMillis = 0)
        {
            lock (queue)
            {
                DateTime due = DateTime.UtcNow.AddMilliseconds(delayMillis);
                int i = queue.FindLastIndex(e => e.due <= due) + 1;
                queue.Insert(i, (due, action));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Drops every queued action: a device that boots starts with an empty UI queue.</summary>
        public static void Clear()
        {
            lock (queue)
                queue.Clear();
        }

        /// <summary>Runs the first action that is due, waiting up to <paramref name="wait"/> for one; false if none ran.</summary>
        public static bool RunNext(TimeSpan wait)
        {
            Action action;
            lock (queue)
            {
                DateTime end = DateTime.UtcNow + wait;
                while (queue.Count == 0 || queue[0].due > DateTime.UtcNow)
                {
                    DateTime until = queue.Count == 0 || queue[0].due > end ? end : queue[0].due;
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero && until == end)
                        return false;
                    Monitor.Wait(queue, left > TimeSpan.Zero ? left : TimeSpan.Zero);
                }
                action = queue[0].action;
                queue.RemoveAt(0);
            }
            action();
            return true;
        }
    }
}
