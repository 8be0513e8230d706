// Stand-in for the phone's main thread (console platform): one UI thread with its synchronization context, and the watch for settled work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Console
{
    // The single UI thread: every command, async continuation and Device call runs on it, one at a time.
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
        readonly Thread thread;
        int running, operations;
        long lastActivity = Environment.TickCount64;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        // Called with exceptions that escape work on the UI thread (e.g. from async void handlers).
        public Action<Exception> Error { get; set; }

        public bool IsCurrent => Thread.CurrentThread == thread;

        // Nothing queued and nothing running.
        public bool IsIdle => queue.Count == 0 && Volatile.Read(ref running) == 0;

        // Async void methods started on the UI thread and not finished yet.
        public int Operations => Volatile.Read(ref operations);

        public long LastActivity => Interlocked.Read(ref lastActivity);

        public override void Post(SendOrPostCallback d, object state)
        {
            Touch();
            // Once Dispose has completed adding, posted callbacks are dropped without running,
            // whereas the base SynchronizationContext.Post queues every callback to the thread
            // pool.
            if (!queue.IsAddingCompleted) queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override void OperationStarted() { Interlocked.Increment(ref operations); Touch(); }

        public override void OperationCompleted() { Interlocked.Decrement(ref operations); Touch(); }

        /// <summary>
        /// Returns this same instance, unlike the base SynchronizationContext.CreateCopy, which
        /// returns a new plain context, so every copy still posts to the one UI thread.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action action) => Send(_ => action(), null);

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Send(_ => result = func(), null);
            return result;
        }

        void Touch() => Interlocked.Exchange(ref lastActivity, Environment.TickCount64);

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref running, 1);
                try { item.Key(item.Value); }
                catch (Exception e) { Error?.Invoke(e); }
                finally { Volatile.Write(ref running, 0); Touch(); }
            }
        }

        public void Dispose() => queue.CompleteAdding();
    }

    // Counts the HTTP requests in flight in this process (every HttpClient reports to the same diagnostic listener).
    public static class HttpWatch
    {
        static int pending;
        static long lastActivity;
        static IDisposable subscription;

        public static int Pending => Volatile.Read(ref pending);

        public static long LastActivity => Interlocked.Read(ref lastActivity);

        public static void Start()
        {
            if (subscription != null) return;
            subscription = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), (name, a, b) => true);
            }));
        }

        static void OnEvent(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref pending);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref pending);
            Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
