// Stand-in for the phone's main (UI) thread: a queue of work and timers that the text screen pumps on its thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    internal static class MainQueue
    {
        static readonly object gate = new object();
        static readonly Queue<Action> work = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();

        public static int ThreadId { get; set; } = Thread.CurrentThread.ManagedThreadId;

        static MainContext context = new MainContext();

        public static SynchronizationContext Context => context;

        // Async void work started on the main thread and not finished yet.
        public static bool Busy => Volatile.Read(ref context.Pending) > 0;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == ThreadId;

        public static void Restart()
        {
            lock (gate)
            {
                work.Clear();
                timers.Clear();
            }
            context = new MainContext();
            ThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
            }
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new Timer { Interval = interval, Due = DateTime.UtcNow + interval, Callback = callback });
            }
        }

        // Runs the queued work and the timers that are due; false when there was nothing to run.
        public static bool RunPending()
        {
            var ran = false;
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                while (true)
                {
                    Action next = null;
                    lock (gate)
                    {
                        if (work.Count > 0)
                        {
                            next = work.Dequeue();
                        }
                        else
                        {
                            var now = DateTime.UtcNow;
                            var timer = timers.Find(t => t.Due <= now);
                            if (timer != null)
                            {
                                timers.Remove(timer);
                                next = () =>
                                {
                                    if (timer.Callback())
                                    {
                                        StartTimer(timer.Interval, timer.Callback);
                                    }
                                };
                            }
                        }
                    }
                    if (next == null)
                    {
                        return ran;
                    }
                    ran = true;
                    try
                    {
                        next();
                    }
                    catch (Exception e)
                    {
                        // On a phone an unhandled exception on the main thread ends the app; here
                        // it is printed and the queue goes on.
                        Console.WriteLine("[unhandled exception on the main thread] " + e);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        // Runs an action on the calling thread as the main thread would: awaits inside it come back to the queue.
        public static void RunHere(Action action)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        class Timer
        {
            public TimeSpan Interval;
            public DateTime Due;
            public Func<bool> Callback;
        }

        class MainContext : SynchronizationContext
        {
            public int Pending;

            // Work of an earlier launch's main thread is gone with it.
            public override void Post(SendOrPostCallback d, object state)
            {
                if (this == context)
                {
                    MainQueue.Post(() => d(state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainQueue.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref Pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref Pending);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
