// Stand-in for the Android platform (Mono.Android): Android.OS, with the one UI thread's work queue (UiQueue).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>The UI thread's message queue: RunOnUiThread, Handler.Post(Delayed) and View.Post put work here;
    /// the host runs it (RunPending). Times are real milliseconds since the queue started.</summary>
    public static class UiQueue
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly List<(long due, long seq, Action action)> items = new List<(long, long, Action)>();
        static long seq;

        /// <summary>The thread that runs the queue (the host's); set by the first RunPending.</summary>
        public static Thread UiThread { get; private set; }
        /// <summary>
        /// Before the first RunPending every thread counts as the UI thread; Android has one fixed
        /// main thread from the start.
        /// </summary>
        public static bool IsUiThread => UiThread == null || Thread.CurrentThread == UiThread;
        public static long Now => clock.ElapsedMilliseconds;

        public static void Post(Action action, long delayMillis)
        {
            lock (items) items.Add((Now + Math.Max(0, delayMillis), seq++, action));
        }

        /// <summary>Run after the queue is drained: the frame's layout pass (set by ActivityHost).</summary>
        internal static Action AfterRun;

        public static void RemoveAll() { lock (items) items.Clear(); }
        public static int Count { get { lock (items) return items.Count; } }

        /// <summary>Runs the queued work for ms milliseconds of real time (0: what is due now, until nothing is due).
        /// Errors thrown by the app's work are passed on to the caller, as they would end the app on a phone.</summary>
        public static void RunPending(int ms)
        {
            UiThread ??= Thread.CurrentThread;
            long end = Now + ms;
            while (true)
            {
                Action next = null;
                lock (items)
                {
                    int best = -1;
                    for (int i = 0; i < items.Count; i++)
                        if (items[i].due <= Now && (best < 0 || items[i].due < items[best].due || (items[i].due == items[best].due && items[i].seq < items[best].seq))) best = i;
                    if (best >= 0) { next = items[best].action; items.RemoveAt(best); }
                }
                if (next != null) { next(); continue; }
                if (Now >= end) { AfterRun?.Invoke(); return; }
                Thread.Sleep(Math.Max(1, Math.Min(10, (int)(end - Now))));
            }
        }
    }

    public class Looper : Java.Lang.Object
    {
        internal readonly BlockingCollection<Action> Work;
        internal Looper(BlockingCollection<Action> work) { Work = work; }
        internal static Looper MainLooper { get; } = new Looper(null);
    }

    public class HandlerThread : Java.Lang.Object
    {
        readonly string name;
        readonly Looper looper = new Looper(new BlockingCollection<Action>());
        public HandlerThread(string name) { this.name = name; }
        public Looper Looper => looper;
        public void Start()
        {
            var t = new Thread(() => { foreach (Action a in looper.Work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = name };
            t.Start();
        }

    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper ?? Looper.MainLooper; }
        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);
        public bool Post(Java.Lang.IRunnable r) => PostDelayed(r.Run, 0);
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);
        public bool PostDelayed(Action action, long delayMillis)
        {
            if (Looper.Work == null) UiQueue.Post(action, delayMillis);
            else if (delayMillis <= 0) Looper.Work.Add(action);
            else System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => Looper.Work.Add(action));
            // This is always true here; Android returns false when the looper is quitting.
            return true;
        }
    }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        /// <summary>
        /// Device details here and in VERSION are fixed values; Android reports those of the device
        /// the app runs on.
        /// </summary>
        public static string Manufacturer => "Bravodex";
        public static string Model => "StandInPhone";
        public static string Product => "standin";
        public static string Id => "STANDIN.1";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
            public static string Release => "11";
        }
    }

    public interface IParcelable { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public void PutBoolean(string key, bool value) => map[key] = value;
        public bool GetBoolean(string key) => map.TryGetValue(key, out object v) && v is bool b && b;
        public bool GetBoolean(string key, bool defaultValue) => map.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
        public int GetInt(string key) => map.TryGetValue(key, out object v) && v is int i ? i : 0;
        public int GetInt(string key, int defaultValue) => map.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        public void Cancel() => IsCanceled = true;
    }

    public static class Environment
    {
        /// <summary>The phone's shared storage: a folder under the app data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                // This is a folder under the app data folder, created on each read; Android
                // returns the root of the device's shared storage.
                string d = System.IO.Path.Combine(Android.Content.Context.DataDir, "sdcard");
                System.IO.Directory.CreateDirectory(d);
                return new Java.IO.File(d);
            }
        }
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public ParcelFileDescriptor(System.IO.Stream stream) { FileDescriptor = new Java.IO.FileDescriptor(stream); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
    }

    public class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));
        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public class OutputStreamInvoker : System.IO.Stream
    {
        readonly System.IO.Stream s;
        public OutputStreamInvoker(Java.IO.FileOutputStream stream) { s = stream.Stream; }
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => s.Length;
        public override long Position { get => s.Position; set => s.Position = value; }
        public override void Flush() => s.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => s.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) { s.Write(buffer, offset, count); s.Flush(); }
    }
}
