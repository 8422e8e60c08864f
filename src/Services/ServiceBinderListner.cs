/*
 * Runs a foreground Android service that, on creation and then every 30 seconds, reads flags and
 * UtcNow tick timestamps from the shared preferences file "NEUSP" and uses them to decide on each
 * run whether to re-register for push, start the location service, schedule a JobScheduler job or
 * bring MainActivity back up. Each timestamp is a tick count stored as a string, and the code
 * subtracts it from the current ticks to throttle the matching action. Status and debug text is
 * posted to Azure Service Bus queues over its REST interface, signed with a SAS token built from a
 * connection string. BWSButilitys supplies the preference reads and writes that the other classes
 * use, the binder hands the running instance to a bound client, and the remaining classes are
 * helpers for tag parsing, character repair, number parsing and image download.
 */
using System;
using System.Threading;
using System.Timers;
using Android.Content;
using AndroidX.Core.App;
using Xamarin.Essentials;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using AndroidX.LocalBroadcastManager.Content;
using System.IO;
using System.Reflection;
using Android.Util;
using Android.Graphics;
using Android.OS;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using Android.App.Job;
using Android.Provider;
using System.Net.Http;
using System.Security.Cryptography;
using Microsoft.Azure.NotificationHubs;
using System.Text;
using Android.Text;
using System.Net.Http.Headers;

namespace AlvaVel.Services
{
    /// <summary>
    /// The service runs in a process of its own, named in the attribute, so settings are shared
    /// with the rest of the app only through the preferences file, which every reader and writer
    /// here opens in MultiProcess mode. The location foreground type declared here must match the
    /// type passed to StartForeground on API 33 and later.
    /// </summary>
    [Android.App.Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.Services.ServiceBinderListner", ForegroundServiceType = Android.Content.PM.ForegroundService.TypeLocation, Permission = "android.permission.BIND_JOB_SERVICE", Exported = true, Process = "com.wNachrichtenSchwerbehinderungCo_5660707.Services.ServiceBinderListner_process")]
    public class ServiceBinderListner : Android.App.Service, IBinderDeathRecipient
    {
        public const int JobId = 0x301;

        /// <summary>
        /// Holds the binder most recently handed out by OnBind. Each bind replaces it.
        /// </summary>
        Android.OS.IBinder binder;

        private const string TAG = "ServiceBinder";
        /// <summary>
        /// Counts the acquisitions made by SetWakeLock. It is raised only there and never lowered.
        /// </summary>
        int wakelockcount = 0;
        private System.Timers.Timer _timer;
        
        /// <summary>
        /// The long-lived partial wake lock created in OnCreate and shared by SetWakeLock and
        /// BinderDied. It is not reference counted, so one Release frees it however many times it
        /// was acquired.
        /// </summary>
        private Android.OS.PowerManager.WakeLock wakelock;
        
        private Android.App.Notification notification;
        
        private Bitmap myBitmap;
        /// <summary>
        /// These four flags hold raw setting strings, "0" until StartLocationServices loads them.
        /// Every check uses Contains("1"), so any stored value containing a 1 counts as on.
        /// </summary>
        public string GeoLicenseAktiv = "0";
        public string GeoFenceAktiv = "0";
        public string ADMLicense = "0";
        public string TrackingOn = "0";
        /// <summary>
        /// Stays true until StartLocationServices has loaded the four flags once. After that, later
        /// changes to those settings are not seen by this instance.
        /// </summary>
        public bool SRRestRead = true;
        /// <summary>
        /// Cleared when the SBS setting contains "0". Nothing in this class sets it back to true,
        /// so once off it stays off for the life of the instance.
        /// </summary>
        private bool ServiceStart = true;


        /// <summary>
        /// Serialises Vsaveset calls on this instance only. BWSButilitys has a lock object of its
        /// own, so the two do not exclude each other.
        /// </summary>
        private readonly object thisLock = new object();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only logs. All work starts in OnCreate. Returning Sticky asks the system to recreate the
        /// service after killing it for memory.
        /// </summary>
        public override Android.App.StartCommandResult OnStartCommand(Android.Content.Intent intent, Android.App.StartCommandFlags flags, int startId)
        {

            Android.Util.Log.Info(TAG, "OnstartCommand ");
            return Android.App.StartCommandResult.Sticky;
        }

        /// <summary>
        /// Every bind creates a new binder that wraps this same instance, so all bound clients
        /// reach one service object through its Service property.
        /// </summary>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {

            binder = new ServiceBinderListnerBinder(this);

            return binder;
        }


        /// <summary>
        /// The IsHeld check means a lock that is already held is not acquired again and is not
        /// counted. Because the lock has no timeout, it stays held until something calls Release.
        /// If OnCreate has not yet created the lock, the null access throws and the catch swallows
        /// it.
        /// </summary>
        public async void SetWakeLock()
        {
            try
            {

                if (wakelock.IsHeld == false)
                {
                    wakelock.Acquire();
                    wakelockcount = wakelockcount + 1;
                    Log.Info(TAG, "WakeLock Armed");
                }
            }
            catch
            {
                //NOP
            }
        }

        
        /// <summary>
        /// Builds a fresh timer that fires every 30000 ms and repeats because of AutoReset. Any
        /// earlier timer is disabled and disposed first, so calling this twice does not leave two
        /// timers both running OnTimeEvent. Elapsed fires on a thread-pool thread, not on the main
        /// thread.
        /// </summary>
        public void timer(System.Object sender, EventArgs e)
        {
            Log.Info(TAG, "Starting Timer");
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer.Dispose();
                _timer = null;
            }
            // Create a timer with a 30 seconds interval.
            _timer = new System.Timers.Timer();
            _timer.Interval = 30000;
            _timer.Elapsed += OnTimeEvent;
            _timer.Enabled = true;
            _timer.AutoReset = true;
            _timer.Start();
          
        }
        /// <summary>
        /// Each tick takes its own partial wake lock with a 5000 ms timeout, so the CPU is kept
        /// awake for at most the first 5 s of a run. The lock is disposed after the await. Because
        /// ticks repeat regardless of whether the previous run has finished, a run that lasts
        /// longer than 30 s can overlap the next one.
        /// </summary>
        private async void OnTimeEvent(System.Object sender, ElapsedEventArgs e)
        {

            PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);
            var wakelock = powerManager.NewWakeLock(WakeLockFlags.Partial, "StartingServicesBinder");
            wakelock.Acquire(5000);
            await ServiceBinderStartServices();
            wakelock.Dispose();
        }

        /// <summary>
        /// Runs one pass of the keep-alive logic. It stamps SBSTick with the current time and reads
        /// the SBS and location settings. It then gates each task by the age of its own timestamp:
        /// push re-registration needs FireBaseFlag older than 120 minutes, and the location start
        /// needs LCSTick older than 15 minutes plus permission. StartServiceJob is called on every
        /// pass and applies its own 15-minute check. The method returns true on every path that
        /// does not throw.
        /// </summary>
        public async Task<bool> ServiceBinderStartServices()
        {
            bool ServiceReRun = false;
            bool AllowFineLocation = false;
            BWSBAzureServices _Azure = new BWSBAzureServices();
            
            BWSButilitys _Utils = new BWSButilitys();
            _Utils.Vsaveset("SBSTick", DateTime.UtcNow.Ticks.ToString());

            // A missing SBS value leaves ServiceStart as it was. Only a stored value containing
            // "0" turns it off.
            string SBSString = await _Utils.Vretrieveset("SBS");
            if (SBSString != null)
            {
                if (SBSString.Contains("0"))
                {
                    ServiceStart = false;
                }
            }

            // When SetLocationEnabled is present, it overrides AllowFineLocation in both
            // directions. For example, AllowFineLocation "1" with SetLocationEnabled "0" ends as
            // false, and a missing SetLocationEnabled keeps the first result.
            string AllowFineLocationS = await _Utils.Vretrieveset("AllowFineLocation");
            if (AllowFineLocationS != null)
            {
                if (AllowFineLocationS.Contains("1"))
                {
                    AllowFineLocation = true;
                }
            }
            string SetLocationEnabled = await _Utils.Vretrieveset("SetLocationEnabled");
            if (SetLocationEnabled != null)
            {
                if (SetLocationEnabled.Contains("1"))
                {
                    AllowFineLocation = true;
                }
                else
                {
                    AllowFineLocation = false;
                }
            }
            if (ServiceStart == true)
            {
                string Ticks;
                // A missing key falls back to the current time, so the computed age is about zero
                // and the gated action is skipped. A stored value that is not a number makes
                // Convert.ToInt64 throw, and that exception leaves this method.
                string StringTicks = await Vretrieveset("SBSTick");
                if (StringTicks != null)
                {
                    Ticks = StringTicks;
                }
                else
                {
                    Ticks = DateTime.UtcNow.Ticks.ToString();
                }
                long NowTick = DateTime.UtcNow.Ticks;
                long OldTick = Convert.ToInt64(Ticks);
                long Diff = NowTick - OldTick;
                TimeSpan Duration = new TimeSpan(Diff);


                // Re-registration happens only when a stored FireBaseFlag is older than 120
                // minutes. For example, a stamp taken 121 minutes ago gives TotalMinutes 121 >
                // 120, so Register runs. This method never writes FireBaseFlag.
                StringTicks = await Vretrieveset("FireBaseFlag");
                if (StringTicks != null)
                {
                    Ticks = StringTicks;
                }
                else
                {
                    Ticks = DateTime.UtcNow.Ticks.ToString();
                }
                NowTick = DateTime.UtcNow.Ticks;
                OldTick = Convert.ToInt64(Ticks);
                Diff = NowTick - OldTick;
                TimeSpan DurationFB = new TimeSpan(Diff);
                if (DurationFB.TotalMinutes > 120)
                {
                    try
                    {
                        // Registration and the debug message share one try block, so a failure in
                        // either is swallowed and the rest of the pass still runs.
                        MyRegistrationService.Register(this);
                        await _Azure.CreateServiceBusMSG("StartingServicesBinder: FireBase Registrierung neu gestartet", "debug");
                    }
                    catch
                    {
                        //NOP
                    }
                   
                }

                // Here a missing LCSTick counts as "just now", so StartLocationServices is not
                // called from this path. StartLocationServices itself treats a missing LCSTick as
                // very old.
                StringTicks = await Vretrieveset("LCSTick");
                if (StringTicks != null)
                {
                    Ticks = StringTicks;
                }
                else
                {
                    Ticks = DateTime.UtcNow.Ticks.ToString();
                }
                NowTick = DateTime.UtcNow.Ticks;
                OldTick = Convert.ToInt64(Ticks);
                Diff = NowTick - OldTick;
                TimeSpan DurationLCS = new TimeSpan(Diff);

                // The non-short-circuit & evaluates both sides but gives the same result as &&. A
                // stamp taken 16 minutes ago, with location allowed, starts the location services.
                if (DurationLCS.TotalMinutes > 15 & AllowFineLocation == true)
                {
                    await StartLocationServices();
                }

               

                // StartServiceJob is async void and is not awaited, so this method carries on
                // before the preference read and job check inside it have finished.
                StartServiceJob();
            }

            if (GeoFenceAktiv.Contains("1") & GeoLicenseAktiv.Contains("1") & ServiceReRun == true)
            {
                var mainActivityIntent = new Android.Content.Intent(ApplicationContext, typeof(MainActivity));
                var _taskStackBuilder = Android.App.TaskStackBuilder.Create(this);
                _taskStackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
                _taskStackBuilder.AddNextIntent(mainActivityIntent);                
            }
            // Until StartLocationServices has loaded the flags they are all "0", so this block
            // does nothing on a pass that has not yet loaded them. When the licence is on and
            // either geofencing or tracking is on, MainActivity is restarted unless a reported
            // task has it as its base activity.
            if (GeoLicenseAktiv.Contains("1"))
            {
                if (GeoFenceAktiv.Contains("1") || TrackingOn.Contains("1"))
                {
                    // Collects the base activity class names of up to 100 tasks reported by the
                    // ActivityManager.
                    List<string> appTasks = ((Android.App.ActivityManager)GetSystemService(Context.ActivityService)).GetRunningTasks(100).Select(AppTask => AppTask.BaseActivity.ClassName).ToList();
                    bool StartMain = true;
                    if (appTasks.Count > 0)
                    {
                        foreach (var item in appTasks)
                        {
                            if (item.Contains("com.wNachrichtenSchwerbehinderungCo_5660707.MainActivity"))
                            {
                                StartMain = false;
                            }
                        }

                    }
                    else
                    {
                        // An empty task list goes straight to StartMainA, and clearing StartMain
                        // stops the check below from calling it a second time.
                        StartMainA(this);
                        StartMain = false;
                    }
                    if (StartMain)
                    {
                        StartMainA(this);

                    }
                }
            }
            


            return true;
        }

        /// <summary>
        /// Starts MainActivity only when the AutoRestart setting contains "1". A missing setting
        /// does nothing. NewTask is needed because the context here is a service, not an activity.
        /// As async void, callers do not wait for it.
        /// </summary>
        public async void StartMainA(Android.Content.Context context)
        {
            BWSButilitys utils = new BWSButilitys();
            bool Autostart = false;

            string Startstate = await utils.Vretrieveset("AutoRestart");
            if (Startstate != null)
            {
                if (Startstate.Contains("1") == true)
                {
                    Autostart = true;
                }
            }
            if (Autostart == true)
            {
                var mainActivityIntent = new Android.Content.Intent(context, typeof(MainActivity));
                mainActivityIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.FromBackground);
                context.StartActivity(mainActivityIntent);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: create the shared wake lock, register the system-event
        /// receiver, build the notification and its channel, enter the foreground, run the first
        /// pass and only then start the timer. As an async void override, it returns to the system
        /// at the first await, before the first pass completes.
        /// </summary>
        public override async void OnCreate()
        {
            base.OnCreate();

            PowerManager pm = (PowerManager)GetSystemService(PowerService);

            wakelock = pm.NewWakeLock(WakeLockFlags.Partial, "servicewakelock-ServiceBinderStartServices-StartingServiceBinder");
            // Turning reference counting off lets one Release free the lock no matter how many
            // Acquire calls came before. BinderDied relies on this when it releases at its end.
            wakelock.SetReferenceCounted(false);
            // All of these actions go to one BluetoothReceiver registered at runtime.
            // ACTION_TIME_TICK in particular is delivered only to receivers registered this way,
            // not through the manifest.
            IntentFilter systemEventFilter = new IntentFilter(Intent.ActionScreenOff);
            systemEventFilter.AddAction(Intent.ActionScreenOn);
            systemEventFilter.AddAction(Intent.ActionUserBackground);
            systemEventFilter.AddAction(Intent.ActionTimeTick);
            systemEventFilter.AddAction(Intent.ActionAllApps);
            systemEventFilter.AddAction(Intent.ActionAssist);
            systemEventFilter.AddAction(Intent.ActionView);
            systemEventFilter.AddAction(Intent.ActionMain);
            systemEventFilter.AddAction(Intent.ActionPackageRestarted);
            systemEventFilter.AddAction(Intent.ActionPackagesSuspended);
            systemEventFilter.AddAction(Intent.ActionPackagesUnsuspended);
            systemEventFilter.AddAction(Intent.ActionPickActivity);
            systemEventFilter.AddAction(Intent.ActionRun);
            systemEventFilter.AddAction(Intent.ActionUserForeground);
            systemEventFilter.AddAction(Intent.ActionLocaleChanged);
          
            BroadcastReceiver systemEventReceiver = new BluetoothReceiver();
            RegisterReceiver(systemEventReceiver, systemEventFilter);

            #region notification
            // The same id is used by both StartForeground calls. Posting again with this id
            // replaces the notification instead of adding a second one.
            int NOTIF_ID = 10;   // The Id for the notification can be changed if needed.
            String CHANNEL_NAME = "ServiceChannel";
            String CHANNEL_ID = "Service_channel_01";
            Java.Lang.ICharSequence name = new Java.Lang.String(CHANNEL_NAME);
           
            // From API 26 a notification must name a channel, so that builder gets CHANNEL_ID.
            // Older versions use the builder that takes no channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notification = new Android.App.Notification.Builder(this, CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.notification_template_icon_bg)
                .SetContentTitle(Resources.GetString(Resource.String.app_name))
                .SetContentText("Service Binder Service")
                .SetChannelId(CHANNEL_ID)
                .SetCategory("sys")
                .SetOngoing(true)
                .Build();
            }
            else
            {
                notification = new Android.App.Notification.Builder(this)
                .SetSmallIcon(Resource.Drawable.notification_template_icon_bg)
                .SetContentTitle(Resources.GetString(Resource.String.app_name))
                .SetContentText("Service Binder Service")
                .SetCategory("sys")
                .SetOngoing(true)
                .Build();
            }

            Android.App.NotificationManager notificationManager = Android.App.NotificationManager.FromContext(this);
            // The channel id must equal the one given to the builder, or the notification has no
            // channel to post to. Creating a channel that already exists does not change its
            // importance.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Android.App.NotificationChannel mChannel = new Android.App.NotificationChannel(CHANNEL_ID, name, Android.App.NotificationImportance.High);
                mChannel.EnableLights(true);
                mChannel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(mChannel);
            }

            // From API 33 the three-argument overload passes the location type, which has to match
            // the type declared in the service attribute. Older versions use the two-argument
            // form.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                StartForeground(NOTIF_ID, notification, Android.Content.PM.ForegroundService.TypeLocation);
            }
            else
            {
                StartForeground(NOTIF_ID, notification);
            }

            // This runs only after StartForeground, which must follow soon after a foreground
            // start. The settings reads below are asynchronous. Then timer repeats them every 30 s.
            await ServiceBinderStartServices();
            timer(this, EventArgs.Empty);
            #endregion

        }

        /// <summary>
        /// Loads the four licence and feature flags once, then starts LocationUpdateService as a
        /// foreground service. It does so only when the licence is on, geofencing or tracking is
        /// on, at least 6 minutes have passed since LCSTick, and the service is not already
        /// running. It never writes LCSTick. When called from ServiceBinderStartServices, the
        /// 15-minute gate there has already passed, so the 6-minute check holds as well.
        /// </summary>
        public async Task<bool> StartLocationServices()
        {

            BWSButilitys _Utils = new BWSButilitys();
            BWSBAzureServices _Azure = new BWSBAzureServices();

            if (SRRestRead == true)
            {
                // Each flag keeps the stored string exactly as it is, and a missing key resets it
                // to "0".
                string? GeoFenceAktivS = await _Utils.Vretrieveset("GeoFenceAktiv");
                if (GeoFenceAktivS != null)
                {
                    GeoFenceAktiv = GeoFenceAktivS.ToString();
                }
                else
                {
                    GeoFenceAktiv = "0";
                }


                string? GeoLicenseAktivS = await _Utils.Vretrieveset("GeoLicenseAktiv");
                if (GeoLicenseAktivS != null)
                {
                    GeoLicenseAktiv = GeoLicenseAktivS.ToString();
                }
                else
                {
                    GeoLicenseAktiv = "0";
                }


                string? TrackingOnS = await _Utils.Vretrieveset("TrackingOn");
                if (TrackingOnS != null)
                {
                    TrackingOn = TrackingOnS.ToString();
                }
                else
                {
                    TrackingOn = "0";
                }

                string? ADMLicenseS = await _Utils.Vretrieveset("ADMLicense");
                if (ADMLicenseS != null)
                {
                    ADMLicense = ADMLicenseS.ToString();
                }
                else
                {
                    ADMLicense = "0";
                }

                // Clearing the flag here means the block above runs once per service instance.
                SRRestRead = false;
            }


            // A missing LCSTick uses 1000 ticks, a moment in year 1, so the age comes out in the
            // hundreds of millions of minutes and the start goes ahead. A stamp taken 10 minutes
            // ago gives min 10 >= 6, which also starts the service.
            string Ticks;
            Ticks = "1000";
            string? LCSTick = await _Utils.Vretrieveset("LCSTick");
            if (LCSTick != null)
            {
                Ticks = LCSTick;
            }
            else
            {
                
                Ticks = "1000";

            }

            long NowTick = DateTime.UtcNow.Ticks;
            long OldTick = Convert.ToInt64(Ticks);
            long Diff = NowTick - OldTick;
            TimeSpan Duration = new TimeSpan(Diff);
            double min = Duration.TotalMinutes;

            if (GeoLicenseAktiv.Contains("1"))
            {

                if (GeoFenceAktiv.Contains("1") || TrackingOn.Contains("1"))
                {
                    if (min >= 6)
                    {
                        // The running check keeps a second start request away from a service that
                        // is already up. A service started with StartForegroundService must call
                        // StartForeground soon after it starts.
                        if (!IsServiceRunning(typeof(LocationUpdateService)))
                        {
                            var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(LocationUpdateService));
                            Android.App.Application.Context.StartForegroundService(intent);
                        }

                        // The debug message is sent whenever the 6-minute gate passes, including
                        // when the service was already running and nothing was started.
                        await _Azure.CreateServiceBusMSG("Jobscheduler: Location Service neu gestartet", "debug");
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Returns true at the first running service whose ShortClassName occurs as a substring of
        /// ClassTypeof.ToString(). An empty list returns false. Because the test is a substring
        /// match, a short name that is part of the type's full name is enough to match.
        /// </summary>
        public bool IsServiceRunning(Type ClassTypeof)
        {
            var UserPowerService = Android.App.Application.Context.GetSystemService(Context.ActivityService).Class.GetResource("UserPoweerService");

            var activityManager = (Android.App.ActivityManager)ApplicationContext.GetSystemService(ActivityService);
            var services = activityManager.GetRunningServices(int.MaxValue);
            foreach (var service in services)
            {
                if (ClassTypeof.ToString().Contains(service.Service.ShortClassName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Schedules ServiceJob under job id 376768 when SJTick is more than 15 minutes old. For
        /// example, a stamp from 20 minutes ago gives 20 &gt; 15 and scheduling proceeds. Every
        /// failure inside the try is swallowed. The method is async void, so its caller does not
        /// wait for it.
        /// </summary>
        public async void StartServiceJob()
        {
            BWSButilitys _Utils = new BWSButilitys();


            string SJTick = "0";
            string? SJString = await _Utils.Vretrieveset("SJTick");

            // A missing SJTick counts as long ago, so the first run schedules the job, and
            // ServiceJob stores SJTick when it runs.
            if (SJString != null)
            {
                SJTick = SJString;
            }

            long NowTick = DateTime.UtcNow.Ticks;
            long OldTick = Convert.ToInt64(SJTick);
            long Diff = NowTick - OldTick;
            TimeSpan Duration = new TimeSpan(Diff);

            if (Duration.TotalMinutes > 15)
            {

                try
                {
                    Java.Lang.Class javaClass = Java.Lang.Class.FromType(typeof(ServiceJob));
                    ComponentName serviceComponent = new ComponentName(Android.App.Application.Context, javaClass);
                    JobInfo.Builder jobInfo = new JobInfo.Builder(376768, serviceComponent);
                    // A persisted job survives a reboot, which requires the app to hold the
                    // boot-completed permission.
                    jobInfo.SetPersisted(true);
                    jobInfo.SetBackoffCriteria(JobInfo.DefaultInitialBackoffMillis, Android.App.Job.BackoffPolicy.Linear); //BACKOFF_POLICY_LINEAR
                    // 5 * 60 * 1000 = 300000 ms, so the job waits at least 5 minutes. 15 * 60 *
                    // 1000 = 900000 ms, so it must run within 15 minutes.
                    jobInfo.SetMinimumLatency(5 * 60 * 1000);
                    jobInfo.SetOverrideDeadline(15 * 60 * 1000);
                    
                    var jobScheduler = (JobScheduler)Android.App.Application.Context.GetSystemService(Context.JobSchedulerService);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        // GetPendingJob exists only from API 24, which is why this branch checks
                        // the version. A job that is already pending under id 376768 is left in
                        // place rather than rescheduled.
                        if (jobScheduler.GetPendingJob(376768) == null)
                        {
                            jobScheduler.Schedule(jobInfo.Build());
                        }
                    }
                    else
                    {
                        // Below API 24, scheduling with an id that is already in use replaces the
                        // existing job. SJTick is stamped here so the next 15 minutes skip this
                        // step.
                        jobScheduler.Schedule(jobInfo.Build());
                        await _Utils.Vsaveset("SJTick", DateTime.UtcNow.Ticks.ToString());
                    }
                }
                catch
                {
                    //NOP
                }
            }


        }
        /// <summary>
        /// Shows the toast only when the ADMLicense setting, read fresh from preferences rather
        /// than from the field, contains "1". The toast is posted to the main looper because
        /// callers such as the timer run on background threads that have no looper.
        /// </summary>
        public async void SendToast(string message)
        {
            string ADMON = "0";
            BWSButilitys _Utils = new BWSButilitys();
            string? ADMLicenseS = await _Utils.Vretrieveset("ADMLicense");
            if (ADMLicenseS != null)
            {
                ADMON = ADMLicenseS.ToString();
            }
            else
            {
                ADMON = "0";

            }

            if (ADMON.Contains("1"))
            {
                _ = new Handler(Looper.MainLooper).Post(() =>
             {
                 Android.Widget.Toast.MakeText(this, message, Android.Widget.ToastLength.Long).Show();
             });
            }

            
        }

        //=================================================BinderDestroy==================================================================
        //=================================================BinderDeath====================================================================

        public async void BinderDied()
        {
            // Runs as the IBinderDeathRecipient callback when a linked binder dies. It holds the
            // wake lock, waits 10000 ms, runs one full pass of ServiceBinderStartServices, sends a
            // debug message and then releases the lock. Since the lock is not reference counted,
            // the final Release also frees any hold taken by SetWakeLock.
            try
            {
                // Uses the field wakelock, made here only if OnCreate has not. It is held without a
                // timeout across the 10 s delay and the start sequence, until Release at the end.
                PowerManager manager = (PowerManager)GetSystemService(PowerService);
                wakelock ??= manager.NewWakeLock(WakeLockFlags.Partial, "servicewakelock-ServiceBinderStartServices-StartingServiceBinder");
                wakelock.SetReferenceCounted(false);
                wakelock.Acquire();

            }
            catch
            {
                //NOP
            }
            BWSBAzureServices _Azure = new BWSBAzureServices();
            await Task.Delay(10000);
            await ServiceBinderStartServices();

            await _Azure.CreateServiceBusMSG("StartingServicesBinder: Binder died recipient", "debug");
            try
            {
                // Release throws when the lock is not held, and the catch swallows that, so
                // Dispose is also skipped in that case.
                wakelock.Release();
                wakelock.Dispose();
            }
            catch
            {
                //NOP
            }
        }
        //=================================================BinderDeath====================================================================

        public async Task<bool> Vsaveset(string VarName, string value)
        {
            // Writes a single string on a thread-pool thread under thisLock to the MultiProcess
            // preferences file that the rest of the app reads. The method always returns true
            // unless the write throws.
            return await Task.Run(() => { // The Run method results in an await warning, so I added the Task.Run 
                lock (thisLock)
                {
                    var editor = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    editor.PutString(VarName, value);
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return (true);

                }
            });
        }

        public async Task<string> Vretrieveset(string VarName)
        {
            // Returns null when the key is absent. Every caller here treats null as "not set" and
            // falls back to a default.
            return await Task.Run(() =>
            { // The Run method results in an await warning, so I added the Task.Run 

                var sharedUPref = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return (sharedUPref.GetString(VarName, null));
            });
        }
        /// <summary>
        /// The age is computed before Task.Run, so it uses the time of the call, not the time the
        /// task runs. A tick count from 90 minutes ago gives 90.0, and a tick count in the future
        /// gives a negative value.
        /// </summary>
        public Task<double> TickToMinutes(long Ticks)
        {
            long NowTick = DateTime.UtcNow.Ticks;
            long OldTick = Ticks;
            long Diff = NowTick - OldTick;
            TimeSpan Duration = new TimeSpan(Diff);
         

            return Task.Run(() =>
            { // The Run method results in an await warning, so I added the Task.Run 

                return Duration.TotalMinutes;
            });
        }
    }



    //=================================================Azure Part====================================================================
    //=========================================================================================================================
    public class BWSBConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }
        public BWSBConnectionStringUtility(string connectionString)
        {
            var parts = connectionString.Split(';');
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Endpoint"))
                {
                    this.Endpoint = "https" + parts[i].Substring(11);
                }
                if (parts[i].StartsWith("SharedAccessKeyName"))
                {
                    this.SasKeyName = parts[i].Substring(20);
                }
                if (parts[i].StartsWith("SharedAccessKey"))
                {
                    this.SasKeyValue = parts[i].Substring(16);
                }
            }
        }
    }

    /// <summary>
    /// Posts text messages to Service Bus queues through HTTP with a SAS token. CreateServiceBusMSG
    /// overwrites the connectionString and serviceNameSpace fields for some queue names, and those
    /// changes stay in the instance. Every caller in this file creates a new instance for each use.
    /// </summary>
    class BWSBAzureServices
    {

        private readonly string _queueName = "geo1";
        private readonly string _connectionString = "Endpoint=sb://samplequeueing.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";

        #region SendServiceBusMSGCO


        //-----------------------------------------Code------------------------------------------

        private string connectionString = "Endpoint=sb://samplequeueing.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<shared-access-key>";
        private string queueName = "geo1";

        /// <summary>
        /// Used as the host label in both the request URI and the signed resource, so it has to
        /// name the same namespace as the connection string currently in use.
        /// </summary>
        private string serviceNameSpace = "samplequeueing";

        private string subscriptionName = "GeoDeviceMonitor";
        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }



        private HttpClient httpClient;

        /// <summary>
        /// QueueName is the queue path in both the URI and the signed resource. For "debug", the
        /// message is sent with an SRNummer prefix when DebugSwitch contains "1" and is suppressed
        /// for any other switch value. If SRNummer or DebugSwitch is missing, the message is sent
        /// without a prefix. Other queue names switch to a second namespace, and "emergency" sets
        /// its own key. The method always returns true, and errors are swallowed.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            BWSButilitys _utils = new BWSButilitys();

            
            bool SendSwitch = true;
            string? SRNummerS = await _utils.Vretrieveset("SRNummer");

            string? DebugSwitchS = await _utils.Vretrieveset("DebugSwitch");
            if (QueueName.Contains("debug"))
            {
                if(SRNummerS != null & DebugSwitchS != null)
                {
                    if (DebugSwitchS.Contains("1"))
                    {
                        SendSwitch = true;

                        IncommingMSG = SRNummerS + ": " + IncommingMSG;
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }
              
                
            }
            else
            {

                connectionString = "Endpoint=sb://samplemessaging.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=<shared-access-key>;EntityPath=geo1";
                serviceNameSpace = "samplemessaging";
            }

            if (QueueName.Contains("emergency"))
            {

                connectionString = "Endpoint=sb://samplemessaging.servicebus.windows.net/;SharedAccessKeyName=SendListner;SharedAccessKey=<shared-access-key>;EntityPath=emergency";
                serviceNameSpace = "samplemessaging";
            }



            if (SendSwitch == true)
            {
                try
                {
                    // The local time and a colon are placed in front of the text, giving a message
                    // of the form "time:text".
                    string message = $"{DateTime.Now}:" + IncommingMSG;
                    string requestUri = $"https://{serviceNameSpace}.servicebus.windows.net/{QueueName}/messages?timeout=60";
                    string contenttype = "application/atom+xml;type=entry;charset=utf-8";

                    // A new client is created on each call with a 5-minute timeout. The
                    // "timeout=60" query parameter is a separate value sent to the broker.
                    httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                    // TimeToLive 30 asks the broker to drop the message if it is not received
                    // within 30 seconds.
                    string brokerProperties = "{ \"State\":\"Active\",\"TimeToLive\":30}";
                    var sas = GetSasToken(QueueName);
                    {
                        httpClient.DefaultRequestHeaders.Clear();
                        httpClient.DefaultRequestHeaders.Add("Authorization", sas);
                        httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                        httpClient.DefaultRequestHeaders.Add("Priority", "High");
                        // Content-Type is a content header, which the typed request-header
                        // collection rejects through Add, so it is added here without validation.
                        httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", contenttype);
                    }
                    var content = new StringContent(message, System.Text.Encoding.UTF8);

                     // The status code is not examined, so any HTTP response, whatever its status,
                     // ends the send with the method still returning true.
                     HttpResponseMessage response = await httpClient.PostAsync(requestUri, content);
                     string responseString = await response.Content.ReadAsStringAsync();


                }
                catch (HttpRequestException http)
                {
                    //NOP
                }
                catch
                {
                    //NOP
                }
            }
            return (true);
        }
        private string GetSasToken(string resourceName)
        {

            var dict = connectionString.Split(';').ToDictionary((i => i.Split(new char[] { '=' }, 2)[0]), (i => i.Split(new char[] { '=' }, 2)[1]));
            this.SharedAccessKeyName = dict["SharedAccessKeyName"];
            this.SharedAccessKey = dict["SharedAccessKey"];

            // The expiry is seconds since the Unix epoch plus 20 minutes. The checked cast throws
            // once that number no longer fits in an int.
            var TTLValue = checked((int)DateTime.UtcNow.AddMinutes(20.0).Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            string resource = "https://" + this.serviceNameSpace + ".servicebus.windows.net/" + resourceName;
            string signature = GetSignature(resource, this.SharedAccessKey);
            // The broker checks sig against the sr and se values, so the se written here must be
            // the same number that GetSignature signed.
            return string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}", WebUtility.UrlEncode(resource), WebUtility.UrlEncode(signature), TTLValue, this.SharedAccessKeyName);
        }
        private static string GetSignature(string url, string key)
        {
            checked
            {
                // This computes its own expiry as now plus 20 minutes, in whole seconds since the
                // epoch, the same way GetSasToken does.
                int expiry = (int)DateTime.UtcNow.AddMinutes(20.0).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                // The string to sign is the URL-encoded resource, a newline and the expiry. It is
                // hashed with HMAC-SHA256 over the UTF-8 bytes of the key and returned as Base64.
                string stringToSign = WebUtility.UrlEncode(url) + "\n" + expiry.ToString();
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] keyBytes = encoding.GetBytes(key);
                byte[] dataToSignBytes = encoding.GetBytes(stringToSign);
                using (HMACSHA256 hmacsha256 = new HMACSHA256(keyBytes))
                {
                    return Convert.ToBase64String(hmacsha256.ComputeHash(dataToSignBytes));
                }
            }
        }


        #endregion SendServiceBusMSGCO
    }
    //=========================================================================================================================

    //========================================================================================================================
    //==============================Binder=====================================================================================
    //========================================================================================================================
    public class ServiceBinderListnerBinder : Android.OS.Binder
    {
        /// <summary>
        /// Wraps the service so that a client bound within the same process can reach the instance
        /// through Service. This class never sets IsBound; only its users do.
        /// </summary>
        protected ServiceBinderListner service;
        public ServiceBinderListner Service
        {
            get { return service; }
        }
        public bool IsBound { get; set; }
        public ServiceBinderListnerBinder(ServiceBinderListner service)
        {
            this.service = service;
        }
    }


    /// <summary>
    /// Provides the same preference read and write as the service's own methods, on the same
    /// "NEUSP" file. Callers create a new instance each time, so its per-instance lock orders only
    /// writes made through a single instance.
    /// </summary>
    internal class BWSButilitys
    {
        public async Task<bool> Vsaveset(string VarName, string value)
        {
            return await Task.Run(() => { // The Run method results in an await warning, so I added the Task.Run 
                lock (thisLock)
                {
                    var editor = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    editor.PutString(VarName, value);
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return (true);
                }
            });
        }
        public async Task<string> Vretrieveset(string VarName)
        {
            return await Task.Run(() =>
            { // The Run method results in an await warning, so I added the Task.Run 

                var sharedUPref = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                return (sharedUPref.GetString(VarName, null));
            });
        }
        private readonly object thisLock = new object();


    }
    //========================================================================================================================
    //================================StringParsing=================================
    //========================================================================================================================
    public class BWSBStringParsing
    {
        /// <summary>
        /// Uses plain string search, not an XML parser, so a start tag with attributes is not
        /// found, and with nested tags of the same name the first closing tag ends the match.
        /// </summary>
        public String Parsing(string ParsingText, string SearchText)
        {
            int StartIndex = 0;
            int EndIndex = 0;
            string startTag = "<" + SearchText + ">";
            string endTag = "</" + SearchText + ">";
            string TParsed = "";

            // The end tag search starts at index 1. On an empty ParsingText that index lies past
            // the end, and IndexOf throws outside the try. Only the first pair of tags is used.
            // Example: "x<a> 5 </a>" with "a" gives StartIndex 4 and EndIndex 7, and so "5".
            StartIndex = ParsingText.IndexOf(startTag) + startTag.Length;
            EndIndex = ParsingText.IndexOf(endTag, 1);
            try
            {
                // A missing end tag gives EndIndex -1 and a negative length, which the catch turns
                // into an empty result; a missing start tag leaves StartIndex below the tag's
                // length and gives an empty result too.
                TParsed = StartIndex < startTag.Length ? "" : ParsingText.Substring(StartIndex, EndIndex - StartIndex).Trim();
            }
            catch (ArgumentOutOfRangeException)
            {
                TParsed = "";
            }
            // An empty element and a missing tag both return "", so callers cannot tell them
            // apart.
            return TParsed;
        }
    }
    //========================================================================================================================
    //================================CharConverters=================================
    //========================================================================================================================
    public class BWSBCharConverters
    {
        /// <summary>
        /// Replaces two-character sequences back with single German letters, the section sign and
        /// an apostrophe. None of the patterns contain regex metacharacters, so each matches as
        /// literal text. The sequences that begin with "Ã" have to run before the lone "Ã" pattern
        /// near the end, which would otherwise consume their first character.
        /// </summary>
        public string ConverterToUTF8(string text)
        {

            text = Regex.Replace(text, "Ã„", "Ä");
            text = Regex.Replace(text, "Ã–", "Ö");
            text = Regex.Replace(text, "Ãœ", "Ü");
            text = Regex.Replace(text, "Ã¤", "ä");
            text = Regex.Replace(text, "Ã¶", "ö");
            text = Regex.Replace(text, "Ã¼", "ü");
            text = Regex.Replace(text, "Â§", "§");
            text = Regex.Replace(text, "ÃŸ", "ß");
            text = Regex.Replace(text, "Ã", "ß");
            text = Regex.Replace(text, "â", "'");
            return text;
        }
        /// <summary>
        /// Applies the reverse mapping, turning each letter into its two-character sequence, for
        /// example "Ä" into "Ã„". The apostrophe becomes the single character "â".
        /// </summary>
        public string ConverterFromUTF8(string text)
        {
            text = Regex.Replace(text, "Ä", "Ã„");
            text = Regex.Replace(text, "Ö", "Ã–");
            text = Regex.Replace(text, "Ü", "Ãœ");
            text = Regex.Replace(text, "ä", "Ã¤");
            text = Regex.Replace(text, "ö", "Ã¶");
            text = Regex.Replace(text, "ü", "Ã¼");
            text = Regex.Replace(text, "§", "Â§");
            text = Regex.Replace(text, "ß", "ÃŸ");
            text = Regex.Replace(text, "'", "â");
            return text;
        }
        public double ConvertToDouble(string InputString)
        {

            if (InputString.Length == 0)
            {
                return 0;
            }

            bool WithDecimalValue = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            {
                WithDecimalValue = true;
            }
            double asIs = Convert.ToDouble(InputString);
            double withComma = Convert.ToDouble(InputString.Replace(".", ","));
            double withDot = Convert.ToDouble(InputString.Replace(",", "."));

            // The first form whose ToString reproduces the input is returned. For example, "7"
            // gives 7, and "1,5" in a culture that uses a comma as the decimal separator
            // round-trips to 1.5.
            if (asIs.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            if (withComma.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            if (withDot.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            // Decimal input that did not round-trip lands here. For example, "2.5" in such a
            // culture reads the dot as a group separator, so asIs is 25 with no separator.
            // withComma is 2.5, which prints as "2,5", so 2.5 is returned.
            if (WithDecimalValue)
            {
                if (asIs.ToString().Contains(".") || asIs.ToString().Contains(","))
                {
                    return asIs;
                }
            }

            if (WithDecimalValue)
            {
                if (withComma.ToString().Contains(".") || withComma.ToString().Contains(","))
                {
                    return withComma;
                }
            }
            if (WithDecimalValue)
            {
                if (withDot.ToString().Contains(".") || withDot.ToString().Contains(","))
                {
                    return withDot;
                }
                // This is reached only when none of the three forms prints with a separator. The
                // dot form is then parsed with the invariant culture.
                return System.Convert.ToDouble(InputString.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }


            return 0;
        }

        /// <summary>
        /// Contains no await, so the download and decoding run synchronously on the caller's
        /// thread. It returns null when the data is empty, when DecodeByteArray cannot decode the
        /// bytes, or when any exception is swallowed by the catch.
        /// </summary>
        public async Task<Android.Graphics.Bitmap> GetPicandConvert(string ToastPictureURL)
        {
           
           

            Bitmap imageBitmap = null;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    var imageBytes = webClient.DownloadData(ToastPictureURL);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                    return (imageBitmap);
                }

            }
            catch
            {
                //NOP
            }
            return (imageBitmap);
        }

    }



}
