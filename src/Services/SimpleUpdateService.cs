/*
 * Runs a started and bindable Android foreground service that keeps an ongoing notification and
 * reports lifecycle events to a debug Service Bus queue. OnCreate and OnStartCommand put it in the
 * foreground with notification id 10. OnUnbind replaces that notification with one that opens
 * MainActivity, and OnRebind removes it. OnCreate also starts a HandlerThread, whose handler
 * OnDestroy clears; OnDestroy may then start the service again when the stored location setting is
 * on. Settings come from the same "NEUSP" preferences file as BWSUSutilitys, and the class also
 * holds helpers for tick arithmetic, decimal parsing and great-circle distance.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.Core.App;
using System;
using System.Linq;
using System.Timers;
using System.Text;
using System.Threading.Tasks;

namespace AlvaVel.Services
{
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.SimpleUpdateService", ForegroundServiceType = ForegroundService.TypeSpecialUse,
        Permission = "android.permission.BIND_JOB_SERVICE", Enabled = true, Exported = true)]
    [IntentFilter(new String[] { "com.wNachrichtenSchwerbehinderungCo_5660707.Services.SimpleUpdateService" })]

    public class SimpleUpdateService : Android.App.Service
    {
        private const string TAG = "SimpleUpdateService";
        private Android.App.Notification notification;

        //Service control vars
        private Boolean ServiceStart = true;

        public string Tag = "SimpleUpdateService";

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                StartForeGroundNotify();
            }
            catch { }
            // Sticky asks the system to recreate the service after it is killed and to call
            // OnStartCommand again, then with a null intent, which this method does not read.
            return StartCommandResult.Sticky;
        }

        private object thisLock = new object();

        private Android.OS.IBinder binder;

        public SimpleUpdateService()
        {
            // A binder exists before any bind; OnBind replaces it with a fresh one each time.
            binder = new SimpleUpdateServiceBinder(this);
        }

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            BWSUSAzureServices azure = new BWSUSAzureServices();
            // Not awaited, so OnBind returns the binder without waiting for the send, and the
            // send's true or false result is not looked at.
            azure.CreateServiceBusMSG("SimpleUpdateService-Client now bound to service", "debug");

            binder = new SimpleUpdateServiceBinder(this);
            return binder;
        }

        public async override void OnCreate()
        {
            var powerManager = (Android.OS.PowerManager)GetSystemService(PowerService);
            // Partial keeps the CPU running with the screen off. With reference counting off, a
            // single Release frees it however many times it was acquired.
            this.wakelock = powerManager.NewWakeLock(Android.OS.WakeLockFlags.Partial, "servicewakelock-OnCreate" + "-" + "LocationService");
            this.wakelock.SetReferenceCounted(false);

           // StartForeGroundNotify has no await inside, so it runs to completion here, and the
           // service is in the foreground before the HandlerThread starts.
           await StartForeGroundNotify();

            thread = new Android.OS.HandlerThread(Tag);
            thread.Start();

            // The handler posts to the HandlerThread's looper, off the main thread; OnDestroy
            // clears it and quits the thread.
            ServiceHandler = new Android.OS.Handler(thread.Looper);
            BWSUSAzureServices azure = new BWSUSAzureServices();
            azure.CreateServiceBusMSG("OnCreate called in the Location Update Service", "debug");
        }

        private async Task<bool> StartForeGroundNotify()
        {
            // Same id as in OnUnbind, so each call replaces the one notification instead of adding
            // another.
            const int ID_NOTIFICATION = 10;

            // Notification Channel name for O and above devices.
            string channelName = "ServiceChannel";

            //The id of the channel.
            var NOTIFICATION_CHANNEL_ID = "Service_channel_01";
            Java.Lang.ICharSequence cs = new Java.Lang.String(channelName);

            // For android O and above.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // A channel id is required on API 26+; the builder that takes only a context
                // serves older versions.
                notification = new Android.App.Notification.Builder(Android.App.Application.Context, NOTIFICATION_CHANNEL_ID)
                    .SetSmallIcon(Resource.Mipmap.eu_logo)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienst gestartet.")
                    .SetChannelId(NOTIFICATION_CHANNEL_ID)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }
            else
            {
                notification = new Android.App.Notification.Builder(Android.App.Application.Context)
                    .SetSmallIcon(Resource.Mipmap.eu_logo)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienst gestartet.")
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }

            var notificationManager = Android.App.NotificationManager.FromContext(this);

            // Create the notification channel, but only on API 26+.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var chan = new NotificationChannel(NOTIFICATION_CHANNEL_ID, cs, NotificationImportance.High);
                chan.EnableLights(true);
                chan.EnableVibration(true);
                // Creating a channel with an existing id does not add a second one, so repeated
                // calls keep a single channel. The channel exists before StartForeground posts the
                // notification.
                notificationManager.CreateNotificationChannel(chan);
            }

            //For Android API >= 33 pass the foreground service type
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // The notification id passed to StartForeground must not be zero; 10 meets that.
                base.StartForeground(ID_NOTIFICATION, notification, ForegroundService.TypeSpecialUse);
            }
            else
            {
                base.StartForeground(ID_NOTIFICATION, notification);
            }
                return true;
        }

        public async Task<bool> CheckDespedencyServices()
        {
            // StartServiceBinder is async void, so this call starts it and does not wait. The
            // one-millisecond delay only makes the method yield before returning true.
            StartServiceBinder();

            await Task.Delay(1);
            return true;
        }

        public async void StartServiceBinder()
        {
            String savedticks;
            // Task.Run unwraps the Task<string>, giving the stored "SBSTick" text or null.
            string savedstick = await Task.Run(() => Vretrieveset("SBSTick"));
            if (savedstick != null)
            {
                savedticks = savedstick.ToString();
            }
            else
            {
                // With no stored tick the start is taken as now, so the elapsed time comes out
                // near zero.
                savedticks = DateTime.UtcNow.Ticks.ToString();
            }
            var rightnow = System.DateTime.UtcNow.Ticks;

            //our start time in ticks - finalt time in ticks is the amount of time spent waiting
            var startticks = Convert.ToInt64(savedticks);
            var elapsedticks = rightnow - startticks;
            var amounttime = new TimeSpan(elapsedticks);
            // Example: a stored value 36,000,000,000 ticks older than now gives 60 minutes.
            var newvalue = amounttime.TotalMinutes;
        }

        public Task<double> TickToMinutes(long Ticks)
        {
            // The current time is read on the calling thread, and Task.Run only hands back minutes
            // already computed. Ticks are compared with UTC, so pass UTC ticks; for example,
            // 6,000,000,000 ticks ago gives 10.
            var rightnow = System.DateTime.UtcNow.Ticks;

            //our start time in ticks - finalt time in ticks is the amount of time spent waiting
            var elapsedticks = rightnow - Ticks;
            var amounttime = new TimeSpan(elapsedticks);
            return Task.Run(() => amounttime.TotalMinutes);
        }

        // Same file and keys as BWSUSutilitys, so a value written here is read there too. This
        // lock belongs to the service, though, and does not order its writes against that class.
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() =>
            {
                lock (thisLock)
                {
                    ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    ISharedPreferencesEditor editor = preferences.Edit();
                    editor.PutString(VarName, value);
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return true;
                }
            });
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            {
                ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // Null when the key has never been saved.
                return preferences.GetString(VarName, null);
            });
        }

        private Android.OS.Handler ServiceHandler;
        private Android.OS.HandlerThread thread;
        private System.Timers.Timer _timer;

        public double ConvertToDouble(string InputString)
        {
            // Empty text gives 0; null throws on Length.
            if (InputString.Length == 0)
            {
                return 0;
            }
            bool separatorFound = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            { separatorFound = true; }

            // Each parse follows the current culture and throws FormatException on text it cannot
            // read, so all three must succeed before any check runs.
            var parsedAsIs = Convert.ToDouble(InputString);
            var parsedWithComma = Convert.ToDouble(InputString.Replace(".", ","));
            var parsedWithPoint = Convert.ToDouble(InputString.Replace(",", "."));

            // A match here needs the printed number only to contain the input, not to equal it.
            // Example with '.' as decimal point: ".5" prints "0.5", which contains ".5", so 0.5 is
            // returned at once.
            if (parsedAsIs.ToString().Contains(InputString))
            { return Convert.ToDouble(InputString); }
            if (parsedWithComma.ToString().Contains(InputString))
            { return Convert.ToDouble(InputString); }
            if (parsedWithPoint.ToString().Contains(InputString))
            { return Convert.ToDouble(InputString); }

            // Reached only when no round-trip matched. The first variant whose text still shows a
            // decimal separator wins. For integer-valued results, such as that of "1.0", the
            // separator is read as the decimal point.
            if (separatorFound)
            {
                if (parsedAsIs.ToString().Contains(".") || parsedAsIs.ToString().Contains(","))
                {
                    return parsedAsIs;
                }
            }
            if (separatorFound)
            {
                if (parsedWithComma.ToString().Contains(".") || parsedWithComma.ToString().Contains(","))
                {
                    return parsedWithComma;
                }
            }
            if (separatorFound)
            {
                if (parsedWithPoint.ToString().Contains(".") || parsedWithPoint.ToString().Contains(","))
                {
                    return parsedWithPoint;
                }
                return System.Convert.ToDouble(InputString.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }
            return 0;
        }

        // Spherical law of cosines: the central angle in degrees times 60 gives nautical miles,
        // times 1.1515 gives statute miles, and times 1.609344 gives kilometres. Example: (0, 0)
        // to (0, 1) gives cos 1°, an angle of 1°, 69.09 miles and about 111.19 km.
        public static double GetDistanceBetweenTwoPoints(double latitude1, double longitude1, double latitude2, double longitude2)
        {

            double theta = longitude1 - longitude2;
            // Rounding can push the Acos argument slightly above 1 for identical or very close
            // points, so it is capped at 1, which gives 0.
            double dist = Math.Acos(Math.Min(1, Math.Sin(ConvertDecimalDegreesToRadians(latitude1))
                        * Math.Sin(ConvertDecimalDegreesToRadians(latitude2))
                        + Math.Cos(ConvertDecimalDegreesToRadians(latitude1))
                        * Math.Cos(ConvertDecimalDegreesToRadians(latitude2))
                        * Math.Cos(ConvertDecimalDegreesToRadians(theta))));

            dist = ConvertRadiansToDecimalDegrees(dist);
            dist = dist * 60 * 1.1515;

            dist = dist * 1.609344;

            return dist; //Km
        }

        private static double ConvertDecimalDegreesToRadians(double degree)
        {
            return degree * Math.PI / 180;
        }

        private static double ConvertRadiansToDecimalDegrees(double radian)
        {
            return radian / Math.PI * 180.0;
        }

        public override void OnRebind(Intent intent)
        {
            Android.Util.Log.Info(Tag, "in onRebind()");
            // Leaves the foreground state and removes the notification while a client is bound
            // again; OnUnbind puts it back when the last client leaves.
            StopForeground(true);
            base.OnRebind(intent);
        }

        public override bool OnUnbind(Intent intent)
        {
            Android.Util.Log.Info(Tag, "Last client unbound from service");

            const int ID_NOTIFICATION = 10;

            // Notification Channel name for O and above devices.
            string channelName = "ServiceChannel";

            //The id of the channel.
            var NOTIFICATION_CHANNEL_ID = "Service_channel_01";
            Java.Lang.ICharSequence cs = new Java.Lang.String(channelName);

            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            // Tapping the notification opens MainActivity. From API 31 a pending intent must state
            // its mutability, hence Immutable; UpdateCurrent lets a later call with request code 0
            // replace this intent's extras.
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            // For android O and above.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Same id 10 and channel as StartForeGroundNotify, so this text and tap action
                // replace the started notification.
                notification = new Android.App.Notification.Builder(Android.App.Application.Context, NOTIFICATION_CHANNEL_ID)
                    .SetSmallIcon(Resource.Mipmap.eu_logo)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienst aktiv.")
                    .SetContentIntent(pendingIntent)
                    .SetChannelId(NOTIFICATION_CHANNEL_ID)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }
            else
            {
                notification = new Android.App.Notification.Builder(Android.App.Application.Context)
                    .SetSmallIcon(Resource.Mipmap.eu_logo)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienst aktiv.")
                    .SetContentIntent(pendingIntent)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }

            var notificationManager = Android.App.NotificationManager.FromContext(Android.App.Application.Context);

            // Create the notification channel, but only on API 26+.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var chan = new NotificationChannel(NOTIFICATION_CHANNEL_ID, cs, NotificationImportance.High);
                chan.EnableLights(true);
                chan.EnableVibration(true);
                notificationManager.CreateNotificationChannel(chan);
            }

            //For Android API >= 33 pass the foreground service type
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // Calling StartForeground while already in the foreground updates the notification
                // shown for it.
                base.StartForeground(ID_NOTIFICATION, notification, ForegroundService.TypeSpecialUse);
            }
            else
            {
                base.StartForeground(ID_NOTIFICATION, notification);
            }
            BWSUSAzureServices azure = new BWSUSAzureServices();
            // Not awaited, so OnUnbind returns without waiting for the send.
            azure.CreateServiceBusMSG("OnCreate called in the Location Update Service", "debug");
            // Returning true makes the system call OnRebind, not OnBind, when a client binds again
            // later.
            return true;
        }

        public override async void OnDestroy()
        {
            // A null token matches every pending callback and message, so all are removed before
            // the looper thread quits.
            ServiceHandler.RemoveCallbacksAndMessages(null);
            thread.Quit();

            var AutoRestartSet = await Task.Run(() => Vretrieveset("AutoRestart"));
            if (AutoRestartSet != null) { if (AutoRestartSet.Contains("1")) { } }
            var GeoAutoRestartSet = await Task.Run(() => Vretrieveset("GeoAutoRestart"));

            if (GeoAutoRestartSet != null)
            {
                if (GeoAutoRestartSet.Contains("1")) { }
            }

            // The app stores "SetLocationEnabled" as "0" before it stops its background services,
            // so the restart follows only a destroy while they are switched on.
            var SetLocationEnabled = await Task.Run(() => Vretrieveset("SetLocationEnabled"));
            if (SetLocationEnabled == null || !SetLocationEnabled.Contains("1")) { return; }

            var startServiceIntent = new Intent(Android.App.Application.Context, typeof(SimpleUpdateService));
            // If the service is not listed as running it is started in the foreground, and the app
            // must then call StartForeground within the system's time limit, which OnStartCommand
            // does. A start the system refuses (from the background on newer API levels) is
            // logged, not thrown out of this async void method.
            if (!IsServiceRunning(typeof(SimpleUpdateService)))
            {
                try
                {
                    Application.Context.StartForegroundService(startServiceIntent);
                }
                catch (Exception e) { Log.Error(Tag, "Restart failed: " + e.Message); }
            }
            else
            {
                try
                {
                    // Still listed as started, so a plain start reaches it.
                    Application.Context.StartService(startServiceIntent);
                }
                catch (Exception e) { Log.Error(Tag, "Restart failed: " + e.Message); }
            }
        }

        public bool IsServiceRunning(System.Type ClassTypeof)
        {
            var manager = (ActivityManager)ApplicationContext.GetSystemService(Context.ActivityService);

            // int.MaxValue asks for every entry; from API 26 the list holds only this app's own
            // services.
            foreach (var service in manager.GetRunningServices(int.MaxValue))
            {
                // A substring test: true when the .NET type name, such as
                // "AlvaVel.Services.SimpleUpdateService", contains the running service's short
                // class name.
                if (ClassTypeof.ToString().Contains(service.Service.ShortClassName))
                    return true;
            }

            return false;
        }

        private Android.OS.PowerManager.WakeLock wakelock;
    }

    /// <summary>
    /// Lets a client in the same process reach the service object through Service; the service
    /// hands out a new one on each OnBind.
    /// </summary>
    public class SimpleUpdateServiceBinder : Android.OS.Binder
    {
        protected SimpleUpdateService service;

        public SimpleUpdateService Service
        {
            get { return service; }
        }

        public bool IsBound { get; set; }

        public SimpleUpdateServiceBinder(SimpleUpdateService service)
        {
            this.service = service;
        }
    }
}
