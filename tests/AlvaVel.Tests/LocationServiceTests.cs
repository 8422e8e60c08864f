using Android.Content;
using AlvaVel.Services;
using AndroidX.LocalBroadcastManager.Content;
using SQLite;
using Xunit;
using Application = Android.App.Application;

namespace AlvaVel.Tests
{
    public class LocationServiceTests : DeviceTest
    {
        // The geofence centre, and latitude steps of the app's own distance formula (60 × 1.1515 × 1.609344 km per degree).
        const double Lat = 48.1, Lon = 11.1, MetresPerDegree = 111189.58;
        readonly string id = Guid.NewGuid().ToString("N");

        public LocationServiceTests() => Grant("ACCESS_FINE_LOCATION");

        static void Fix(double latitude, double longitude)
        {
            Device.SetLocation(latitude, longitude);
            Device.Idle(30);
        }

        static double North(int metres) => Math.Round(Lat + metres / MetresPerDegree, 6);

        string[] Positions() => Received("sample-topic-bus.servicebus.windows.net", "geo1").Where(m => m.Contains("POSITION:" + id + ":")).ToArray();

        void StartWithGeofence(params (string, string)[] more)
        {
            Store(("SetLocationEnabled", "1"), ("DeviceID", id), ("GeoFenceSet", "1"), ("GeoFenceLali1", Lat.ToString()), ("GeoFenceLong1", Lon.ToString()));
            Store(more);
            Services.Start(typeof(LocationUpdateService));
        }

        sealed class FixListener : BroadcastReceiver
        {
            public int Heard;
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Extras?.GetString(LocationUpdateService.ExtraLocation) != null) Interlocked.Increment(ref Heard);
            }
        }

        [Fact]
        public void EachFixIsStoredMeasuredReportedLoggedAndBroadcast()
        {
            var listener = new FixListener();
            LocalBroadcastManager.GetInstance(Application.Context).RegisterReceiver(listener, new IntentFilter(LocationUpdateService.ActionBroadcast));
            StartWithGeofence(("GeoSearchMe", "1"), ("CTMODE", "1"), ("TrackTick", Services.MinutesAgo(5)), ("TrackingOn", "1"), ("LSUpdate", "1"));

            Fix(North(300), Lon);
            Fix(North(600), Lon);

            Assert.Equal(North(600).ToString(), Stored("StoreLalitude"));
            Assert.Equal(Lon.ToString(), Stored("StoreLongitude"));
            Assert.InRange(double.Parse(Stored("Entfernung")), 599, 601);
            Assert.NotNull(Stored("LCSTick"));
            // Reported once: the second fix comes within the minute.
            Assert.EndsWith(":POSITION:" + id + ":" + North(300) + ":" + Lon + ":1", Assert.Single(Positions()));
            using (var db = new SQLiteConnection(Path.Combine(DataDir, "TrackDatabase.db")))
                Assert.Equal(North(600), Assert.Single(db.Table<GpsLogData>().ToList()).Latitude);
            Assert.Equal(2, listener.Heard);
        }

        [Theory]
        [InlineData(50, 5, false, true)]    // inside the inner radius (100 m less the 10 m margin): the alarm flags are cleared
        [InlineData(300, 5, true, false)]   // between the radii (100 m, 500 m): reported
        [InlineData(300, 0, false, false)]  // between the radii, but reported less than a minute ago
        [InlineData(800, 5, false, false)]  // outside the outer radius
        public void TrackingModeReportsOnlyBetweenTheRadiiAndAtMostOncePerMinute(int metres, int lastReportMinutesAgo, bool reported, bool alarmCleared)
        {
            StartWithGeofence(("GeoFenceR1", "100"), ("GeoFenceR2", "500"), ("LTMODE", "1"), ("TrackTick", Services.MinutesAgo(lastReportMinutesAgo)), ("SendAlarm", "1"));

            Fix(North(metres), Lon);

            Assert.Equal(reported, Positions().Length == 1);
            Assert.Equal(alarmCleared ? "0" : "1", Stored("SendAlarm"));
        }

        [Theory]
        [InlineData("48.4", 0)]     // a fix right at the centre
        [InlineData("48.0", 300)]   // a whole-degree centre written with its decimal place
        public void TheDistanceIsMeasuredFromTheStoredCentre(string centre, int metres)
        {
            StartWithGeofence(("GeoFenceLali1", centre));

            Fix(Math.Round(double.Parse(centre) + metres / MetresPerDegree, 6), Lon);

            Assert.InRange(double.Parse(Stored("Entfernung")), metres - 1, metres + 1);
        }

        [Fact]
        public void NewIntervalsAreTakenAtTheNextFixWhenTheAppFlagsThem()
        {
            // "LSUpdate" as Setting stores it when location is switched on: the first fix reads everything.
            StartWithGeofence(("LSUpdate", "1"));
            Fix(North(10), Lon);
            // As SettingLocation stores a new slider position.
            Store(("UpdateIntervalInMilliseconds", "60000.5"), ("FastestUpdateIntervalInMilliseconds", "30000.5"), ("GPSUpdate", "1"), ("LSUpdate", "1"));

            Fix(North(20), Lon);

            Assert.Equal("60000", Stored("UpdateIntervalInMilliseconds"));
            Assert.Equal("30000", Stored("FastestUpdateIntervalInMilliseconds"));
            Assert.Equal("0", Stored("GPSUpdate"));
        }

        /// <summary>
        /// "Mich finden" off and on again in the settings: the stopped service hears no more fixes, so the next fix
        /// (the new service already had the current one) gives one track row and one debug report, not two.
        /// </summary>
        [Fact]
        public void AfterMichFindenOffAndOnEachFixIsHandledOnce()
        {
            Grant("SEND_SMS", "RECEIVE_SMS");
            Store(("ViewSetting", "2"));
            StartApp();
            Store(("TrackingOn", "1"), ("DebugSwitch", "1"), ("SRNummer", id));
            Fix(Lat, Lon);
            Device.Tap("navSettings");
            Device.Idle();
            Assert.True(Device.Tap("tglbtnSetting"));
            Assert.True(WaitFor(() => Printed("service").Contains("stopped SimpleUpdateService"), 10));
            Device.Idle();
            Assert.True(Device.Tap("tglbtnSetting"));
            Device.Idle(30);

            Fix(North(300), Lon);

            using (var db = new SQLiteConnection(Path.Combine(DataDir, "TrackDatabase.db")))
                Assert.Equal(North(300), Assert.Single(db.Table<GpsLogData>().ToList()).Latitude);
            Assert.Single(Received("sample-debug-bus.servicebus.windows.net", "debug"), m => m.Contains(":" + id + ": LocationService: LatestDistance "));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void DestroyedServiceHandsOverToTheKeepAliveAndTheWatchdogRestartsItOnlyWhenLocationIsOn(string locationEnabled, bool restarted)
        {
            // GeoLicenseAktiv as utilitys.ReadLizenz stores it on every start; no fix for 20 minutes.
            Store(("SetLocationEnabled", locationEnabled), ("GeoLicenseAktiv", "1"), ("TrackingOn", "1"), ("LCSTick", Services.MinutesAgo(20)));
            Services.Start(typeof(LocationUpdateService));

            Services.Stop(typeof(LocationUpdateService));
            Assert.Contains("started SimpleUpdateService", Printed("service"));
            Services.Start(typeof(ServiceBinderListner));

            Assert.Equal(restarted ? 2 : 1, Services.Started("LocationUpdateService", Printed("service")));
        }
    }
}
