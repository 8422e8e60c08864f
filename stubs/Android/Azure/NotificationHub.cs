// Stand-in for the host: the Azure Notification Hubs Android SDK (installation and listener); not part of the app.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Stub;

namespace WindowsAzure.Messaging
{
    public static class ConnectionString
    {
        public static string CreateUsingSharedAccessKeyWithListenAccess(Java.Net.URI endPoint, string listenAccessSecret)
        {
            if (endPoint == null) throw new Java.Lang.IllegalArgumentException("endPoint");
            if (string.IsNullOrEmpty(listenAccessSecret)) throw new Java.Lang.IllegalArgumentException("listenAccessSecret");
            return "Endpoint=" + endPoint + ";SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=" + listenAccessSecret;
        }
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        string Title { get; }
        string Body { get; }
        IDictionary<string, string> Data { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    sealed class NotificationMessage : Java.Lang.Object, INotificationMessage
    {
        public NotificationMessage(string title, string body, IDictionary<string, string> data) { Title = title; Body = body; Data = data; }
        public string Title { get; }
        public string Body { get; }
        public IDictionary<string, string> Data { get; }
    }

    /// <summary>The installation (id and push token) is kept on the device; pushes go to the listener.</summary>
    public class NotificationHub : Java.Lang.Object
    {
        public static NotificationHub Instance { get; private set; } = new NotificationHub();
        internal static void Reset() => Instance = new NotificationHub();

        internal INotificationListener Listener { get; private set; }
        internal bool Started { get; private set; }
        public string HubName { get; private set; }

        public static void Start(Context application, string hubName, string connectionString)
        {
            if (string.IsNullOrEmpty(hubName)) throw new Java.Lang.IllegalArgumentException("hubName");
            if (string.IsNullOrEmpty(connectionString)) throw new Java.Lang.IllegalArgumentException("connectionString");
            Instance.HubName = hubName;
            Instance.Started = true;
            Instance.BeginInstanceInstallationUpdate();
        }

        public static void SetListener(INotificationListener listener) => Instance.Listener = listener;

        public static string InstallationId
        {
            get
            {
                lock (Instance)
                {
                    var prefs = Android.Content.SharedPreferences.Get("com.microsoft.windowsazure.messaging.notificationhubs");
                    string id = prefs.GetString("installationId", null);
                    if (id != null) return id;
                    id = Guid.NewGuid().ToString();
                    prefs.Edit().PutString("installationId", id).Commit();
                    return id;
                }
            }
        }

        /// <summary>The installation the device made last: its id and push channel.</summary>
        public (string Id, string PushChannel)? Installation { get; private set; }

        public void BeginInstanceInstallationUpdate()
        {
            if (!Started) return;
            lock (this) Installation = (InstallationId, Device.PushToken);
        }
    }
}
