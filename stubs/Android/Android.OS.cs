// Stand-in for the Android host: the Android.OS types the Android parts call.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        Q = 29,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => "Welrazo";

        public static string Model => "Stand-in";

        public static class VERSION
        {
            public static string Release => "13";

            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public const string DirectoryMusic = "Music";
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryDocuments = "Documents";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(Host.DataFolder, "external", type));
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly System.Collections.Generic.Dictionary<string, string> _strings = new System.Collections.Generic.Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            _strings[key] = value;
        }

        public override string ToString()
        {
            return string.Join(", ", System.Linq.Enumerable.Select(_strings, p => p.Key + "=" + p.Value));
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public static class SystemClock
    {
        private static readonly System.Diagnostics.Stopwatch SinceBoot = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Milliseconds since the device started, here since the host started.
        /// </summary>
        public static long ElapsedRealtime()
        {
            return SinceBoot.ElapsedMilliseconds;
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Ends the app's process at once, as Android does.
        /// </summary>
        public static void KillProcess(int pid)
        {
            Console.WriteLine("[process killed]");
            System.Environment.Exit(0);
        }
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor)
        {
            FileDescriptor = fileDescriptor;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }

    /// <summary>
    /// The main thread's message queue: the host calls PrepareMainLooper and Loop on its main
    /// thread, and Handler.Post queues work to it.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread => _thread;

        public static Looper MyLooper()
        {
            return MainLooper._thread == Thread.CurrentThread ? MainLooper : null;
        }

        /// <summary>
        /// As on Android, awaits on the main thread resume on it: the thread gets a
        /// synchronization context that posts to this queue.
        /// </summary>
        public static void PrepareMainLooper()
        {
            MainLooper._thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                MainLooper.Enqueue(() => callback(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        public static void Loop()
        {
            foreach (var action in MainLooper._queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        /// <summary>
        /// True when nothing waits in the queue; the host lets the loop settle on it.
        /// </summary>
        public bool IsIdle => _queue.Count == 0;

        public void Quit()
        {
            _queue.CompleteAdding();
        }

        /// <summary>
        /// False once the looper has quit, as Android's queue refuses messages then.
        /// </summary>
        internal bool Enqueue(Action action)
        {
            try
            {
                return _queue.TryAdd(action);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            return _looper.Enqueue(action);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => _looper.Enqueue(action));
            return true;
        }
    }
}
