using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using Android.Util;
using AndroidX.Core.Content;
using AndroidX.LocalBroadcastManager.Content;
using Java.Lang;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;

namespace AlvaVel.Services
{
    /// <summary>
    /// Exported, and protected by BIND_JOB_SERVICE, so only a holder of that permission can start
    /// or bind the service. The intent filter action equals the service name, so an explicit action
    /// string reaches it.
    /// </summary>
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.Services.LocationUpdateService",
                 Permission = "android.permission.BIND_JOB_SERVICE",
                 Exported = true,
                 ForegroundServiceType = Android.Content.PM.ForegroundService.TypeLocation,
                 Enabled = true),
    IntentFilter(new[] { "com.wNachrichtenSchwerbehinderungCo_5660707.Services.LocationUpdateService" })]
    public class LocationUpdateService : Service
    {
        const string TAG = "LocationUpdateService";

        public bool ToastNotifySend = false;

        public string GeoFenceSet;
        public string GeoFenceAktiv;
        public string GeoFenceSMS;
        public string GeoFenceToast;
        public string GeoFenceLali1;
        public string GeoFenceLong1;
        public string GeoFenceR1;
        public string GeoFenceR2;
        public string GeoFenceR3;
        public string GeoMSGID;
        public string TrackingOn;
        public string LTMODE;
        public string CTMODE;
        public string AlertSMSText;

        public double LalitudeNow = 0;
        public double LongitudeNow = 0;
        public bool setGeo = false;

        public double _Entfernung;
        public bool smsSend = false;
        public bool LocInit = false;
        public bool ServiceInitReady = false;

        Notification notification;

        public Android.Locations.Location lastLocation;

        Android.Locations.Location UpdatedLocation;
        protected Android.Locations.LocationManager LocMgr;
        Android.Locations.LocationManager LocationLocMGR;

        IBinder binder;
        IFusedLocationProviderClient FusedLocationClient;
        LocationCallback LocationCallback;
        Handler ServiceHandler;
        HandlerThread handlerThread;

        public Android.Locations.Location Location;
        LocationRequest LocationRequest;

        bool ChangingConfiguration = false;
        bool StartReqestPending;

        const string LocationPackageName = "com.wNachrichtenSchwerbehinderungCo_5660707";

        // Broadcast action and extra key. Receivers of the location broadcast must use these exact
        // strings.
        public const string ActionBroadcast = LocationPackageName + ".LocationChangebroadcast";
        public const string ExtraLocation = LocationPackageName + ".location";

        const string ExtraStartedFromNotification = LocationPackageName + ".started_from_notification";

        double GLUTimer = 0;

        bool IsGpsEnabled;
        bool IsNetworkEnabled;
        int wakelockcount;

        private Android.OS.PowerManager.WakeLock wakelock;
        System.Timers.Timer _timer;

        public string SBLalitude = "0";
        public string SBLongitude = "0";
        public string DeviceID = "0";
        public string GeoSearchMe = "0";

        public bool SRRestRead = true;
        public bool ReturnSender = true;
        bool ServiceStart = true;

        readonly List<GpsList> _gpsList = new List<GpsList>();

        public string Tag = "LocationUpdateService";

        object thisLock = new object();

        // Millisecond intervals for the fused request. 720000 ms is 12 minutes and 180000 ms is 3
        // minutes. Both can be overwritten from stored settings.
        long UpdateIntervalInMilliseconds = 720000;
        long FastestUpdateIntervalInMilliseconds = 180000;

        // The foreground notification is started before the intent is read. On a sticky restart
        // the intent can be null, and the resulting exception is swallowed here.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                StartForeGroundNotify();
                Log.Info(Tag, "Service started");
                // When the service is started from the notification's action, location updates are
                // removed and the service stops itself.
                var startedFromNotification = intent.GetBooleanExtra(ExtraStartedFromNotification, false);
                if (startedFromNotification)
                {
                    RemoveLocationUpdates();
                    StopSelf();
                }
            }
            catch 
            {
            }

            // Sticky asks the system to recreate the service after it is killed.
            return (StartCommandResult.Sticky);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ChangingConfiguration = true;
        }

        public async void StartLocationUpdates()
        {
            if (LocMgr == null)
            {
                LocMgr = GetSystemService(LocationService) as Android.Locations.LocationManager;
                IsGpsEnabled = LocMgr.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);
                IsNetworkEnabled = LocMgr.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider);
            }

            BWSUSAzureServices AzureDB = new BWSUSAzureServices();
            await AzureDB.CreateServiceBusMSG("Now sending location updates", "debug");
        }

        List<double> distanceList = new List<double>();

        public LocationUpdateService()
        {
            binder = new LocationUpdateServiceBinder(this);
        }

        public override IBinder OnBind(Intent intent)
        {
            BWSUSAzureServices AzureDB = new BWSUSAzureServices();
            BWSUSutilitys bWLUSutilitys = new BWSUSutilitys();
            _ = AzureDB.CreateServiceBusMSG("LocationUpdate-Client now bound to service", "debug");
            binder = new LocationUpdateServiceBinder(this);
            return binder;
        }

        // Posts the ongoing notification with id 10 and enters the foreground. OnUnbind reuses the
        // same id and channel, so it replaces this notification rather than adding a second one.
        private async System.Threading.Tasks.Task<bool> StartForeGroundNotify()
        {
            int notifyID = 10;

            ICharSequence name = new Java.Lang.String("ServiceChannel"); 
            string id = "Service_channel_01";

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notification = new Notification.Builder(Application.Context, id)
                    .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienste gestartet.")
                    .SetChannelId(id)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }
            else
            {
                notification = new Notification.Builder(Application.Context)
                    .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienste gestartet.")
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }

            NotificationManager notificationManager = NotificationManager.FromContext(this);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Creating a channel that already exists does not change its importance or other
                // settings once the channel has been created. Changing them needs a new channel
                // id.
                NotificationChannel channel = new NotificationChannel(id, name, NotificationImportance.High);
                channel.EnableLights(true);
                channel.EnableVibration(true);

                notificationManager.CreateNotificationChannel(channel);
            }

            var retBatt = await Vretrieveset("SetBackLocationAllways");
            if(retBatt != null)
            {
                retBatt.Contains("1");
            }

            bool runPosPerm = false;
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    #pragma warning disable CA1416
                    // From API 33 on, the location foreground type is passed explicitly. It has to
                    // match ForegroundServiceType in the Service attribute.
                    StartForeground(notifyID, notification, Android.Content.PM.ForegroundService.TypeLocation);
                    #pragma warning restore CA1416
                }
                else
                {
                    StartForeground(notifyID, notification);
                }
            }
            catch
            {
                // Failing to enter the foreground is recorded as "0" under
                // "SetBackLocationAllways", so the app can see that background location is not
                // running.
                runPosPerm = true;
            }

            if (runPosPerm)
            {
                runPosPerm = false;
                _ = Vsaveset("SetBackLocationAllways", "0");
            }

            return true;
        }

        public async void OnNewLocation(Android.Locations.Location location)
        {
            BWSUSAzureServices _Azure = new BWSUSAzureServices();
            Log.Info(Tag, "New location: " + location);
            Location = location;
            UpdatedLocation = location;

            double ts = 0;
            if (GLUTimer == 0)
            {
                ts = 0;
            }
            else
            {
                // Ticks are converted to the minutes elapsed since then. A tick value in the
                // future gives a negative result, which skips the re-read.
                ts = await TickToMinutes(Convert.ToInt64(GLUTimer));
            }
            // Geofence settings are re-read on the first fix (GLUTimer is 0) and then at most
            // every 5 minutes. GLUTimer holds UTC ticks from the last re-read.
            if (ts > 5 || ts == 0)
            {
                await ReadGeofenceSettings();
                GLUTimer = Convert.ToInt64(System.DateTime.UtcNow.Ticks.ToString());
            }

            await Vsaveset("LCSTick", System.DateTime.UtcNow.Ticks.ToString());

            try
            {
                if (GeoFenceSet == null)
                {
                    GeoFenceSet = "0";
                }
                // Until a geofence is set, the first fix received becomes the reference point and
                // stays it for later fixes. Once a geofence is set, every fix is measured against
                // the stored geofence centre strings.
                if (GeoFenceSet.Contains("0") && setGeo == false)
                {
                    LalitudeNow = location.Latitude;
                    LongitudeNow = location.Longitude;
                }
                else if (!GeoFenceSet.Contains("0"))
                {
                    LalitudeNow = ConvertToDouble(GeoFenceLali1);
                    LongitudeNow = ConvertToDouble(GeoFenceLong1);
                }
                setGeo = true;

                // lastLocation is assigned only while it is null. The distance below is therefore
                // always measured from the first fix this instance received.
                if (lastLocation == null)
                {
                    lastLocation = location;
                }

                float nDistance = 0;

                if (location.DistanceTo(lastLocation) != 0)
                {
                    nDistance = location.DistanceTo(lastLocation);
                }

                // Only distinct distances are kept. Once two have been collected, their difference
                // becomes the track entry's distance and the list is cleared.
                if (distanceList.Contains(nDistance) != true)
                {
                    distanceList.Add(nDistance);
                }

                // The distance helper returns kilometres, so multiplying by 1000 gives metres.
                // Every radius compared against this value (GeoFenceR1, GeoFenceR2) is therefore
                // read as metres. Example: 0.25 km becomes 250 m.
                double Entfernung = 1000 * GetDistanceBetweenTwoPoints(location.Latitude, location.Longitude, LalitudeNow, LongitudeNow);

                await Vsaveset("StoreLalitude", location.Latitude.ToString());
                await Vsaveset("StoreLongitude", location.Longitude.ToString());
                await Vsaveset("Entfernung", Entfernung.ToString());
                await Vsaveset("StoreAltitude", string.Format("{0,5:0.00}", location.Altitude));
                await Vsaveset("StoreSpeed", string.Format("{0,5:0.00}", location.Speed));

                var ret = await Vretrieveset("LSUpdate");
                if (ret != null)
                {
                    if (ret.Contains("1"))
                    {
                        // "LSUpdate" containing "1" forces the stored geofence, device and
                        // interval values to be read again in this update.
                        SRRestRead = true;
                    }
                }

                if (SRRestRead == true)
                {
                    #region Loclist
                    var RET = await Vretrieveset("GeoFenceLali1");
                    if (RET != null)
                    {
                        GeoFenceLali1 = RET.ToString();
                    }
                    else
                    {
                        // These defaults apply only when a key is absent and mirror those in
                        // ReadGeofenceSettings. Keep both places in step.
                        GeoFenceLali1 = "34.761347";
                    }
                    var RET1 = await Vretrieveset("GeoFenceLong1");
                    if (RET1 != null)
                    {
                        GeoFenceLong1 = RET1.ToString();
                    }
                    else
                    {
                        GeoFenceLong1 = "-40.973976";
                    }
                    var RET2 = await Vretrieveset("GeoFenceR1");
                    if (RET2 != null)
                    {
                        GeoFenceR1 = RET2.ToString();
                    }
                    else
                    {
                        GeoFenceR1 = "100";
                    }
                    var RET3 = await Vretrieveset("GeoFenceR2");
                    if (RET3 != null)
                    {
                        GeoFenceR2 = RET3.ToString();
                    }
                    else
                    {
                        GeoFenceR2 = "500";
                    }
                    var RET4 = await Vretrieveset("GeoFenceR3");
                    if (RET4 != null)
                    {
                        GeoFenceR3 = RET4.ToString();
                    }
                    else
                    {
                        GeoFenceR3 = "100";
                    }
                    var RET5 = await Vretrieveset("DeviceID");
                    if (RET5 != null)
                    {
                        DeviceID = RET5.ToString();
                    }
                    var RET6 = await Vretrieveset("GeoSearchMe");
                    if (RET6 != null)
                    {
                        GeoSearchMe = RET6.ToString();
                    }

                    bool GPSUpdateReq = false;
                    var RET7 = await Vretrieveset("GPSUpdate");
                    if (RET7 != null)
                    {
                        if(RET7.Contains("1"))
                        {
                             GPSUpdateReq = true;
                        }
                        else
                        {
                             GPSUpdateReq = false;
                        }
                    }

                    string RUpdateIntervalInMilliseconds = "";
                    string RFastestUpdateIntervalInMilliseconds = "";

                    // Intervals are reloaded only after the location request exists (LocInit),
                    // after one full pass has completed (ServiceInitReady), and when the app has
                    // flagged "GPSUpdate". The flag is reset to "0" below, so each request is
                    // applied once.
                    if (LocInit == true && ServiceInitReady == true && GPSUpdateReq == true)
                    {
                        RUpdateIntervalInMilliseconds = "";
                        RFastestUpdateIntervalInMilliseconds = "";

                        var IUpdateIntervalInMilliseconds = await Vretrieveset("UpdateIntervalInMilliseconds");
                        if (IUpdateIntervalInMilliseconds != null)
                        {
                            RUpdateIntervalInMilliseconds = IUpdateIntervalInMilliseconds.ToString();
                        }
                        var RetFastestUpdateIntervalInMilliseconds = await Vretrieveset("FastestUpdateIntervalInMilliseconds");
                        if (RetFastestUpdateIntervalInMilliseconds != null)
                        {
                            RFastestUpdateIntervalInMilliseconds = RetFastestUpdateIntervalInMilliseconds.ToString();
                        }
                        
                        // Both keys must be present before either interval changes. A single
                        // stored value is ignored and the current fields are written back.
                        if (IUpdateIntervalInMilliseconds != null && RetFastestUpdateIntervalInMilliseconds != null)
                        {
                            // Truncating first lets values such as "720000.0" or "720000,0" parse
                            // as whole milliseconds. Int64.Parse would reject the fraction.
                            RUpdateIntervalInMilliseconds = (System.Math.Truncate(ConvertToDouble(RUpdateIntervalInMilliseconds))).ToString();
                            RFastestUpdateIntervalInMilliseconds = (System.Math.Truncate(ConvertToDouble(RFastestUpdateIntervalInMilliseconds))).ToString();

                            #pragma warning disable CA1307 
                            UpdateIntervalInMilliseconds = Int64.Parse(RUpdateIntervalInMilliseconds);
                            FastestUpdateIntervalInMilliseconds = Int64.Parse(RFastestUpdateIntervalInMilliseconds);
                            #pragma warning restore CA1307 
                        }

                        // LocationRequest exists only when OnCreate ran with location enabled.
                        // LocInit guards this line, because LocInit is set only by
                        // CreateLocationRequest.
                        LocationRequest.SetInterval(UpdateIntervalInMilliseconds);
                        LocationRequest.SetFastestInterval(FastestUpdateIntervalInMilliseconds);
                        LocationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);

                        bool SetLocationEnabled = false;
                        var ret3 = await Vretrieveset("SetLocationEnabled");
                        if (ret3 != null)
                        {
                            if (ret3.Contains("1"))
                            {
                                SetLocationEnabled = true;
                            }
                            else
                            {
                                SetLocationEnabled = false;
                            }
                        }
                        if (SetLocationEnabled == true)
                        {
                            // The fused client takes a copy of the request, so the new intervals
                            // apply once it is handed over again.
                            RequestLocationUpdates();
                        }
                        // The values written back are the ones the request now holds, so stored
                        // settings and the active request stay in sync.
                        await Vsaveset("UpdateIntervalInMilliseconds", LocationRequest.Interval.ToString());
                        await Vsaveset("FastestUpdateIntervalInMilliseconds", LocationRequest.FastestInterval.ToString());

                        await Vsaveset("GPSUpdate", "0");
                    }
                    // This is set after the interval check, so the very first pass never reloads
                    // intervals, even if "GPSUpdate" is "1".
                    if (ServiceInitReady == false)
                    {
                        ServiceInitReady = true;
                    }

                    var ret2 = await Vretrieveset("TrackingOn");
                    TrackingOn = ret2;
                    // "LSUpdate" is cleared after a full re-read. Another forced refresh needs
                    // someone to set it back to "1".
                    await Vsaveset("LSUpdate", "0");
                    #endregion
                }

                var ret4 = await Vretrieveset("LCS");
                if (ret4 != null)
                {
                    if (ret4.Contains("0"))
                    {
                        // This only lowers the flag. Nothing in this method sets ServiceStart back
                        // to true.
                        ServiceStart = false;
                    }
                }

                var ret5 = await Vretrieveset("LTMODE");
                LTMODE = ret5;
                var ret6 = await Vretrieveset("CTMODE");
                CTMODE = ret6;

                // The inner radius has a 10 m margin. With R1 = "100", the alarm, SMS, toast and
                // trigger flags are cleared only once the distance drops below 90 m. A stored value
                // such as "100.5" is read with its fraction.
                if (Entfernung < (ConvertToDouble(GeoFenceR1) - 10))
                {
                    await Vsaveset("SendAlarm", "0");
                    await Vsaveset("smsSend", "0");
                    await Vsaveset("toastSend", "0");
                    await Vsaveset("GeoTrigger", "0");
                    await Vsaveset("smsSend", "0");
                }

                bool PushSender = false;
                // A position report is considered only inside the ring between R1 and R2, and only
                // when the distance has changed by more than 10 m since the last value stored in
                // _Entfernung. _Entfernung is updated only inside this branch, so movement outside
                // the ring does not reset the comparison.
                if (Entfernung < (Convert.ToDouble(GeoFenceR2)) && Entfernung > (Convert.ToDouble(GeoFenceR1)) && System.Math.Abs(Entfernung - _Entfernung) > 10)
                {
                    string Lalitude = location.Latitude.ToString();
                    string Longitude = location.Longitude.ToString();

                    if (LTMODE != null)
                    {
                        if (LTMODE.Contains("1"))
                        {
                            string RetTrackTick2 = "0";

                            var retTrackTick = await Vretrieveset("TrackTick");
                            if (retTrackTick != null)
                            {
                                RetTrackTick2 = retTrackTick.ToString();
                            }
                            else
                            {
                                RetTrackTick2 = System.DateTime.UtcNow.Ticks.ToString();
                                await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                            }

                            long ASTicks = System.DateTime.UtcNow.Ticks;
                            long StickSBTicks = Convert.ToInt64(RetTrackTick2);
                            long ScalculatedTicks = ASTicks - StickSBTicks;
                            System.TimeSpan ScalTime = new System.TimeSpan(ScalculatedTicks);

                            // Reports are throttled to at most one per minute using the stored
                            // tick value. One minute is 600,000,000 ticks, because a tick is 100
                            // ns. If "TrackTick" was missing, it was just seeded with the current
                            // time, so the first pass after seeding never sends.
                            if (ScalTime.TotalMinutes > 1)
                            {
                                // The message is a colon-separated record: device, latitude,
                                // longitude, search flag. The coordinates use the current
                                // culture's number format.
                                await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID + ":" + Lalitude + ":" + Longitude + ":" + GeoSearchMe, "geo1");

                                await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                                // Marks that this update already reported, so the CTMODE block
                                // below does not send a second message for the same fix.
                                PushSender = true;
                            }
                        }
                    }
                    _Entfernung = Entfernung;
                }

                if (CTMODE != null)
                {
                    string Lalitude = location.Latitude.ToString();
                    string Longitude = location.Longitude.ToString();

                    // CTMODE and LTMODE share the "TrackTick" key. Together they send at most one
                    // position message per minute, and PushSender stops a second send within a
                    // single update.
                    if (CTMODE.Contains("1") && PushSender == false)
                    {
                        string RetTrackTick2 = "0";

                        var retTrackTick = await Vretrieveset("TrackTick");
                        if (retTrackTick != null)
                        {
                            RetTrackTick2 = retTrackTick.ToString();
                        }
                        else
                        {
                            RetTrackTick2 = System.DateTime.UtcNow.Ticks.ToString();
                            await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                        }

                        long ASTicks = System.DateTime.UtcNow.Ticks;
                        long StickSBTicks = Convert.ToInt64(RetTrackTick2);
                        long ScalculatedTicks = ASTicks - StickSBTicks;
                        System.TimeSpan ScalTime = new System.TimeSpan(ScalculatedTicks);

                        if (ScalTime.TotalMinutes > 1)
                        {
                            await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID + ":" + Lalitude + ":" + Longitude + ":" + GeoSearchMe, "geo1");
                            await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                        }
                    }
                }

                #region Tracker
                await _Azure.CreateServiceBusMSG("LocationService: Bearing " + location.Bearing.ToString(), "debug");
                await _Azure.CreateServiceBusMSG("LocationService: Distance " + location.DistanceTo(lastLocation).ToString(), "debug");

                if (distanceList.Count >= 2)
                {
                    // Example: with a list of [0, 42.5], the stored distance is -42.5, because the
                    // first entry minus the second is written as is.
                    var latestDistance = distanceList[0] - distanceList[1];
                    distanceList.Clear();

                    var currentDateTime = System.DateTime.Now.ToString();
                    await _Azure.CreateServiceBusMSG("LocationService: LatestDistance " + latestDistance.ToString(), "debug");

                    // Splitting on a space expects the current culture's date/time text to put the
                    // date first and the time second. A format without a space leaves no index 1
                    // and throws into the outer catch.
                    string[] DateAndTime = currentDateTime.Split(" ");

                    _gpsList.Add(new GpsList
                    {
                        Distance = latestDistance,
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Altitude = location.Altitude,
                        Speed = location.Speed,
                        Heading = location.Bearing,
                        Date = DateAndTime[0].ToString(),
                        Time = DateAndTime[1].ToString(),
                        Valid = true
                    });

                    await Vsaveset("GeoLalitude", location.Latitude.ToString());
                    await Vsaveset("GeoLongitude", location.Longitude.ToString());

                    SBLalitude = location.Latitude.ToString();
                    SBLongitude = location.Longitude.ToString();
                }

                string dpath = Xamarin.Essentials.FileSystem.AppDataDirectory;
                // A new connection is opened on every fix and closed further down. CreateTable
                // creates the table if it is missing and leaves existing rows in place.
                SQLiteConnection db = new SQLiteConnection(Path.Combine(dpath, "TrackDatabase.db"));
                db.CreateTable<GpsLogData>();

                try
                {
                    if (_gpsList.Count >= 1)
                    {
                        if (this.TrackingOn != null)
                        {
                            // Rows are written only when TrackingOn is exactly "1": it must
                            // contain "1" and be a single character. "10" or "11" does not log.
                            if (this.TrackingOn.ToString().Contains("1") && this.TrackingOn.ToString().Length < 2)
                            {
                                foreach (var itemS in _gpsList)
                                {
                                    GpsLogData gpsLogData = new GpsLogData
                                    {
                                        Latitude = itemS.Latitude,
                                        Longitude = itemS.Longitude,
                                        Altitude = itemS.Altitude,
                                        Speed = itemS.Speed,
                                        Heading = itemS.Heading,
                                        Date = itemS.Date,
                                        Time = itemS.Time,
                                        Valid = itemS.Valid
                                    };
                                    db.Insert(gpsLogData);
                                }
                            }
                        }
                        else
                        {
                            // A missing TrackingOn value is persisted as "0", so the next read
                            // finds an explicit off state.
                            await Vsaveset("TrackingOn", "0");
                        }

                        if (LTMODE != null)
                        {
                            if (LTMODE.Contains("1"))
                            {
                                string RetLTMTick = "0";

                                var retTimer = await Vretrieveset("LTMODETimer");
                                if (retTimer != null)
                                {
                                    RetLTMTick = retTimer.ToString();
                                }

                                // An LTMODETimer of 0 or a missing value means no time limit.
                                // Otherwise LT mode switches itself off once 120 minutes have
                                // passed since the stored tick value.
                                if (Convert.ToInt64(RetLTMTick) != 0)
                                {
                                    long LTASTicks = System.DateTime.UtcNow.Ticks;
                                    long LTStickSBTicks = Convert.ToInt64(RetLTMTick);
                                    long LTScalculatedTicks = LTASTicks - LTStickSBTicks;
                                    System.TimeSpan LTScalTime = new System.TimeSpan(LTScalculatedTicks);

                                    if (LTScalTime.TotalMinutes > 120)
                                    {
                                        await Vsaveset("LTMODETimer", "0");
                                        await Vsaveset("LTMODE", "0");
                                    }
                                }
                            }
                        }
                        else
                        {
                            await Vsaveset("LTMODE", "0");
                        }

                        // The pending list is cleared whether or not it was inserted. Fixes
                        // gathered while tracking is off are dropped, not kept for later.
                        _gpsList.Clear();
                    }
                }
                catch
                {
                    await _Azure.CreateServiceBusMSG("LocationService: Exeption on SQL Writing ", "debug");
                }

                // The size warning fires only when the row count is exactly 3000. Inserts of more
                // than one row per update could step past 3000 without it firing. It reuses the
                // shared notification field but has its own id (2) and channel, so it does not
                // replace the foreground notification (id 10).
                if (db.Table<GpsLogData>().Count() == 3000)
                {
                    int NotifyID = 2;
                    ICharSequence CSname = new Java.Lang.String("GeoBrokerChannel");
                    string id = "Geo_channel_01";
                    NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        NotificationChannel channel = new NotificationChannel(id, CSname, NotificationImportance.High);
                        channel.EnableLights(true);
                        channel.EnableVibration(true);
                        
                        notificationManager.CreateNotificationChannel(channel);

                        notification = new Notification.Builder(Application.Context, id)
                        .SetContentTitle("Trackung Datenbank zu groß")
                        .SetContentText("Löschen sie ihre Trackingdatenbank in den Einstellungen um Performance Einbussen der App zu verhindern.")
                        .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                        .SetChannelId(id)
                        .SetColor(Android.Graphics.Color.IndianRed)
                        .Build();
                        notificationManager.Notify(NotifyID, notification);
                    }
                    else
                    {
                        notification = new Notification.Builder(Application.Context)
                        .SetContentTitle("Trackung Datenbank zu groß")
                        .SetContentText("Löschen sie ihre Trackingdatenbank in den Einstellungen um Performance Einbussen der App zu verhindern.")
                        .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                        .SetColor(Android.Graphics.Color.IndianRed)
                        .Build();
                        notificationManager.Notify(NotifyID, notification);
                    }
                }


                Android.Net.ConnectivityManager connectivityManager = (Android.Net.ConnectivityManager)GetSystemService(Context.ConnectivityService);
                Android.Net.NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
                bool isOnline = (activeConnection != null) && activeConnection.IsConnected;

                if ((db.Table<GpsLogData>().Count() != 0) && isOnline)
                {
                    foreach (GpsLogData data in db.Table<GpsLogData>())
                    {
                        
                    }
                }
                // An exception thrown before this line leaves the connection open until it is
                // collected.
                db.Close();
                #endregion
            }
            catch(System.Exception e)
            {
                Log.Error(Tag, "Fix not processed: " + e.Message);
            }

            await CheckDespedencyServices();

            // The broadcast is sent even when processing above threw, because that catch swallows
            // everything. Receivers always get the raw fix under ExtraLocation.
            var intent = new Intent(ActionBroadcast);
            intent.PutExtra(ExtraLocation, location);
            LocalBroadcastManager.GetInstance(ApplicationContext).SendBroadcast(intent);
        }

        // The two helpers are async void, so they are started but not awaited. The delay only
        // makes this method awaitable.
        public async System.Threading.Tasks.Task<bool> CheckDespedencyServices()
        {
            StartGeofenceServices();
            StartServiceBinder();
            await System.Threading.Tasks.Task.Delay(1);
            return true;
        }


        #region Dependency services
        // Loads the geofence-active, tracking, device and search values once per refresh cycle.
        // The cached values are then used until SRRestRead is set again.
        public async void StartGeofenceServices()
        {
            if (SRRestRead == true)
            {
                var ret1 = await Vretrieveset("GeoFenceAktiv");
                if (ret1 != null)
                {
                    GeoFenceAktiv = ret1.ToString();
                }
                else
                {
                    GeoFenceAktiv = "0";
                }
                var ret2 = await Vretrieveset("TrackingOn");
                if (ret2 != null)
                {
                    TrackingOn = ret2.ToString();
                }
                else
                {
                    TrackingOn = "0";
                }

                var ret3 = await Vretrieveset("DeviceID");
                if (ret3 != null)
                {
                    DeviceID = ret3.ToString();
                }

                var ret4 = await Vretrieveset("GeoSearchMe");
                if (ret4 != null)
                {
                    GeoSearchMe = ret4.ToString();
                }
                else
                {
                    GeoSearchMe = "0";
                }
                // Shares the SRRestRead flag with OnNewLocation and ReadGeofenceSettings.
                // Whichever of them runs first after a refresh consumes it.
                SRRestRead = false;
            }

            if (GeoFenceAktiv.Contains("1"))
            {
                string RetTrackTick = "0";

                var ret = await Vretrieveset("GFSTick");
                if (ret != null)
                {
                    RetTrackTick = ret.ToString();
                }
                else
                {
                    RetTrackTick = System.DateTime.UtcNow.Ticks.ToString();
                }

                long ASTicks = System.DateTime.UtcNow.Ticks;
                long StickSBTicks = Convert.ToInt64(RetTrackTick);
                long ScalculatedTicks = ASTicks - StickSBTicks;
                System.TimeSpan ScalTime = new System.TimeSpan(ScalculatedTicks);
            }
        }

        public async void StartServiceBinder()
        {
            string RetTrackTick = "0";

            var ret = await Vretrieveset("SBSTick");
            if (ret != null)
            {
                RetTrackTick = ret.ToString();
            }
            else
            {
                RetTrackTick = System.DateTime.UtcNow.Ticks.ToString();
            }

            long ASTicks = System.DateTime.UtcNow.Ticks;
            long StickSBTicks = Convert.ToInt64(RetTrackTick);
            long ScalculatedTicks = ASTicks - StickSBTicks;
            System.TimeSpan ScalTime = new System.TimeSpan(ScalculatedTicks);
        }

        // Returns the minutes elapsed since the given UTC tick value. The elapsed time is fixed
        // before the task starts, so the result does not drift with scheduling delay.
        public System.Threading.Tasks.Task<double> TickToMinutes(long Ticks)
        {
            long ComputedTicks = System.DateTime.UtcNow.Ticks - Ticks;
            System.TimeSpan duration = new System.TimeSpan(ComputedTicks);

            return System.Threading.Tasks.Task.Run(() => {
                return duration.TotalMinutes;
            });
        }

        #region ReadGEO
        public async System.Threading.Tasks.Task<bool> ReadGeofenceSettings()
        {
            // The first read only checks whether a geofence was ever stored. If "GeoFenceSet" is
            // absent, all geofence fields are reset to "0", regardless of SRRestRead.
            var ret1 = await Vretrieveset("GeoFenceSet");
            if (ret1 != null)
            {
                // Values are loaded only while SRRestRead is true. Clearing it at the end means
                // later calls keep the cached fields until "LSUpdate" re-arms it.
                if (SRRestRead == true)
                {
                    var RetGeoFenceSet = await Vretrieveset("GeoFenceSet");
                    if (RetGeoFenceSet != null)
                    {
                        GeoFenceSet = RetGeoFenceSet.ToString();
                    }
                    else
                    {
                        GeoFenceSet = "0";
                    }

                    var RetGeoFenceAktiv = await Vretrieveset("GeoFenceAktiv");
                    if (RetGeoFenceAktiv != null)
                    {
                        GeoFenceAktiv = RetGeoFenceAktiv.ToString();
                    }
                    else
                    {
                        GeoFenceAktiv = "0";
                    }
                    var RetGeoFenceSMS = await Vretrieveset("GeoFenceSMS");
                    if (RetGeoFenceSMS != null)
                    {
                        GeoFenceSMS = RetGeoFenceSMS.ToString();
                    }
                    else
                    {
                        GeoFenceSMS = "0";
                    }
                    var RetGeoFenceToast = await Vretrieveset("GeoFenceToast");
                    if (RetGeoFenceToast != null)
                    {
                        GeoFenceToast = RetGeoFenceToast.ToString();
                    }
                    else
                    {
                        GeoFenceToast = "0";
                    }
                    var RetGeoFenceLali1 = await Vretrieveset("GeoFenceLali1");
                    if (RetGeoFenceLali1 != null)
                    {
                        GeoFenceLali1 = RetGeoFenceLali1.ToString();
                    }
                    else
                    {
                        GeoFenceLali1 = "34.761347";
                    }
                    var RetGeoFenceLong1 = await Vretrieveset("GeoFenceLong1");
                    if (RetGeoFenceLong1 != null)
                    {
                        GeoFenceLong1 = RetGeoFenceLong1.ToString();
                    }
                    else
                    {
                        GeoFenceLong1 = "-40.973976";
                    }
                    var RetGeoFenceR1 = await Vretrieveset("GeoFenceR1");
                    if (RetGeoFenceR1 != null)
                    {
                        GeoFenceR1 = RetGeoFenceR1.ToString();
                    }
                    else
                    {
                        GeoFenceR1 = "100";
                    }
                    var RetGeoFenceR2 = await Vretrieveset("GeoFenceR2");
                    if (RetGeoFenceR2 != null)
                    {
                        GeoFenceR2 = RetGeoFenceR2.ToString();
                    }
                    else
                    {
                        GeoFenceR2 = "500";
                    }
                    var RetGeoFenceR3 = await Vretrieveset("GeoFenceR3");
                    if (RetGeoFenceR3 != null)
                    {
                        GeoFenceR3 = RetGeoFenceR3.ToString();
                    }
                    else
                    {
                        GeoFenceR3 = "100";
                    }
                    var RetGeoFenceMSGID = await Vretrieveset("GeoMSGID");
                    if (RetGeoFenceMSGID != null)
                    {
                        GeoMSGID = RetGeoFenceMSGID.ToString();
                    }
                    else
                    {
                        GeoMSGID = "";
                    }

                    var RetAlertSMSText = await Vretrieveset("AlertSMSText");
                    if (RetAlertSMSText != null)
                    {
                        AlertSMSText = RetAlertSMSText.ToString();
                    }
                    else
                    {
                        // This default alert text is used only when nothing is stored under
                        // "AlertSMSText".
                        AlertSMSText = "Jemand sucht Hilfe - Bitte kontaktieren sie den Absender.";
                    }

                    var retDeviceID = await Vretrieveset("DeviceID");
                    if (retDeviceID != null)
                    {
                        DeviceID = retDeviceID.ToString();
                    }

                    SRRestRead = false;
                }
            }
            else
            {
                // reset Parameters
                GeoFenceSet = "0";
                GeoFenceAktiv = "0";
                GeoFenceSMS = "0";
                GeoFenceToast = "0";
                GeoFenceLali1 = "0";
                GeoFenceLong1 = "0";
                GeoFenceR1 = "0";
                GeoFenceR2 = "0";
                GeoFenceR3 = "0";
                GeoMSGID = "0";
            }

            return true;
        }
        #endregion ReadGEO
        #endregion DependencyServices

        #region GPSTask

        async System.Threading.Tasks.Task<bool> GetLastLocation()
        {
            try
            {
                await Xamarin.Essentials.Geolocation.GetLocationAsync();
                return true;
            }
            catch (Java.Lang.SecurityException e)
            {
                Log.Error(Tag, "Lost location permission." + e);
                return false;
            }
        }

        void CreateLocationRequest()
        {
            LocationRequest = new LocationRequest();

            LocationRequest.SetInterval(UpdateIntervalInMilliseconds);
            LocationRequest.SetFastestInterval(FastestUpdateIntervalInMilliseconds);
            LocationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);

            LocInit = true;
        }

        public void RemoveLocationUpdates()
        {
            Log.Info(Tag, "Removing location updates");
            try
            {
                // The callback is removed before StopSelf, so the fused provider holds no
                // reference to a stopping service.
                FusedLocationClient.RemoveLocationUpdates(LocationCallback);
                StopSelf();
            }
            catch (Java.Lang.SecurityException e)
            {
                Log.Error(Tag, "Lost location permission. Could not remove updates. " + e);
            }
        }

        public void RequestLocationUpdates()
        {
            Log.Info(Tag, "Requesting location updates");

            if (FusedLocationClient != null)
            {
                try
                {
                    FusedLocationClient.RequestLocationUpdates(LocationRequest, LocationCallback, Looper.MainLooper);
                }
                catch (Java.Lang.SecurityException e)
                {
                    Log.Error(Tag, "Lost location permission. Could not request updates. " + e);
                }
                catch
                {
                }
            }
        }
        #endregion GPSTask

        #region Android SQLite
        public async System.Threading.Tasks.Task<bool> Vsaveset(string VarName, string value)
        {
            return await System.Threading.Tasks.Task.Run(() => {

                lock (thisLock)
                {
                    // The file is opened in MultiProcess mode so other processes of the app see
                    // the same "NEUSP" values. The lock serialises writers inside this instance
                    // only.
                    var o = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var e = o.Edit();
                    e.PutString(VarName, value);
                    // Apply queues the write. Commit then writes synchronously, so the value is on
                    // disk when the task completes.
                    e.Apply();
                    e.Commit();
                    e.Dispose();
                    return true;
                }
            });
        }

        public async System.Threading.Tasks.Task<string> Vretrieveset(string VarName)
        {
            return await System.Threading.Tasks.Task.Run(() => {
                var o = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // Returns null for a missing key. Callers throughout treat null as "not set" and
                // then fall back to a default or leave the field unchanged.
                var r = o.GetString(VarName, null);
                return r;
            });
        }
        #endregion Android SQLite

        #region Converter
        // Parses a number that may use either "." or "," as its decimal separator, under whatever
        // culture is current. An empty string returns 0, and null throws on the length check.
        public double ConvertToDouble(string InputString)
        {
            if (InputString.Length == 0)
            {
                return 0;
            }

            bool DecimalFound = false;
            if (InputString.Contains(".")|| InputString.Contains(","))
            {
                DecimalFound = true;
            }

            double OutputDoublePoint = System.Convert.ToDouble(InputString);
            double OutputDouble = System.Convert.ToDouble(InputString.Replace(".", ","));
            double OutputDouble1 = System.Convert.ToDouble(InputString.Replace(",", "."));

            // A reading is accepted when printing it back reproduces the input text. Example:
            // under a culture that uses ",", "12,5" parses to 12.5, prints as "12,5" and is
            // returned.
            if (OutputDoublePoint.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            else if (OutputDouble.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            else if (OutputDouble1.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            // When no round trip matched, the first reading whose printed form still shows a
            // decimal separator is used, else (a whole number such as "1.0") the separator is
            // read as the decimal point. Text with no separator
            // that failed the round trip falls through to 0.
            if (DecimalFound)
            {
                if (OutputDoublePoint.ToString().Contains(".") || OutputDoublePoint.ToString().Contains(","))
                {
                    return OutputDoublePoint;
                }
            }
            if (DecimalFound)
            {
                if (OutputDouble.ToString().Contains(".") || OutputDouble.ToString().Contains(","))
                {
                    return OutputDouble;
                }
            }
            if (DecimalFound)
            {
                if (OutputDouble1.ToString().Contains(",") || OutputDouble1.ToString().Contains("."))
                {
                    return OutputDouble1;
                }
                return System.Convert.ToDouble(InputString.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }
            return 0;
        }

        public static double GetDistanceBetweenTwoPoints(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double theta = longitude1 - longitude2;
            // Spherical law of cosines. The arc between the points comes back in degrees, and each
            // degree is 60 nautical miles. Multiplying by 1.1515 gives statute miles and by
            // 1.609344 gives kilometres, so one degree of arc is about 111.19 km. Rounding can push
            // the Acos argument slightly above 1 for identical points, so it is capped at 1, which
            // gives an arc of 0.
            return ConvertRadiansToDecimalDegrees(System.Math.Acos(System.Math.Min(1, (System.Math.Sin(ConvertDecimalDegreesToRadians(latitude1)) * System.Math.Sin(ConvertDecimalDegreesToRadians(latitude2))) + (System.Math.Cos(ConvertDecimalDegreesToRadians(latitude1)) * System.Math.Cos(ConvertDecimalDegreesToRadians(latitude2)) * System.Math.Cos(ConvertDecimalDegreesToRadians(theta)))))) * 60 * 1.1515 * 1.609344;
        }

        /// <summary>
        /// This function converts decimal degrees to radians
        /// </summary>
        /// <param name="degree">DE</param>
        /// <returns></returns>
        private static double ConvertDecimalDegreesToRadians(double degree)
        {
            return ((degree * System.Math.PI) / 180.0);
        }

        /// <summary>
        /// This function converts radians to decimal degrees
        /// </summary>
        /// <param name="radian">RA</param>
        /// <returns></returns>
        private static double ConvertRadiansToDecimalDegrees(double radian)
        {
            return (radian / System.Math.PI) * 180.0;
        }
        #endregion Converter

        #region ServiceLifetimeControl
        // A client re-binding means the UI is visible again, so the foreground notification is
        // removed, on API 28 and below only: OnUnbind restores it only there.
        public override void OnRebind(Intent intent)
        {
            Log.Info(Tag, "in onRebind()");
            if (Build.VERSION.SdkInt <= BuildVersionCodes.P) StopForeground(true);
            ChangingConfiguration = false;
            base.OnRebind(intent);
        }

        // Returning true makes the system call OnRebind, not OnBind, when a client binds again.
        public override bool OnUnbind(Intent intent)
        {
            Log.Info(Tag, "Last client unbound from service");

            int NotifyID = 10;
            ICharSequence CSname = new Java.Lang.String("ServiceChannel");
            string id = "Service_channel_01";

            Intent notificationIntent = new Intent(Application.Context, typeof(MainActivity));
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notification = new Notification.Builder(Application.Context, id)
                    .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienste aktiv.")
                    .SetContentIntent(pendingIntent)
                    .SetChannelId(id)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }
            else
            {
                notification = new Notification.Builder(Application.Context)
                    .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                    .SetContentTitle(Resources.GetString(Resource.String.app_name))
                    .SetContentText("Hintergrunddienste aktiv.")
                    .SetContentIntent(pendingIntent)
                    .SetCategory("sys")
                    .SetOngoing(true)
                    .Build();
            }

            NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(id, CSname, NotificationImportance.High);
                channel.EnableLights(true);
                channel.EnableVibration(true);

                notificationManager.CreateNotificationChannel(channel);
            }

            int BatteryMode = 0;
            // The service is promoted to the foreground again only on API 28 and below. Newer
            // versions keep whatever foreground state was set at start.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.P)
            {
                StartForeground(NotifyID, notification);
            }

            if (BatteryMode != 0)
            {
                _ = Vsaveset("SetBackLocationAllways", "2");
            }

            BWSUSAzureServices Azure = new BWSUSAzureServices();
            _ = Azure.CreateServiceBusMSG("OnCreate called in the Location Update Service", "debug");

            return true;
        }

        // The wake lock is created here but not acquired in this method.
        public override async void OnCreate()
        {
            var powerManager = (Android.OS.PowerManager)GetSystemService(Android.Content.Context.PowerService);
            wakelock = powerManager.NewWakeLock(Android.OS.WakeLockFlags.Partial, "servicewakelock-OnCreate-LocationService");
            // Without reference counting, a single Release drops the lock however many times it
            // was acquired.
            wakelock.SetReferenceCounted(false);

            await StartForeGroundNotify();
            string RetUpdateIntervalInMilliseconds = "";
            string RetFastestUpdateIntervalInMilliseconds = "";

            var IUpdateIntervalInMilliseconds = await Vretrieveset("UpdateIntervalInMilliseconds");
            if (IUpdateIntervalInMilliseconds != null)
            {
                RetUpdateIntervalInMilliseconds = IUpdateIntervalInMilliseconds.ToString();
            }
            var RetFastestUpdateIntervalInMillisecondsX = await Vretrieveset("FastestUpdateIntervalInMilliseconds");
            if (RetFastestUpdateIntervalInMillisecondsX != null)
            {
                RetFastestUpdateIntervalInMilliseconds = RetFastestUpdateIntervalInMillisecondsX.ToString();
            }

            if (IUpdateIntervalInMilliseconds != null && RetFastestUpdateIntervalInMillisecondsX != null)
            {
                RetUpdateIntervalInMilliseconds = (System.Math.Truncate(ConvertToDouble(RetUpdateIntervalInMilliseconds))).ToString();
                RetFastestUpdateIntervalInMilliseconds = (System.Math.Truncate(ConvertToDouble(RetFastestUpdateIntervalInMilliseconds))).ToString();

                #pragma warning disable CA1307
                UpdateIntervalInMilliseconds = Int64.Parse(RetUpdateIntervalInMilliseconds);
                FastestUpdateIntervalInMilliseconds = Int64.Parse(RetFastestUpdateIntervalInMilliseconds);
                #pragma warning restore CA1307
            }
            else
            {
                // When either interval is missing, both defaults are stored: 720000 ms (12 min)
                // for the normal interval and 180000 ms (3 min) for the fastest. The fields
                // already hold these values, so this start also uses them.
                await Vsaveset("UpdateIntervalInMilliseconds", "720000");
                await Vsaveset("FastestUpdateIntervalInMilliseconds", "180000");
            }

            bool SetLocationEnabled = false;
            var ret3 = await Vretrieveset("SetLocationEnabled");
            if (ret3 != null)
            {
                if (ret3.Contains("1"))
                {
                    SetLocationEnabled = true;
                }
                else
                {
                    SetLocationEnabled = false;
                }
            }

            // The callback is created even when location is disabled, so RemoveLocationUpdates
            // always has an object to pass.
            LocationCallback = new LocationCallbackImpl
            {
                Service = this
            };

            // The fused client, the location request and the receivers are set up only when
            // "SetLocationEnabled" contains "1". Otherwise LocInit stays false and the interval
            // reload in OnNewLocation never runs.
            if (SetLocationEnabled == true)
            {
                await Xamarin.Essentials.Geolocation.GetLocationAsync();

                FusedLocationClient = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(Application.Context);

                CreateLocationRequest();
                await GetLastLocation();

                // This thread's looper backs ServiceHandler, so handler work stays off the main
                // thread. OnDestroy quits it.
                handlerThread = new HandlerThread(Tag);
                handlerThread.Start();
                ServiceHandler = new Handler(handlerThread.Looper);

                try
                {
                    RequestLocationUpdates();
                }
                catch (SecurityException unlikely)
                {
                    Log.Error(Tag, "Lost location permission. Could not request updates. " + unlikely);
                }
                catch 
                { 
                }

                // The SMS receiver is registered only when RECEIVE_SMS is already granted. This
                // service does not request the permission.
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReceiveSms) == (int)Android.Content.PM.Permission.Granted)
                {
                    IntentFilter filter = new IntentFilter();
                    SMSBroadcastReceiver PackageBroadcast = new SMSBroadcastReceiver();

                    try
                    {
                        // A freshly created receiver was never registered, so this call throws,
                        // and the exception is swallowed.
                        UnregisterReceiver(PackageBroadcast);
                    }
                    catch
                    {
                    }
                    RegisterReceiver(PackageBroadcast, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
                }

                BWSUSAzureServices Azure = new BWSUSAzureServices();
                _ = Azure.CreateServiceBusMSG("OnCreate called in the Location Update Service", "debug");

                // Screen on, screen off and user-present broadcasts can only be received by a
                // receiver registered in code, which is why it is registered here rather than in
                // the manifest.
                IntentFilter AlertTrigger = new IntentFilter(Intent.ActionScreenOff);
                AlertTrigger.AddAction(Intent.ActionScreenOn);
                AlertTrigger.AddAction(Intent.ActionUserPresent);
                StartAlertActivityS StartAlert = new StartAlertActivityS();

                #pragma warning disable CA1416 
                RegisterReceiver(StartAlert, AlertTrigger);
                #pragma warning restore CA1416 
            }
        }

        // Forwards only the newest fix of each batch. Earlier fixes in the same result are
        // discarded.
        class LocationCallbackImpl : LocationCallback
        {
            public LocationUpdateService Service { get; set; }

            public override void OnLocationResult(LocationResult result)
            {
                base.OnLocationResult(result);
                Service.OnNewLocation(result.LastLocation);
            }
        }

        // On destroy, SimpleUpdateService is started. From API 26 on it must be started as a
        // foreground service, and that service must then call StartForeground within the system's
        // time limit.
        public override async void OnDestroy()
        {   
            base.OnDestroy();
            try
            {
                RemoveLocationUpdates();
            }
            catch
            {
            }
            handlerThread?.Quit();
            try
            { 
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    StopForeground(StopForegroundFlags.Remove);
                }
                else
                {
                    StopForeground(true);
                }
            }
            catch
            {
            }

            try
            {
                Intent TaskServiceIntent = new Intent(this, typeof(SimpleUpdateService));
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    StartForegroundService(TaskServiceIntent);
                }
                else
                {
                    StartService(TaskServiceIntent);
                }
            }
            catch
            {
            }

            try
            {
                StopSelf();
            }
            catch
            {
            }
        }

        // A service counts as running when its short class name appears in the full type name
        // passed in. Another class whose name contains the same text also matches.
        public bool IsServiceRunning(System.Type ClassTypeof)
        {
            var service_list = Application.Context.GetSystemService(Android.Content.Context.ActivityService).Class.GetClasses();

            var manager = (Android.App.ActivityManager)ApplicationContext.GetSystemService(Context.ActivityService);

            // GetRunningServices returns only this app's own services on API 26 and above.
            IList<Android.App.ActivityManager.RunningServiceInfo> RunningServices = manager.GetRunningServices(int.MaxValue);

            foreach (var srv in RunningServices)
            {
                if (ClassTypeof.ToString().Contains(srv.Service.ShortClassName))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

}
