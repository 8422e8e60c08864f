// Stand-in for the host: Android.Content (contexts, intents, receivers, preferences); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Stub;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, MultiProcess = 4 }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000,
        FromBackground = 0x4, GrantReadUriPermission = 0x1
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string LayoutInflaterService = "layout_inflater";
        public const string TelephonyService = "phone";
        public const string JobSchedulerService = "jobscheduler";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        public virtual Context ApplicationContext => Application.Current;
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
        public Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public string PackageName => Components.PackageName;

        /// <summary>One preferences file per name in the device's data folder: every context sees the same values.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public Java.Lang.Object GetSystemService(string name) => SystemServices.Get(this, name);

        public virtual void StartActivity(Intent intent) => Activity.Start(intent);
        public ComponentName StartService(Intent intent) => Service.Start(this, intent);
        /// <summary>
        /// Works like StartService in this stub. Android stops the app when such a service does not
        /// call StartForeground soon after it starts.
        /// </summary>
        public ComponentName StartForegroundService(Intent intent) => Service.Start(this, intent);
        public bool StopService(Intent intent) => Service.Stop(intent);

        public void SendBroadcast(Intent intent) => BroadcastReceiver.Send(intent);
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BroadcastReceiver.Register(this, receiver, filter);
        public void UnregisterReceiver(BroadcastReceiver receiver) => BroadcastReceiver.Unregister(receiver);

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Device.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }

    /// <summary>
    /// Wraps no base context in this stub. Android's ContextWrapper passes every call on to the
    /// context it was built with.
    /// </summary>
    public class ContextWrapper : Context { }

    public sealed class ComponentName : Java.Lang.Object
    {
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public ComponentName(Context context, Java.Lang.Class cls) : this(context, cls.Type) { }
        public ComponentName(Context context, Type type) { PackageName = Components.PackageName; ClassName = Components.ClassName(type); Type = type; }
        /// <summary>As Android: the class name without the package, when it lies in the package (".MainActivity").</summary>
        public string ShortClassName => ClassName.StartsWith(PackageName + ".") ? ClassName.Substring(PackageName.Length) : ClassName;
        public string FlattenToShortString() => PackageName + "/" + ShortClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToShortString() + "}";
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionUserPresent = "android.intent.action.USER_PRESENT";
        public const string ActionUserBackground = "android.intent.action.USER_BACKGROUND";
        public const string ActionUserForeground = "android.intent.action.USER_FOREGROUND";
        public const string ActionTimeTick = "android.intent.action.TIME_TICK";
        public const string ActionAllApps = "android.intent.action.ALL_APPS";
        public const string ActionAssist = "android.intent.action.ASSIST";
        public const string ActionPackageRestarted = "android.intent.action.PACKAGE_RESTARTED";
        public const string ActionPackagesSuspended = "android.intent.action.PACKAGES_SUSPENDED";
        public const string ActionPackagesUnsuspended = "android.intent.action.PACKAGES_UNSUSPENDED";
        public const string ActionPickActivity = "android.intent.action.PICK_ACTIVITY";
        public const string ActionRun = "android.intent.action.RUN";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = new ComponentName(context, type); }
        public Intent(Intent other)
        {
            Action = other.Action; Component = other.Component; Flags = other.Flags; type = other.type;
            extras = other.extras == null ? null : new Bundle(other.extras);
        }

        public string Action { get; set; }
        public ComponentName Component { get; private set; }
        public ActivityFlags Flags { get; private set; }
        string type;
        internal Type ComponentType => Component?.Type;

        Bundle extras;
        public Bundle Extras => extras == null ? null : new Bundle(extras);
        Bundle WritableExtras => extras ??= new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { this.type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent PutExtra(string key, string value) { WritableExtras.PutString(key, value); return this; }
        public Intent PutExtra(string key, Java.Lang.Object value) { WritableExtras.Put(key, value); return this; }
        public Intent PutExtras(Bundle extras) { WritableExtras.PutAll(extras); return this; }

        public string GetStringExtra(string key) => extras?.GetString(key);
        public bool GetBooleanExtra(string key, bool defaultValue) => extras?.Get(key) is bool b ? b : defaultValue;
        internal Bundle GetBundleExtra(string key) => extras?.Get(key) as Bundle;

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) { if (!actions.Contains(action)) actions.Add(action); }
        internal bool HasAction(string action) => actions.Contains(action);
    }

    /// <summary>Broadcasts reach registered receivers whose filter names the action, and manifest-declared ones; OnReceive runs on the main loop.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Registered = new List<(BroadcastReceiver, IntentFilter, Context)>();

        public abstract void OnReceive(Context context, Intent intent);

        internal static Intent Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null) lock (Registered) Registered.Add((receiver, filter, context));
            // Always null in this stub. Android returns the last sticky broadcast that matches the
            // filter, if there is one.
            return null;
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (Registered)
                if (Registered.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>A destroyed activity or service loses the receivers it left registered; the leak is logged.</summary>
        internal static void DropLeaked(Context context)
        {
            List<BroadcastReceiver> leaked;
            lock (Registered)
            {
                leaked = Registered.Where(r => r.Context == context).Select(r => r.Receiver).ToList();
                Registered.RemoveAll(r => r.Context == context);
            }
            foreach (var receiver in leaked)
                Device.Print("receiver", context.GetType().Name + " has leaked " + receiver.GetType().Name + ", unregistered");
        }

        internal static void Send(Intent intent)
        {
            var targets = new List<(BroadcastReceiver, Context)>();
            if (intent.ComponentType == null)
                lock (Registered)
                    targets.AddRange(Registered.Where(r => intent.Action != null && r.Filter.HasAction(intent.Action)).Select(r => (r.Receiver, r.Context)));
            foreach (var t in Components.ReceiversFor(intent))
                targets.Add(((BroadcastReceiver)Activator.CreateInstance(t), Application.Current));
            foreach (var (receiver, context) in targets)
            {
                var copy = new Intent(intent);
                Device.Post(() => receiver.OnReceive(context, copy));
            }
        }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }
}
