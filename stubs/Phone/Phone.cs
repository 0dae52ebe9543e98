// Stand-in for the phone itself, under every other stand-in (no library of its own on a real device):
// the main thread with its queue, the screen on which dialogs, toasts and opened links show as one line,
// and the folder that holds the device's storage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StandIn
{
    public static class Phone
    {
        static PhoneContext context;
        static int httpInFlight;

        // The user in front of the screen: gets each line (alert:, toast:, sheet:, prompt:, open:, email:, share:)
        // and, where the app waits for an answer, gives it (a button's text or the typed text).
        public static Func<string, bool, string> Screen = (line, asks) => null;

        public static void Show(string line) => Screen(line, false);

        public static string Ask(string line) => Screen(line, true);

        // Device storage: preferences, files, caches.
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "evdevio-phone");

        // What the device's settings say: the app's version (its manifest), and whether the user lets it notify.
        public static string AppVersion { get; set; } = "1.0.0";

        public static bool NotificationsEnabled { get; set; } = true;

        // The app's process starts: stand-ins that keep state for the process start anew.
        public static event Action Starting;

        // Makes the calling thread the phone's main thread (what Forms.Init does at the activity's start).
        public static void Start()
        {
            Starting?.Invoke();
            Directory.CreateDirectory(DataFolder);
            context = new PhoneContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(context);
            HttpWatch.Start();
        }

        public static void Post(Action action)
        {
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        // A timer's tick: it runs on the main thread but does not keep the app from being idle.
        public static void PostTick(Action action)
        {
            if (context == null)
                action();
            else
                context.Queue.Add(new Tick(action).Run);
        }

        sealed class Tick
        {
            readonly Action action;
            public Tick(Action action) => this.action = action;
            public void Run() => action();
        }

        public static void BeginWork() => context?.OperationStarted();

        public static void EndWork() => context?.OperationCompleted();

        // Runs the main thread until nothing is queued and no work of the app is still running (timers aside).
        public static void RunUntilIdle(int maxSeconds = 120)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quietSince = DateTime.MaxValue;
            while (DateTime.UtcNow < end)
            {
                if (context.Queue.TryTake(out var work, 10))
                {
                    work();
                    if (!(work.Target is Tick))
                        quietSince = DateTime.MaxValue;
                    continue;
                }
                if (context.Pending > 0 || Volatile.Read(ref httpInFlight) > 0)
                {
                    quietSince = DateTime.MaxValue;
                    continue;
                }
                if (quietSince == DateTime.MaxValue)
                    quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(150))
                    return;
            }
        }

        sealed class PhoneContext : SynchronizationContext
        {
            public readonly Thread Thread;
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            int pending;

            public PhoneContext(Thread thread) => Thread = thread;

            public int Pending => Volatile.Read(ref pending);

            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread)
                    d(state);
                else
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        Queue.Add(() => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref pending);

            public override void OperationCompleted() => Interlocked.Decrement(ref pending);

            public override SynchronizationContext CreateCopy() => this;
        }

        // Counts the HTTP requests in flight, so that the app is not idle while it waits for the network.
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static IDisposable subscription;

            public static void Start()
            {
                if (subscription == null)
                    subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> evento)
            {
                if (evento.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref httpInFlight);
                else if (evento.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref httpInFlight);
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
