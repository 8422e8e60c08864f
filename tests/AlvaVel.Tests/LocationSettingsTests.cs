using AlvaVel.Common;
using Android.Widget;
using RadioButton = Android.Widget.RadioButton;
using Xunit;

namespace AlvaVel.Tests
{
    public class LocationSettingsTests : DeviceTest
    {
        static bool IsChecked(string id) => Device.Find<RadioButton>(id).Checked;

        [Fact]
        public void SliderSetsTheIntervalViewChoiceIsStoredAndBackRunsTheConsistencyCheck()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            StartApp();
            // Back closes the page the first start opened, so the navigation can be reached.
            Device.Back();
            Device.Idle();
            Device.Tap("navSettings");
            Device.Idle();
            Assert.True(Device.Tap("btnEsetup"));
            Device.Idle();
            Assert.Equal("SettingLocation", Device.CurrentActivity.GetType().Name);
            // The default 720000 ms, 12 minutes, is step 100.
            Assert.Equal("12 Min. 0 Sek.", Device.Find<TextView>("GPSSec").Text);
            Assert.Equal(100, Device.Find<SeekBar>("seekBarGPS").Progress);
            // Web_View matches the first-start choice "0".
            Assert.True(IsChecked("Web_View"));

            Assert.True(Device.Seek("seekBarGPS", 0));
            Device.Idle();
            Assert.Equal("30 Sekunden", Device.Find<TextView>("GPSSec").Text);
            Assert.Equal("30000", Stored("UpdateIntervalInMilliseconds"));
            // The fastest interval is a third: 30000 / 3 = 10000.
            Assert.Equal("10000", Stored("FastestUpdateIntervalInMilliseconds"));
            Assert.Equal("1", Stored("LSUpdate"));

            // Each choice stores its digit and leaves only its own button checked.
            foreach (var (view, value) in new[] { ("Start_View", "2"), ("Web_View", "0"), ("Artikel_View", "1") })
            {
                Assert.True(Device.Tap(view));
                Device.Idle();
                Assert.Equal(value, Stored("ViewSetting"));
                foreach (var other in new[] { "Web_View", "Artikel_View", "Start_View" })
                    Assert.Equal(other == view, IsChecked(other));
            }

            // Cleared first, so the "1" seen after Back must have been written on leaving the
            // page.
            Store(("GPSUpdate", "0"));
            Device.Back();
            Device.Idle();
            Assert.NotEqual("SettingLocation", Device.CurrentActivity?.GetType().Name);
            Assert.Equal("1", Stored("GPSUpdate"));
            // Keys added since the first start exceed config.xml by more than one: the check logs the gap.
            Assert.True(int.Parse(Stored("DumpDiv")) < -1);
            Assert.Contains("Error: Consistency", File.ReadAllText(Path.Combine(DataDir, "VARDumpLog.log")));
        }

        /// <summary>Step n means n * 6900 + 30000 ms, shown in seconds below a minute; the fastest interval is a third.</summary>
        [Theory]
        [InlineData(0, "30 Sekunden", 30000)]
        [InlineData(4, "58 Sekunden", 57600)]
        [InlineData(5, "1 Min. 4 Sek.", 64500)]
        [InlineData(50, "6 Min. 15 Sek.", 375000)]
        [InlineData(100, "12 Min. 0 Sek.", 720000)]
        public void SliderStepMapsToIntervalAndText(int step, string text, int milliseconds)
        {
            // Step 4 is 57600 ms, shown rounded as 58 s; step 5 is 64500 ms, shown as 1 Min. 4
            // Sek. with the half second dropped.
            Grant("ACCESS_FINE_LOCATION");
            // 36900 = 1 × 6900 + 30000 is step 1, so every step in the data moves the slider.
            Store(("UpdateIntervalInMilliseconds", "36900"));
            Device.Launch(typeof(SettingLocation));
            Device.Idle();
            Assert.Equal(1, Device.Find<SeekBar>("seekBarGPS").Progress);

            Assert.True(Device.Seek("seekBarGPS", step));
            Device.Idle();
            Assert.Equal(text, Device.Find<TextView>("GPSSec").Text);
            Assert.Equal(milliseconds.ToString(), Stored("UpdateIntervalInMilliseconds"));
            // Integer division, e.g. 64500 / 3 = 21500.
            Assert.Equal((milliseconds / 3).ToString(), Stored("FastestUpdateIntervalInMilliseconds"));
            Assert.Equal("1", Stored("GPSUpdate"));
        }

        [Fact]
        public void OpeningRoundsTheStoredIntervalDownToAStepAndWithoutLocationLocksTheSlider()
        {
            Store(("UpdateIntervalInMilliseconds", "100000"), ("ViewSetting", "12"));
            Device.Launch(typeof(SettingLocation));
            Device.Idle();

            // (100000 − 30000) / 6900 ≈ 10.1 gives step 10, which stores back 10 × 6900 + 30000 =
            // 99000.
            Assert.Equal(10, Device.Find<SeekBar>("seekBarGPS").Progress);
            Assert.Equal("99000", Stored("UpdateIntervalInMilliseconds"));
            Assert.Equal("1 Min. 40 Sek.", Device.Find<TextView>("GPSSec").Text);
            // The digits are tested in order 0, 1, 2, so the last one found wins.
            Assert.True(IsChecked("Start_View"));
            Assert.False(IsChecked("Artikel_View"));
            Assert.False(IsChecked("Web_View"));
            // No location permission is granted here, so the slider is locked and the stored value
            // stays.
            Assert.False(Device.Seek("seekBarGPS", 0));
            Assert.Equal("99000", Stored("UpdateIntervalInMilliseconds"));
        }
    }
}
