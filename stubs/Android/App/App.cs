// Stand-in for the host: Android.App components (application, services) and their manifest attributes; not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public string Permission { get; set; }
        public string Process { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    /// <summary>A receiver declared in the manifest: broadcasts for its [IntentFilter] actions reach a new instance.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    [Flags] public enum StopForegroundFlags { Remove = 1, Detach = 2 }

    public class Application : ContextWrapper
    {
        internal static Application Current;
        public static Context Context => Current;
        public virtual void OnCreate() { }
    }

    /// <summary>Started once (OnCreate), then OnStartCommand for each start; stopping runs OnDestroy. All on the main loop.</summary>
    public class Service : ContextWrapper
    {
        internal static readonly List<Service> Running = new List<Service>();
        static readonly List<Service> created = new List<Service>();
        int lastStartId;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual IBinder OnBind(Intent intent) => null;
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnRebind(Intent intent) { }
        public virtual void OnDestroy() { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        /// <summary>A foreground service shows its notification.</summary>
        public void StartForeground(int id, Notification notification) => NotificationManager.Post(id, notification);
        /// <summary>
        /// The type is ignored here. Android checks it against the service's manifest type and can
        /// throw when they do not match.
        /// </summary>
        public void StartForeground(int id, Notification notification, ForegroundService type) => StartForeground(id, notification);
        /// <summary>
        /// Both overloads do nothing in this stub. On Android the service leaves the foreground
        /// state, and with true or Remove its notification is removed.
        /// </summary>
        public void StopForeground(bool removeNotification) { }
        public void StopForeground(StopForegroundFlags flags) { }
        public void StopSelf() => Device.Post(() => Destroy(this));
        internal void StopSelf(int startId) { if (startId == lastStartId) StopSelf(); }

        static Type Resolve(Intent intent) =>
            intent.ComponentType ?? (intent.Action == null ? null : Components.ServicesFor(intent.Action).FirstOrDefault());

        internal static ComponentName Start(Context context, Intent intent)
        {
            var type = Resolve(intent);
            if (type == null) return null;
            var copy = new Intent(intent);
            Device.Post(() =>
            {
                Service s;
                lock (Running) s = Running.FirstOrDefault(r => r.GetType() == type);
                if (s == null)
                {
                    s = (Service)Activator.CreateInstance(type, true);
                    lock (Running) Running.Add(s);
                    lock (created) created.Add(s);
                    Device.Print("service", "started " + type.Name);
                    s.OnCreate();
                }
                s.OnStartCommand(copy, 0, ++s.lastStartId);
            });
            return new ComponentName(context, type);
        }

        internal static bool Stop(Intent intent)
        {
            var type = Resolve(intent);
            lock (Running) if (!Running.Any(r => r.GetType() == type)) return false;
            Device.Post(() =>
            {
                Service s;
                lock (Running) s = Running.FirstOrDefault(r => r.GetType() == type);
                if (s != null) Destroy(s);
            });
            return true;
        }

        /// <summary>A reset ends the app's process: the timers of every service it created (stopped ones too) stop with it.</summary>
        internal static void KillProcess()
        {
            lock (created)
            {
                foreach (var s in created)
                    foreach (var f in s.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                        if (f.GetValue(s) is System.Timers.Timer timer) timer.Dispose();
                created.Clear();
            }
        }

        static void Destroy(Service s)
        {
            lock (Running) if (!Running.Remove(s)) return;
            Device.Print("service", "stopped " + s.GetType().Name);
            s.OnDestroy();
            BroadcastReceiver.DropLeaked(s);
        }
    }

    /// <summary>Handles its intents one after another on a worker thread, then stops itself.</summary>
    public abstract class IntentService : Service
    {
        readonly object gate = new object();
        readonly Queue<Intent> work = new Queue<Intent>();
        bool working;

        protected abstract void OnHandleIntent(Intent intent);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            lock (gate)
            {
                work.Enqueue(intent);
                if (!working)
                {
                    working = true;
                    Device.BeginWork();
                    new Thread(() => { SynchronizationContext.SetSynchronizationContext(new WorkerContext()); try { Work(); } finally { Device.EndWork(); } })
                    { IsBackground = true, Name = "IntentService[" + GetType().Name + "]" }.Start();
                }
            }
            return StartCommandResult.NotSticky;
        }

        void Work()
        {
            while (true)
            {
                Intent next;
                lock (gate)
                {
                    if (work.Count == 0) { working = false; break; }
                    next = work.Dequeue();
                }
                try { OnHandleIntent(next); }
                catch (Exception e) { Device.Crash(e); }
            }
            StopSelf();
        }
    }

    /// <summary>Reports what the device runs: this app's started services and its task.</summary>
    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            lock (Service.Running)
                return Service.Running.Take(maxNum).Select(s => new RunningServiceInfo { Service = new ComponentName(Application.Context, s.GetType()) }).ToList();
        }

        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            lock (Activity.Stack)
                return Activity.Stack.Count == 0 || maxNum < 1 ? new List<RunningTaskInfo>()
                    : new List<RunningTaskInfo> { new RunningTaskInfo { BaseActivity = new ComponentName(Application.Context, Activity.Stack[0].GetType()) } };
        }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
        }

        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName BaseActivity { get; set; }
        }
    }
}
