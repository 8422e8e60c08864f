// Stand-in for the host: AndroidX support libraries (AppCompat, Core, LocalBroadcastManager, SwipeRefreshLayout); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Stub;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public static class AlertDialog
    {
        public class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>In-process broadcasts: only receivers registered here get them, on the main loop.</summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static LocalBroadcastManager instance = new LocalBroadcastManager();
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public static LocalBroadcastManager GetInstance(Context context) => instance;
        internal static void Reset() => instance = new LocalBroadcastManager();

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (receivers) receivers.Add((receiver, filter)); }
        public void UnregisterReceiver(BroadcastReceiver receiver) { lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver); }

        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Only the action is matched. The AndroidX class also matches the filter's type, data
            // and categories.
            lock (receivers) targets = receivers.Where(r => intent.Action != null && r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var r in targets)
            {
                var copy = new Intent(intent);
                Device.Post(() => r.OnReceive(Application.Context, copy));
            }
            return targets.Count > 0;
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        /// <summary>
        /// The colours are ignored in this stub.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>A pull down from the top: when enabled and not refreshing, the spinner shows and Refresh is raised.</summary>
        internal bool Pull()
        {
            if (!Enabled || Refreshing) return false;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal override string Describe() => Refreshing ? "refreshing" : null;
    }
}
