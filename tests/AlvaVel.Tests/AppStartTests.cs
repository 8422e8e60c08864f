using Android.Stub;
using AlvaVel.Common;
using Xunit;

namespace AlvaVel.Tests
{
    public class AppStartTests : DeviceTest
    {
        /// <summary>Without precise location (a first start before any permission) nothing runs in the background, and nothing crashes.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FirstStartStoresDefaultsShowsStartPageAndOpensTheChosenView(bool fineLocation)
        {
            // Granted before the launch, so the first start already sees the permission.
            if (fineLocation) Grant("ACCESS_FINE_LOCATION");
            StartApp();

            Assert.Equal("1", Stored("GeoSearchMe"));
            Assert.Equal("0", Stored("LizenzStatus"));
            Assert.Equal("100", Stored("GeoFenceR1"));
            // The stored ID equals the one the app holds in memory.
            Assert.Equal(VariablenPublic.DeviceHardwareID, Stored("DeviceID"));
            Assert.True(File.Exists(Path.Combine(DataDir, "config.xml")));
            Assert.Contains("StartPage", Printed("fragment"));
            Assert.Contains("WebPageLoad", Printed("activity"));
            // GeoSearchMe "1" with precise location: the three background services run, and LocationUpdateService finds location enabled.
            foreach (var service in new[] { "LocationUpdateService", "ServiceBinderListner", "SimpleUpdateService" })
                Assert.Equal(fineLocation, Printed("service").Contains("started " + service));
            // Without the permission the key is never written, so it reads null rather than "0".
            Assert.Equal(fineLocation ? "1" : null, Stored("SetLocationEnabled"));
            Assert.Empty(Device.Crashes);
            // Push registration was queued.
            Assert.Contains("started MyRegistrationService", Printed("service"));
            // FireBaseFlag holds a UTC tick count, the same format the watchdog tests write.
            Assert.NotNull(Stored("FireBaseFlag"));
        }

        [Theory]
        [InlineData("1", "RSSView")]
        [InlineData("2", "StartPage")]
        public void ViewSettingChoosesWhatOpensOverTheStartPage(string viewSetting, string lastPage)
        {
            Store(("ViewSetting", viewSetting));
            StartApp();

            // Last(), because the start page is shown first and the chosen view opens over it;
            // neither choice launches WebPageLoad.
            Assert.Equal(lastPage, Printed("fragment").Last());
            Assert.DoesNotContain("WebPageLoad", Printed("activity"));
            Assert.Equal("MainActivity", Device.CurrentActivity.GetType().Name);
        }

        [Fact]
        public void NavigationOpensEachPageWithItsFullSetup()
        {
            Store(("ViewSetting", "2"));
            StartApp();

            // Cleared so the fragment list holds only what the next tap opened.
            Clear();
            Device.Tap("navNews");
            Device.Idle(30);
            Assert.Equal(new[] { "RSSView" }, Printed("fragment"));
            Assert.Contains(Printed("dialog"), d => d.StartsWith("Bitte warten | lade aktuelle Nachrichten"));

            Device.Tap("navSettings");
            Device.Idle(30);
            Assert.Equal("Setting", Printed("fragment").Last());
            Assert.True(Device.Find<Android.Widget.Switch>("tglbtnSetting").Checked);

            Device.Tap("navAbout");
            Device.Idle(30);
            Assert.Equal("About", Printed("fragment").Last());
            Assert.Contains(Stored("DeviceID"), Device.Find<Android.Widget.TextView>("txt_DeviceID").Text);

            // Cleared again, so the single StartPage entry must come from this tap.
            Clear();
            Device.Tap("navStart");
            Device.Idle(30);
            Assert.Equal(new[] { "StartPage" }, Printed("fragment"));
            Assert.Contains("webView | https://www.portal.example/AppManifest/AppInboxSARP.html", Printed("webview"));
        }

        /// <summary>
        /// A second start keeps the device ID and what the user set (here: no background services,
        /// a wider first radius). The first-start defaults come back only when config.xml or the
        /// DualSIM key is gone; the device ID survives that too.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("config.xml", true)]
        [InlineData("DualSIM", true)]
        public void SecondStartKeepsTheDeviceIdAndRedoesDefaultsOnlyWhenTheirMarkIsGone(string lost, bool defaults)
        {
            Grant("ACCESS_FINE_LOCATION");
            StartApp();
            string id = Stored("DeviceID");
            // Values a user could have set; a start that keeps settings must leave them as they
            // are.
            Store(("GeoFenceR1", "250"), ("GeoSearchMe", "0"));
            if (lost == "config.xml") File.Delete(Path.Combine(DataDir, "config.xml"));
            if (lost == "DualSIM") Android.App.Application.Context.GetSharedPreferences("NEUSP", Android.Content.FileCreationMode.MultiProcess).Edit().Remove("DualSIM").Commit();

            // Restart: the device boots again and the app's process starts afresh.
            Device.Idle(5);
            Device.Reset();
            // The app's statics live in this test process, so they are set back by hand to what a
            // fresh process starts with. The device ID can then only come back from storage.
            VariablenPublic.DeviceHardwareID = "";
            VariablenPublic.GeoSearchMe = "0";
            Device.Boot(DataDir, App);
            StartApp();

            Assert.Contains("StartPage", Printed("fragment"));
            Assert.Equal(id, Stored("DeviceID"));
            // The stored ID has been read back into the static.
            Assert.Equal(id, VariablenPublic.DeviceHardwareID);
            Assert.Equal(defaults ? "100" : "250", Stored("GeoFenceR1"));
            Assert.Equal(defaults ? "1" : "0", Stored("GeoSearchMe"));
            Assert.Equal(defaults, Printed("service").Contains("started LocationUpdateService"));
        }

        static void Clear()
        {
            // Locked because the app also writes output from timers and the pool.
            lock (Device.Output) Device.Output.Clear();
        }
    }
}
