// Stand-in for the host: Android.OS (bundles, loopers and handlers, build info, power, binders); not part of the app.
using System.Collections.Generic;
using System.Threading;
using Android.Stub;

namespace Android.OS
{
    public enum BuildVersionCodes { N = 24, O = 26, P = 28, R = 30, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's SDK level (Device.SdkInt, 34 unless a run or test sets another).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Device.SdkInt;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        internal Bundle(Bundle other) { PutAll(other); }

        internal void Put(string key, object value) => map[key] = value;
        internal object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        internal void PutAll(Bundle other) { foreach (var kv in other.map) map[kv.Key] = kv.Value; }
        internal void Remove(string key) => map.Remove(key);
        public ICollection<string> KeySet() => map.Keys;

        public void PutString(string key, string value) => map[key] = value;
        public void PutDouble(string key, double value) => map[key] = value;
        public void PutBundle(string key, Bundle value) => map[key] = value;

        /// <summary>
        /// Any stored value comes back as its text here; Android gives null for a value that is not
        /// a string.
        /// </summary>
        public string GetString(string key) => Get(key)?.ToString();
        public double GetDouble(string key, double defaultValue) => Get(key) is double d ? d : defaultValue;
        public Bundle GetBundle(string key) => Get(key) as Bundle;
        public string GetCharSequence(string key) => Get(key)?.ToString();
    }

    /// <summary>A message loop on its own thread: the main loop, or a HandlerThread's.</summary>
    public class Looper : Java.Lang.Object
    {
        internal readonly SynchronizationContext Context;
        internal Looper(SynchronizationContext context) { Context = context; }
        static Looper main;
        public static Looper MainLooper => main ??= new Looper(Device.Loop);
    }

    public class HandlerThread : Java.Lang.Object
    {
        readonly string name;
        public HandlerThread(string name) { this.name = name; }
        public Looper Looper { get; private set; }
        public void Start() => Looper = new Looper(new MainLoop(name));
        /// <summary>Ends the thread's loop; what is posted after that is dropped.</summary>
        public bool Quit() { (Looper?.Context as MainLoop)?.Quit(); return Looper != null; }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;
        /// <summary>
        /// RemoveCallbacksAndMessages ignores its token and drops every pending post; Android drops
        /// all only for a null token.
        /// </summary>
        int generation;
        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(System.Action action)
        {
            int gen = generation;
            looper.Context.Post(_ => { if (gen == Volatile.Read(ref generation)) action(); }, null);
            return true;
        }

        /// <summary>Drops everything posted and not yet run.</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Interlocked.Increment(ref generation);
    }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public interface IBinderDeathRecipient : Android.Runtime.IJavaObject
    {
        void BinderDied();
    }

    public class Binder : Java.Lang.Object, IBinder { }

    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            int count;
            bool counted = true;
            public bool IsHeld => count > 0;
            public void SetReferenceCounted(bool value) => counted = value;
            public void Acquire() { count = counted ? count + 1 : 1; }
            /// <summary>
            /// The timeout is ignored here, so the lock stays held until Release; Android releases
            /// it when the timeout ends.
            /// </summary>
            public void Acquire(long timeout) => Acquire();
            public void Release() { if (count > 0) count = counted ? count - 1 : 0; }
        }
    }
}
