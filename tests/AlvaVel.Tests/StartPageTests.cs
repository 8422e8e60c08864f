using System.Globalization;
using Android.Views;
using Android.Widget;
using AlvaVel.Common;
using Xunit;

namespace AlvaVel.Tests
{
    public class StartPageTests : DeviceTest
    {
        const string Offline = "Funktionalität eingeschränkt: Sie sind gerade nicht mit dem Internet verbunden.";

        public StartPageTests()
        {
            // The start page stays in front (no website over it).
            Store(("ViewSetting", "2"));
        }

        [Fact]
        public void StartPageShowsTheInboxAndABreakingNewsTickerThatOpensTheMessage()
        {
            StartApp();

            Assert.Contains("webView | https://www.portal.example/AppManifest/AppInboxSARP.html", Printed("webview"));
            var ticker = Device.Find<TextView>("mywidget");
            Assert.Equal(ViewStates.Visible, ticker.Visibility);
            Assert.StartsWith("EILMELDUNG :  Neue Regeln zum Schwerbehindertenausweis ab Januar .... ", ticker.Text);
            Assert.Equal(ViewStates.Gone, Device.Find("btnSMS").Visibility);

            Assert.True(Device.Tap("mywidget"));
            Device.Idle(10);
            Assert.Equal("WebPageToastExpress", Device.CurrentActivity.GetType().Name);
            Assert.Equal("https://www.news-portal.example/index.php/allgemeines/29-eilnachricht", Device.CurrentActivity.Intent.GetStringExtra("ToastURL"));
            Assert.Contains("webview1 | https://www.news-portal.example/index.php/allgemeines/29-eilnachricht", Printed("webview"));
        }

        [Fact]
        public void OtherLanguagesGetTheEnglishInbox()
        {
            Device.Locale = "en-US";
            StartApp();

            Assert.Contains("webView | https://www.portal.example/AppManifest/AppInboxSARP-EN.html", Printed("webview"));
            Assert.DoesNotContain("webView | https://www.portal.example/AppManifest/AppInboxSARP.html", Printed("webview"));
        }

        [Fact]
        public void OfflineWarningShowsWithoutInternetAndGoesWhenOnlineAgain()
        {
            Device.SetNetwork(false, false);
            // Not StartApp: the page keeps checking the network for about 14 s while offline.
            Device.Launch(Device.LauncherActivity);
            Assert.True(WaitFor(() => Shown("mywidget") == Offline, 20));

            Device.SetNetwork(true, true);
            Assert.True(WaitFor(() => Shown("mywidget") == null, 5));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void RestrictedUseBannerFollowsFLWarnung(string flWarnung, bool shown)
        {
            Store(("FLWarnung", flWarnung));
            StartApp();

            Assert.Equal(shown ? "NUTZUNG DER APP NUR EINGESCHRÄNKT MÖGLICH" : null, Shown("textView133"));
        }

        /// <summary>
        /// Each fix goes through the location service, which stores its distance from the stored home (its first fix
        /// is its reference); the timers turn the ball to that distance's colour and redraw the page, and the alarm
        /// button still sends afterwards, with the last fix.
        /// </summary>
        [Fact]
        public void StatusBallTakesTheColourOfEachFixAndTheAlarmButtonStillSends()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            VariablenPublic.AlertActive = true; // as a new process starts it
            StartApp();
            Store(("AlertSMS1", "+491701234567"));
            double home = double.Parse(Stored("GeoFenceLali1"), CultureInfo.InvariantCulture), lat = home;
            double lon = double.Parse(Stored("GeoFenceLong1"), CultureInfo.InvariantCulture);
            Device.SetLocation(home, lon);
            Device.Idle(30);

            // 111189.58 m per degree of latitude in the app's own distance formula.
            foreach (var (metres, ball) in new[] { (300, "KugelYellow"), (800, "KugelRot") })
            {
                Device.SetLocation(lat = Math.Round(home + metres / 111189.58, 6), lon);
                Device.Idle(30);
                NextTicks();
                Assert.True(WaitFor(() => Printed("image").LastOrDefault(l => l.StartsWith("imageButton")) == "imageButton | " + ball, 15), ball);
            }

            Assert.True(Device.Tap("imageButton"));
            Device.Idle(60);
            Assert.Single(Printed("sms"));
            Assert.Contains(Received("sample-topic-bus.servicebus.windows.net", "emergency"), m => m.EndsWith($"APOSITION:{Stored("DeviceID")}:{lat}:{lon}:1"));
        }

        /// <summary>Inside R1 (100) the ball turns green; exactly on a radius it keeps what it showed.</summary>
        [Theory]
        [InlineData("50", "KugelGruen", "G")]
        [InlineData("100", null, null)]
        public void StatusBallFollowsDistanceAgainstGeofenceRadii(string distance, string ball, string status)
        {
            StartApp();
            Assert.Equal(("100", "500"), (Stored("GeoFenceR1"), Stored("GeoFenceR2")));
            Store(("Entfernung", distance));

            NextTicks();

            if (ball != null) Assert.True(WaitFor(() => Printed("image").Contains("imageButton | " + ball), 15));
            else Thread.Sleep(2500);
            Assert.Equal(ball == null ? 0 : 1, Printed("image").Count(l => l.StartsWith("imageButton")));
            Assert.Equal(status, Stored("GeoFStatus"));
        }

        /// <summary>Brings the timers' next ticks forward: read the settings now, sort them a second later.</summary>
        static void NextTicks()
        {
            VariablenPublic.Rtimer.Change(0, 10000);
            VariablenPublic.Timer.Change(1000, 10000);
        }

        static string Shown(string id)
        {
            try
            {
                var v = Device.Find<TextView>(id);
                return Device.RunOnMain(() => v.Visibility == ViewStates.Visible ? v.Text : null);
            }
            catch (ArgumentException) { return null; }
        }
    }
}
