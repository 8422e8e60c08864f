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

            BWSUSAzureServices azure = new BWSUSAzureServices();
            await azure.CreateServiceBusMSG("Now sending location updates", "debug");
        }

        List<double> distanceList = new List<double>();

        public LocationUpdateService()
        {
            binder = new LocationUpdateServiceBinder(this);
        }

        public override IBinder OnBind(Intent intent)
        {
            BWSUSAzureServices azure = new BWSUSAzureServices();
            _ = azure.CreateServiceBusMSG("LocationUpdate-Client now bound to service", "debug");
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

            var RetBackLocationAllways = await Vretrieveset("SetBackLocationAllways");
            if(RetBackLocationAllways != null)
            {
                RetBackLocationAllways.Contains("1");
            }

            bool foregroundFailed = false;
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
                foregroundFailed = true;
            }

            if (foregroundFailed)
            {
                foregroundFailed = false;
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
                GLUTimer = System.DateTime.UtcNow.Ticks;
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

                var RetLSUpdate = await Vretrieveset("LSUpdate");
                if (RetLSUpdate != null)
                {
                    if (RetLSUpdate.Contains("1"))
                    {
                        // "LSUpdate" containing "1" forces the stored geofence, device and
                        // interval values to be read again in this update.
                        SRRestRead = true;
                    }
                }

                if (SRRestRead == true)
                {
                    #region Loclist
                    var RetGeoFenceLali1 = await Vretrieveset("GeoFenceLali1");
                    if (RetGeoFenceLali1 != null)
                    {
                        GeoFenceLali1 = RetGeoFenceLali1.ToString();
                    }
                    else
                    {
                        // These defaults apply only when a key is absent and mirror those in
                        // ReadGeofenceSettings. Keep both places in step.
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
                    var RetDeviceID = await Vretrieveset("DeviceID");
                    if (RetDeviceID != null)
                    {
                        DeviceID = RetDeviceID.ToString();
                    }
                    var RetGeoSearchMe = await Vretrieveset("GeoSearchMe");
                    if (RetGeoSearchMe != null)
                    {
                        GeoSearchMe = RetGeoSearchMe.ToString();
                    }

                    bool GPSUpdateReq = false;
                    var RetGPSUpdate = await Vretrieveset("GPSUpdate");
                    if (RetGPSUpdate != null)
                    {
                        if(RetGPSUpdate.Contains("1"))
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

                        var StoredUpdateInterval = await Vretrieveset("UpdateIntervalInMilliseconds");
                        if (StoredUpdateInterval != null)
                        {
                            RUpdateIntervalInMilliseconds = StoredUpdateInterval.ToString();
                        }
                        var StoredFastestUpdateInterval = await Vretrieveset("FastestUpdateIntervalInMilliseconds");
                        if (StoredFastestUpdateInterval != null)
                        {
                            RFastestUpdateIntervalInMilliseconds = StoredFastestUpdateInterval.ToString();
                        }
                        
                        // Both keys must be present before either interval changes. A single
                        // stored value is ignored and the current fields are written back.
                        if (StoredUpdateInterval != null && StoredFastestUpdateInterval != null)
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
                        var RetSetLocationEnabled = await Vretrieveset("SetLocationEnabled");
                        if (RetSetLocationEnabled != null)
                        {
                            if (RetSetLocationEnabled.Contains("1"))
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

                    TrackingOn = await Vretrieveset("TrackingOn");
                    // "LSUpdate" is cleared after a full re-read. Another forced refresh needs
                    // someone to set it back to "1".
                    await Vsaveset("LSUpdate", "0");
                    #endregion
                }

                var RetLCS = await Vretrieveset("LCS");
                if (RetLCS != null)
                {
                    if (RetLCS.Contains("0"))
                    {
                        // This only lowers the flag. Nothing in this method sets ServiceStart back
                        // to true.
                        ServiceStart = false;
                    }
                }

                LTMODE = await Vretrieveset("LTMODE");
                CTMODE = await Vretrieveset("CTMODE");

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

                bool PositionSent = false;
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
                            string trackTick = "0";

                            var retTrackTick = await Vretrieveset("TrackTick");
                            if (retTrackTick != null)
                            {
                                trackTick = retTrackTick.ToString();
                            }
                            else
                            {
                                trackTick = System.DateTime.UtcNow.Ticks.ToString();
                                await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                            }

                            long nowTicks = System.DateTime.UtcNow.Ticks;
                            long storedTicks = Convert.ToInt64(trackTick);
                            long elapsedTicks = nowTicks - storedTicks;
                            System.TimeSpan elapsed = new System.TimeSpan(elapsedTicks);

                            // Reports are throttled to at most one per minute using the stored
                            // tick value. One minute is 600,000,000 ticks, because a tick is 100
                            // ns. If "TrackTick" was missing, it was just seeded with the current
                            // time, so the first pass after seeding never sends.
                            if (elapsed.TotalMinutes > 1)
                            {
                                // The message is a colon-separated record: device, latitude,
                                // longitude, search flag. The coordinates use the current
                                // culture's number format.
                                await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID + ":" + Lalitude + ":" + Longitude + ":" + GeoSearchMe, "geo1");

                                await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                                // Marks that this update already reported, so the CTMODE block
                                // below does not send a second message for the same fix.
                                PositionSent = true;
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
                    // position message per minute, and PositionSent stops a second send within a
                    // single update.
                    if (CTMODE.Contains("1") && PositionSent == false)
                    {
                        string trackTick = "0";

                        var retTrackTick = await Vretrieveset("TrackTick");
                        if (retTrackTick != null)
                        {
                            trackTick = retTrackTick.ToString();
                        }
                        else
                        {
                            trackTick = System.DateTime.UtcNow.Ticks.ToString();
                            await Vsaveset("TrackTick", System.DateTime.UtcNow.Ticks.ToString());
                        }

                        long nowTicks = System.DateTime.UtcNow.Ticks;
                        long storedTicks = Convert.ToInt64(trackTick);
                        long elapsedTicks = nowTicks - storedTicks;
                        System.TimeSpan elapsed = new System.TimeSpan(elapsedTicks);

                        if (elapsed.TotalMinutes > 1)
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
                                string ltModeTick = "0";

                                var retTimer = await Vretrieveset("LTMODETimer");
                                if (retTimer != null)
                                {
                                    ltModeTick = retTimer.ToString();
                                }

                                // An LTMODETimer of 0 or a missing value means no time limit.
                                // Otherwise LT mode switches itself off once 120 minutes have
                                // passed since the stored tick value.
                                if (Convert.ToInt64(ltModeTick) != 0)
                                {
                                    long ltNowTicks = System.DateTime.UtcNow.Ticks;
                                    long ltStoredTicks = Convert.ToInt64(ltModeTick);
                                    long ltElapsedTicks = ltNowTicks - ltStoredTicks;
                                    System.TimeSpan ltElapsed = new System.TimeSpan(ltElapsedTicks);

                                    if (ltElapsed.TotalMinutes > 120)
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
                var RetGeoFenceAktiv = await Vretrieveset("GeoFenceAktiv");
                if (RetGeoFenceAktiv != null)
                {
                    GeoFenceAktiv = RetGeoFenceAktiv.ToString();
                }
                else
                {
                    GeoFenceAktiv = "0";
                }
                var RetTrackingOn = await Vretrieveset("TrackingOn");
                if (RetTrackingOn != null)
                {
                    TrackingOn = RetTrackingOn.ToString();
                }
                else
                {
                    TrackingOn = "0";
                }

                var RetDeviceID = await Vretrieveset("DeviceID");
                if (RetDeviceID != null)
                {
                    DeviceID = RetDeviceID.ToString();
                }

                var RetGeoSearchMe = await Vretrieveset("GeoSearchMe");
                if (RetGeoSearchMe != null)
                {
                    GeoSearchMe = RetGeoSearchMe.ToString();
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
                string gfsTick = "0";

                var RetGFSTick = await Vretrieveset("GFSTick");
                if (RetGFSTick != null)
                {
                    gfsTick = RetGFSTick.ToString();
                }
                else
                {
                    gfsTick = System.DateTime.UtcNow.Ticks.ToString();
                }

                long nowTicks = System.DateTime.UtcNow.Ticks;
                long storedTicks = Convert.ToInt64(gfsTick);
                long elapsedTicks = nowTicks - storedTicks;
                System.TimeSpan elapsed = new System.TimeSpan(elapsedTicks);
            }
        }

        public async void StartServiceBinder()
        {
            string sbsTick = "0";

            var RetSBSTick = await Vretrieveset("SBSTick");
            if (RetSBSTick != null)
            {
                sbsTick = RetSBSTick.ToString();
            }
            else
            {
                sbsTick = System.DateTime.UtcNow.Ticks.ToString();
            }

            long nowTicks = System.DateTime.UtcNow.Ticks;
            long storedTicks = Convert.ToInt64(sbsTick);
            long elapsedTicks = nowTicks - storedTicks;
            System.TimeSpan elapsed = new System.TimeSpan(elapsedTicks);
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
            var StoredGeoFenceSet = await Vretrieveset("GeoFenceSet");
            if (StoredGeoFenceSet != null)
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
                    var preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                    var editor = preferences.Edit();
                    editor.PutString(VarName, value);
                    // Apply queues the write. Commit then writes synchronously, so the value is on
                    // disk when the task completes.
                    editor.Apply();
                    editor.Commit();
                    editor.Dispose();
                    return true;
                }
            });
        }

        public async System.Threading.Tasks.Task<string> Vretrieveset(string VarName)
        {
            return await System.Threading.Tasks.Task.Run(() => {
                var preferences = Android.App.Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess);
                // Returns null for a missing key. Callers throughout treat null as "not set" and
                // then fall back to a default or leave the field unchanged.
                return preferences.GetString(VarName, null);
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

            double ParsedAsIs = System.Convert.ToDouble(InputString);
            double ParsedWithComma = System.Convert.ToDouble(InputString.Replace(".", ","));
            double ParsedWithPoint = System.Convert.ToDouble(InputString.Replace(",", "."));

            // A reading is accepted when printing it back reproduces the input text. Example:
            // under a culture that uses ",", "12,5" parses to 12.5, prints as "12,5" and is
            // returned.
            if (ParsedAsIs.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            else if (ParsedWithComma.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            else if (ParsedWithPoint.ToString().Contains(InputString))
            {
                return System.Convert.ToDouble(InputString);
            }
            // When no round trip matched, the first reading whose printed form still shows a
            // decimal separator is used, else (a whole number such as "1.0") the separator is
            // read as the decimal point. Text with no separator
            // that failed the round trip falls through to 0.
            if (DecimalFound)
            {
                if (ParsedAsIs.ToString().Contains(".") || ParsedAsIs.ToString().Contains(","))
                {
                    return ParsedAsIs;
                }
            }
            if (DecimalFound)
            {
                if (ParsedWithComma.ToString().Contains(".") || ParsedWithComma.ToString().Contains(","))
                {
                    return ParsedWithComma;
                }
            }
            if (DecimalFound)
            {
                if (ParsedWithPoint.ToString().Contains(",") || ParsedWithPoint.ToString().Contains("."))
                {
                    return ParsedWithPoint;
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

            var StoredUpdateInterval = await Vretrieveset("UpdateIntervalInMilliseconds");
            if (StoredUpdateInterval != null)
            {
                RetUpdateIntervalInMilliseconds = StoredUpdateInterval.ToString();
            }
            var StoredFastestUpdateInterval = await Vretrieveset("FastestUpdateIntervalInMilliseconds");
            if (StoredFastestUpdateInterval != null)
            {
                RetFastestUpdateIntervalInMilliseconds = StoredFastestUpdateInterval.ToString();
            }

            if (StoredUpdateInterval != null && StoredFastestUpdateInterval != null)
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
            var RetSetLocationEnabled = await Vretrieveset("SetLocationEnabled");
            if (RetSetLocationEnabled != null)
            {
                if (RetSetLocationEnabled.Contains("1"))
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
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReceiveSms) == Android.Content.PM.Permission.Granted)
                {
                    IntentFilter filter = new IntentFilter();
                    SMSBroadcastReceiver smsReceiver = new SMSBroadcastReceiver();

                    try
                    {
                        // A freshly created receiver was never registered, so this call throws,
                        // and the exception is swallowed.
                        UnregisterReceiver(smsReceiver);
                    }
                    catch
                    {
                    }
                    RegisterReceiver(smsReceiver, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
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
