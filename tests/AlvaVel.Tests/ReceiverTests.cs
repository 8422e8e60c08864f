using Android.Content;
using AlvaVel.Services;
using Xunit;

namespace AlvaVel.Tests
{
    public class ReceiverTests : DeviceTest
    {
        /// <summary>
        /// Counts every opening of MainActivity printed so far.
        /// </summary>
        static int MainActivityOpened() => Printed("activity").Count(a => a == "MainActivity");

        /// <summary>The location service registers the SMS and screen receivers when it is created with location on.</summary>
        static void StartLocationService()
        {
            // Permission and setting must be in place before the start, because the receivers are
            // registered when the service is created.
            Grant("ACCESS_FINE_LOCATION");
            Store(("SetLocationEnabled", "1"));
            Services.Start(typeof(LocationUpdateService));
        }

        [Fact]
        public void AlarmSmsRaisesAnAlarmNotificationAndOtherSmsNothing()
        {
            Grant("RECEIVE_SMS");
            StartLocationService();

            Device.ReceiveSms("+4917012345678", "Bis morgen!");
            Device.Idle(10);
            // Id 3 is the alarm SMS notification; an ordinary text must not raise it.
            Assert.Empty(Printed("notification").Where(n => n.StartsWith("3 | ")));

            Device.ReceiveSms("+4917012345678", "Hilfe!\r\nLalitude : 48.137\r\nLongitude : 11.575\r\nAltitude : 519\r\n");
            Device.Idle(10);
            Assert.Contains("3 | Alarm SMS von +4917012345678 | Position: Breitengrad 48.137, Längengrad 11.575 | ", Printed("notification"));
        }

        [Fact]
        public void WithoutTheSmsPermissionNoSmsReceiverIsRegistered()
        {
            // RECEIVE_SMS is not granted here, so even an alarm text is ignored.
            StartLocationService();

            Device.ReceiveSms("+4917012345678", "Hilfe!\r\nLalitude : 48.137\r\nLongitude : 11.575\r\n");
            Device.Idle(10);

            Assert.DoesNotContain(Printed("notification"), n => n.StartsWith("3 | "));
        }

        [Theory]
        [InlineData(Intent.ActionScreenOn, "1", true)]
        [InlineData(Intent.ActionScreenOff, "1", false)]
        [InlineData(Intent.ActionUserPresent, "0", false)]
        public void ScreenOnOpensTheAppWhenTheAlarmButtonIsWanted(string action, string buttonGUI, bool opens)
        {
            Store(("ButtonGUI", buttonGUI));
            StartLocationService();

            Device.Broadcast(new Intent(action));
            Device.Idle(30);

            // Only screen-on with ButtonGUI "1" opens the app.
            Assert.Equal(opens ? 1 : 0, MainActivityOpened());
        }

        [Theory]
        [InlineData("1", false, 1)]
        [InlineData("0", false, 0)]
        [InlineData("1", true, 1)]  // MainActivity already runs: not opened a second time
        public void WatchdogsReceiverReopensTheAppWhenItIsNotRunning(string btf, bool appRunning, int opened)
        {
            // Started before the settings are stored, so that opening is already counted.
            if (appRunning) StartApp();
            Store(("BTF", btf), ("AutoRestart", "1"));
            Services.Start(typeof(ServiceBinderListner));

            // A time tick wakes the watchdog; BTF "1" asks it to reopen the app.
            Device.Broadcast(new Intent(Intent.ActionTimeTick));
            Device.Idle(30);

            Assert.Equal(opened, MainActivityOpened());
        }
    }
}
