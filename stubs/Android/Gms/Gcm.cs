// Stand-in for the host: the legacy GCM and instance-ID services of Google Play services; not part of the app.
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Stub;

namespace Android.Gms.Gcm
{
    /// <summary>Gets the pushes Device.DeliverPush delivers ("from" and the payload keys) off the main thread.</summary>
    public abstract class GcmListenerService : Service
    {
        public const string ActionReceive = "com.google.android.c2dm.intent.RECEIVE";

        public virtual void OnMessageReceived(string from, Bundle data) { }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action != ActionReceive) return StartCommandResult.NotSticky;
            var data = intent.Extras ?? new Bundle();
            var done = data.Get(Device.PushDoneExtra) as Device.PushDone;
            string from = data.GetString("from");
            data.Remove(Device.PushDoneExtra);
            data.Remove("from");
            Device.BeginWork();
            new Thread(() =>
            {
                try { Device.Guard(() => OnMessageReceived(from, data)); }
                finally { Device.EndWork(); done?.Set(); StopSelf(startId); }
            }) { IsBackground = true, Name = "GcmListenerService" }.Start();
            return StartCommandResult.NotSticky;
        }
    }
}

namespace Android.Gms.Iid
{
    /// <summary>Hears of a new push token (Device.RefreshPushToken).</summary>
    public abstract class InstanceIDListenerService : Service
    {
        public const string ActionInstanceId = "com.google.android.gms.iid.InstanceID";

        public virtual void OnTokenRefresh() { }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == ActionInstanceId) OnTokenRefresh();
            StopSelf(startId);
            return StartCommandResult.NotSticky;
        }
    }
}
