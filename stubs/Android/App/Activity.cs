// Stand-in for the host: Android.App.Activity and its task stack; not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : ContextWrapper
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static Activity Top => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

        bool resumed, finishing, destroyed;
        internal View ContentView { get; private set; }
        /// <summary>Who started this activity for a result: it gets SetResult's values when the activity closes.</summary>
        Action<Result, Intent> resultTarget;
        Result resultCode = Result.Canceled;
        Intent resultData;
        internal bool Resumed => resumed;
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetResult(Result resultCode, Intent data = null) { this.resultCode = resultCode; resultData = data; }

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this).Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.OnMainThread) action();
            else Device.Post(action);
        }

        public ScreenOrientation RequestedOrientation
        {
            get => orientation;
            set { if (orientation != value) { orientation = value; Device.Print("screen", "orientation " + value); } }
        }
        ScreenOrientation orientation = ScreenOrientation.Unspecified;

        public void Finish()
        {
            if (finishing) return;
            finishing = true;
            Device.Post(() => Close(this));
        }

        public void FinishAndRemoveTask()
        {
            Activity[] task;
            lock (Stack) task = Stack.ToArray();
            foreach (var a in task) a.Finish();
        }

        public void RequestPermissions(string[] permissions, int requestCode) => Permissions.Request(this, permissions, requestCode);

        /// <summary>An explicit intent opens that activity on the main loop; any other (a share chooser) is printed as what the system shows.</summary>
        internal static void Start(Intent intent, Action<Result, Intent> resultTarget = null)
        {
            var type = intent.ComponentType;
            // An intent without a component class is only printed. Android would resolve it
            // against intent filters and throw ActivityNotFoundException when nothing matches.
            if (type == null)
            {
                Device.Print("activity", Describe(intent));
                return;
            }
            var copy = new Intent(intent);
            Device.Post(() => Launch(type, copy, resultTarget));
        }

        static string Describe(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser && intent.Extras?.Get(Intent.ExtraIntent) is Intent inner)
                return "chooser " + intent.GetStringExtra(Intent.ExtraTitle) + " | " + inner.Action + " | " + inner.GetStringExtra(Intent.ExtraText);
            return intent.Action + " " + (intent.Extras == null ? "" : string.Join(", ", intent.Extras.KeySet().Select(k => k + "=" + intent.Extras.Get(k))));
        }

        static void Launch(Type type, Intent intent, Action<Result, Intent> resultTarget)
        {
            var top = Top;
            if (top != null && top.GetType() == type && intent.Flags.HasFlag(ActivityFlags.SingleTop))
            {
                top.Intent = intent;
                top.OnNewIntent(intent);
                return;
            }
            // In this stub the existing instance always gets OnNewIntent. For a standard activity,
            // Android instead finishes and recreates it unless SingleTop is also set.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.Any(a => a.GetType() == type))
            {
                var existing = Stack.Last(a => a.GetType() == type);
                foreach (var a in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Close(a);
                existing.Intent = intent;
                existing.OnNewIntent(intent);
                Resume(existing);
                return;
            }
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var a in Stack.AsEnumerable().Reverse().ToList()) Close(a);
            if (top != null) Pause(top);
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.resultTarget = resultTarget;
            lock (Stack) Stack.Add(activity);
            activity.OnCreate(null);
            if (activity.finishing) { Close(activity); return; }
            Resume(activity);
        }

        static void Resume(Activity a)
        {
            if (a.resumed || a.destroyed) return;
            a.resumed = true;
            Device.Print("activity", a.GetType().Name);
            a.OnResume();
            a.DispatchResume();
        }

        static void Pause(Activity a)
        {
            if (!a.resumed) return;
            a.resumed = false;
            a.DispatchPause();
            a.OnPause();
        }

        internal static void Close(Activity a)
        {
            if (a.destroyed) return;
            bool wasTop = Top == a;
            a.finishing = true;
            Pause(a);
            lock (Stack) Stack.Remove(a);
            a.destroyed = true;
            a.DispatchDestroy();
            a.OnDestroy();
            BroadcastReceiver.DropLeaked(a);
            a.resultTarget?.Invoke(a.resultCode, a.resultData);
            if (wasTop && Top != null) Resume(Top);
        }

        internal virtual void DispatchResume() { }
        internal virtual void DispatchPause() { }
        internal virtual void DispatchDestroy() { }

        /// <summary>Back key: an open dialog is cancelled, else the front activity's OnBackPressed.</summary>
        internal static void Back()
        {
            var dialog = AlertDialog.Showing.LastOrDefault();
            if (dialog != null) { if (dialog.Cancelable) dialog.Dismiss(); return; }
            Top?.OnBackPressed();
        }
    }

    static class Permissions
    {
        /// <summary>The user answers every permission not yet granted with Device.PermissionAnswer; the result comes back on the main loop.</summary>
        internal static void Request(Activity activity, string[] permissions, int requestCode)
        {
            bool answer = Device.PermissionAnswer;
            foreach (var p in permissions)
            {
                if (Device.Granted.Contains(p)) continue;
                Device.Print("permission", p + " " + (answer ? "granted" : "denied"));
                if (answer) lock (Device.Granted) Device.Granted.Add(p);
            }
            var results = permissions.Select(p => Device.Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            Device.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}
