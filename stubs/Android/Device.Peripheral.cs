// Stand-in for the host: the device's radios and sensors (network, telephony, location, push); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Stub
{
    public static partial class Device
    {
        static bool internet = true, wifi = true;
        static NetworkProxy proxy;

        /// <summary>Whether the device reaches the internet.</summary>
        public static bool Internet { get => internet; set => SetNetwork(value, wifi); }
        /// <summary>Whether the device is on Wi-Fi (otherwise on mobile data when it has internet).</summary>
        public static bool WiFi { get => wifi; set => SetNetwork(internet, value); }

        /// <summary>Changes the network; a change raises Connectivity.ConnectivityChanged on the main loop.</summary>
        public static void SetNetwork(bool internet, bool wifi)
        {
            bool changed = internet != Device.internet || wifi != Device.wifi;
            Device.internet = internet;
            Device.wifi = wifi;
            UseNetworkProxy();
            if (!changed) return;
            if (loop != null) Post(Xamarin.Essentials.Connectivity.RaiseChanged);
            else Xamarin.Essentials.Connectivity.RaiseChanged();
        }

        /// <summary>
        /// Every HTTP client of the app (WebRequest, and HttpClients made before or after) gets one proxy
        /// that follows Internet: without internet its requests fail, as on a phone; with it they go out again.
        /// </summary>
        internal static void UseNetworkProxy()
        {
            if (proxy != null) return;
            proxy = new NetworkProxy(System.Net.Http.HttpClient.DefaultProxy);
            System.Net.Http.HttpClient.DefaultProxy = proxy;
            System.Net.WebRequest.DefaultWebProxy = proxy;
        }

        sealed class NetworkProxy : System.Net.IWebProxy
        {
            static readonly Uri refused = new Uri("http://127.0.0.1:9");
            readonly System.Net.IWebProxy online;
            public NetworkProxy(System.Net.IWebProxy online) => this.online = online;
            public System.Net.ICredentials Credentials { get => online.Credentials; set => online.Credentials = value; }
            public Uri GetProxy(Uri destination) => internet ? online.GetProxy(destination) : refused;
            public bool IsBypassed(Uri host) => internet && online.IsBypassed(host);
        }

        public static bool CanSendSms { get; set; } = true;
        public static bool CanReceiveSms { get; set; } = true;
        /// <summary>Mobile signal level, 0 (none) to 4 (great).</summary>
        public static int SignalLevel { get; set; } = 4;
        /// <summary>Whether location (GPS and network provider) is switched on.</summary>
        public static bool LocationEnabled { get; set; } = true;
        /// <summary>The Wi-Fi hardware address; apps see it only below Android 11.</summary>
        public static byte[] MacAddress { get; set; } = { 0x02, 0x1A, 0x11, 0x4C, 0x7E, 0x35 };

        /// <summary>The current fix, or null before the first one.</summary>
        public static Android.Locations.Location CurrentLocation { get; private set; }
        internal static readonly List<Android.Gms.Location.LocationCallback> LocationCallbacks = new List<Android.Gms.Location.LocationCallback>();

        /// <summary>A new fix: it becomes the current location and goes to every registered location callback.</summary>
        public static void SetLocation(double latitude, double longitude, double? altitude = null, float accuracy = 5f, float speed = 0f, float bearing = 0f)
        {
            var fix = new Android.Locations.Location("fused")
            {
                Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Speed = speed, Bearing = bearing,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            if (altitude.HasValue) fix.Altitude = altitude.Value;
            CurrentLocation = fix;
            if (!LocationEnabled) return;
            Android.Gms.Location.LocationCallback[] callbacks;
            lock (LocationCallbacks) callbacks = LocationCallbacks.ToArray();
            foreach (var callback in callbacks)
                Post(() => callback.OnLocationResult(Android.Gms.Location.LocationResult.Create(new List<Android.Locations.Location> { new Android.Locations.Location(fix) })));
        }

        /// <summary>Firebase topics the app subscribed to.</summary>
        public static readonly HashSet<string> PushTopics = new HashSet<string>();

        /// <summary>The push token made on this device; kept in the SDK's preferences, so it survives a restart.</summary>
        public static string PushToken
        {
            get
            {
                lock (PushTopics)
                {
                    var prefs = Android.Content.SharedPreferences.Get("com.google.android.gms.appid");
                    string token = prefs.GetString("token", null);
                    if (token != null) return token;
                    token = NewToken();
                    prefs.Edit().PutString("token", token).Commit();
                    return token;
                }
            }
        }

        static string NewToken()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
            var rnd = System.Security.Cryptography.RandomNumberGenerator.Create();
            string Part(int n)
            {
                var b = new byte[n];
                rnd.GetBytes(b);
                return new string(b.Select(x => chars[x % chars.Length]).ToArray());
            }
            return Part(22) + ":APA91b" + Part(134);
        }

        /// <summary>The push service hands out a new token: the app's instance-ID listener services hear of it.</summary>
        public static void RefreshPushToken()
        {
            lock (PushTopics) Android.Content.SharedPreferences.Get("com.google.android.gms.appid").Edit().Remove("token").Commit();
            _ = PushToken;
            foreach (var type in AppServices(typeof(Android.Gms.Iid.InstanceIDListenerService)))
                Post(() => Application.Context.StartService(new Intent(Android.Gms.Iid.InstanceIDListenerService.ActionInstanceId).SetComponent(new ComponentName(Application.Context, type))));
        }

        /// <summary>
        /// A push message arrives (the body of the FCM notification the hub sent). The notification
        /// hub's listener gets it once the hub was started, the app's GCM listener services get it
        /// as well, each off the main thread. The task ends when they have handled it.
        /// </summary>
        public static Task DeliverPush(string message, string title = null, string from = "/topics/news")
        {
            var work = new List<Task>();
            var hub = WindowsAzure.Messaging.NotificationHubs.NotificationHub.Instance;
            var listener = hub.Listener;
            if (listener != null && hub.Started)
            {
                var msg = new WindowsAzure.Messaging.NotificationHubs.NotificationMessage(title, message, new Dictionary<string, string>());
                BeginWork();
                work.Add(Task.Run(() =>
                {
                    // A worker context, so Idle also waits for what an async listener does after its first await.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new WorkerContext());
                    try { Guard(() => listener.OnPushNotificationReceived(Application.Context, msg)); }
                    finally { System.Threading.SynchronizationContext.SetSynchronizationContext(null); EndWork(); }
                }));
            }
            foreach (var type in AppServices(typeof(Android.Gms.Gcm.GcmListenerService)))
            {
                var intent = new Intent(Android.Gms.Gcm.GcmListenerService.ActionReceive).SetComponent(new ComponentName(Application.Context, type));
                intent.PutExtra("from", from);
                intent.PutExtra("message", message);
                if (title != null) intent.PutExtra("title", title);
                work.Add(StartAndWait(intent));
            }
            return Task.WhenAll(work);
        }

        static Task StartAndWait(Intent intent)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            intent.PutExtra(PushDoneExtra, new PushDone(done));
            Post(() => { try { Application.Context.StartService(intent); } catch (Exception e) { done.TrySetException(e); } });
            return done.Task;
        }

        internal const string PushDoneExtra = "android.stub.push_done";
        internal sealed class PushDone : Java.Lang.Object
        {
            readonly TaskCompletionSource<bool> done;
            public PushDone(TaskCompletionSource<bool> done) { this.done = done; }
            public void Set() => done.TrySetResult(true);
        }

        /// <summary>Runs push work off the main thread as the push service does; what it throws is a crash.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Crash(e); }
        }

        static IEnumerable<Type> AppServices(Type baseType) =>
            App == null ? Enumerable.Empty<Type>() : App.GetTypes().Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract);

        /// <summary>
        /// An SMS arrives: broadcasts android.provider.Telephony.SMS_RECEIVED with its PDUs (extras
        /// "pdus" and "format"), as the radio does. False when the device cannot receive SMS.
        /// </summary>
        public static bool ReceiveSms(string from, string text)
        {
            if (!CanReceiveSms) return false;
            var extras = new Android.OS.Bundle();
            extras.Put("pdus", Android.Telephony.SmsMessage.ToPdus(from, text, DateTimeOffset.Now));
            extras.PutString("format", Android.Telephony.SmsMessage.Format3gpp);
            var intent = new Intent(Android.Provider.Telephony.Sms.Intents.SmsReceivedAction).PutExtras(extras);
            Broadcast(intent);
            return true;
        }

        /// <summary>The system services of this part, for Context.GetSystemService; null for the others.</summary>
        public static Java.Lang.Object PeripheralService(string name) => name switch
        {
            Context.LocationService => Android.Locations.LocationManager.Instance,
            Context.TelephonyService => Android.Telephony.TelephonyManager.Instance,
            Context.ConnectivityService => Android.Net.ConnectivityManager.Instance,
            _ => null
        };

        /// <summary>Forgets the current fix, registered location callbacks, the hub's listener and the subscribed topics (Device.Reset).</summary>
        internal static void ResetPeripheral()
        {
            CurrentLocation = null;
            lock (LocationCallbacks) LocationCallbacks.Clear();
            lock (PushTopics) PushTopics.Clear();
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.Reset();
            Xamarin.Essentials.Connectivity.Reset();
        }
    }
}
