// Stand-in for Android.OS of Mono.Android: the main thread is one Looper thread that runs posted work
// in time order, with a SynchronizationContext so awaits resume on it, as on a phone.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// (no comment)
    /// </summary>
    public class Bundle
    {
    }

    public sealed class Looper
    {
        readonly object _lock = new object();
        readonly SortedDictionary<(long due, long seq), Action> _queue = new SortedDictionary<(long, long), Action>();
        readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        readonly Thread _thread;
        long _seq;

        Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>
        /// The main looper runs on its own background thread, started when this property is first
        /// read, unlike Android, where it runs on the thread the app process starts on.
        /// </summary>
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => Thread.CurrentThread == MainLooper._thread ? MainLooper : null;

        internal void Post(Action action, long delayMillis)
        {
            lock (_lock)
            {
                _queue.Add((_clock.ElapsedMilliseconds + Math.Max(0, delayMillis), _seq++), action);
                Monitor.Pulse(_lock);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    while (true)
                    {
                        long wait = Timeout.Infinite;
                        if (_queue.Count > 0)
                        {
                            using (var first = _queue.GetEnumerator())
                            {
                                first.MoveNext();
                                wait = first.Current.Key.due - _clock.ElapsedMilliseconds;
                                if (wait <= 0)
                                {
                                    next = first.Current.Value;
                                    _queue.Remove(first.Current.Key);
                                    break;
                                }
                            }
                        }
                        Monitor.Wait(_lock, (int)Math.Min(wait, int.MaxValue));
                    }
                }
                try
                {
                    next();
                }
                catch (System.Exception ex)
                {
                    // Posted work that throws is written to the error output and the loop goes on,
                    // unlike Android, where an uncaught exception on the main thread ends the app.
                    Console.Error.WriteLine($"[main] uncaught exception: {ex}");
                }
            }
        }

        class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (MyLooper() == _looper)
                    d(state);
                else
                    new Handler(_looper).Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper _looper;

        /// <summary>
        /// With no looper on the calling thread this stub falls back to the main looper, unlike
        /// Android, where the parameterless Handler constructor throws on a thread that has not
        /// prepared a looper.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Post(action, delayMillis);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);

        /// <summary>Runs the action on the looper's thread and waits for it, passing on its exception.</summary>
        public void Invoke(Action action)
        {
            if (Looper.MyLooper() == _looper)
            {
                action();
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (System.Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }
    }
}
