using Android.Widget;
using AlvaVel.Common;
using Xunit;

namespace AlvaVel.Tests
{
    /// <summary>The alarm button and the SMS button of the start page.</summary>
    public class AlarmTests : DeviceTest
    {
        const string Number = "+491701234567";
        const string Text = "Jemand sucht Hilfe - Bitte kontaktieren sie den Absender.";
        const string Bus = "sample-topic-bus.servicebus.windows.net";

        public AlarmTests()
        {
            // Each test is a new app process: the alarm flags start as the process starts them.
            VariablenPublic.AlertActive = true;
            // VariablenPublic is static, so a value left by an earlier test would otherwise change
            // this one.
            VariablenPublic.AlertSendPos = VariablenPublic.AlertSendID = false;
            VariablenPublic.AlertSMS1 = "";
            Store(("ViewSetting", "2"));
        }

        /// <summary>Starts the app with the alarm settings (null: not stored), then taps the alarm button at a fix without altitude.</summary>
        void Alarm(params (string, string)[] settings)
        {
            StartApp();
            // Settings go in after the start, and the values stored then are the ones the alarm
            // reads.
            Store(settings);
            // Only latitude and longitude are set, so the SMS reports altitude 0.
            Device.SetLocation(52.52, 13.405);
            Assert.True(Device.Tap("imageButton"));
            // Idle returns false if the app has not settled within 60 seconds.
            Assert.True(Device.Idle(60));
        }

        string Id => Stored("DeviceID");

        /// <summary>
        /// Collapses line breaks and runs of spaces, so the multi-line SMS compares as one line.
        /// </summary>
        static string Flat(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();

        /// <summary>
        /// Bus messages carry a prefix before the colon, so only the end of each message is
        /// compared.
        /// </summary>
        bool BusGot(string entity, string message) => Received(Bus, entity).Any(m => m.EndsWith(":" + message));

        [Fact]
        public void AlarmSendsSmsWithPositionAndIdThenBusMessagesAndPush()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            Alarm(("AlertSMS1", Number), ("AlertActive", "1"), ("AlertSendPos", "1"), ("AlertSendID", "1"));

            // "Lalitude" is spelled as the app writes it. The position appears twice, as labelled
            // fields and then as "lat:lon".
            Assert.Equal(new[] { $"{Number} | {Text} Lalitude : 52.52 Longitude : 13.405 Altitude : 0 52.52:13.405 Geräte-ID : {Id}" },
                Printed("sms").Select(Flat));
            Assert.True(BusGot("emergency", $"APOSITION:{Id}:52.52:13.405:1"));
            Assert.True(BusGot("geo1", $"POSITION:{Id}:52.52:13.405:1"));
            Assert.Contains(Received("sample-hub.servicebus.example", "sample-hub"), m => m.Contains($"NOTIFY::ALARM AUSGELÖST ! ..{Text}:") && m.Contains(Id));
            Assert.Contains(Received("sample-news-free.servicebus.example", "sample-news-free"), m => m.StartsWith("NOTIFY::ALARM AUSGELÖST !") && m.EndsWith(Id));
            Assert.Contains("Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst", Printed("toast"));
            Assert.DoesNotContain("Verbindungsprobleme. Nicht alle Alarme gesendet!", Printed("toast"));
            Assert.Equal(Android.Views.ViewStates.Visible, Device.Find("imageButton").Visibility);
        }

        /// <summary>Position and ID go into the SMS each as set; without fine location the position is 0/0.</summary>
        [Theory]
        [InlineData("1", "0", false, " Lalitude : 0 Longitude : 0 Altitude : 0 0:0")]
        [InlineData("0", "1", true, " Geräte-ID : {0}")]
        public void SmsCarriesPositionAndIdAsSet(string pos, string id, bool fineLocation, string tail)
        {
            Grant("SEND_SMS", "RECEIVE_SMS");
            if (fineLocation) Grant("ACCESS_FINE_LOCATION");
            // Refuses every runtime permission request, so only the permissions granted above
            // exist.
            Device.PermissionAnswer = false;
            Alarm(("AlertSMS1", Number), ("AlertActive", "1"), ("AlertSendPos", pos), ("AlertSendID", id));

            // The {0} in the tail becomes the device id; the first row has no placeholder and
            // stays unchanged.
            Assert.Equal(new[] { $"{Number} | {Text}" + string.Format(tail, Id) }, Printed("sms").Select(Flat));
            // Without fine location the bus gets 0:0 as well, not the set fix.
            Assert.True(BusGot("emergency", fineLocation ? $"APOSITION:{Id}:52.52:13.405:1" : $"APOSITION:{Id}:0:0:1"));
        }

        [Fact]
        public void WithoutSmsNumberAWarningShowsAndOnlyTheBusMessagesGoOut()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            Alarm(("AlertActive", "1"));

            Assert.Contains(Printed("dialog"), d => d.StartsWith("Warnung ! | ") && d.Contains("Sie haben keine SMS Nummer hinterlegt."));
            Assert.Empty(Printed("sms"));
            Assert.True(BusGot("emergency", $"APOSITION:{Id}:52.52:13.405:1"));
        }

        /// <summary>Only a missing AlertActive turns the alarm off; a stored "0" leaves the flag as it is.</summary>
        [Fact]
        public void AlarmOffSendsNothing()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            // A null value leaves AlertActive unstored, which is what turns the alarm off.
            Alarm(("AlertSMS1", Number), ("AlertActive", null));

            Assert.Contains("KEINE ALARMIERUNG!! Sie haben die SMS - Alarmierung deaktiviert !!!", Printed("toast"));
            Assert.Contains("KEINE ALARMIERUNG!! Sie haben die Alarmierung deaktiviert !!!", Printed("toast"));
            Assert.Empty(Printed("sms"));
            // Only messages carrying this device's id count, because the bus entities are shared.
            Assert.DoesNotContain(Received(Bus, "emergency"), m => m.Contains(Id));
            Assert.DoesNotContain(Received(Bus, "geo1"), m => m.Contains(Id));
        }

        /// <summary>
        /// Both SMS permissions missing: the setup dialog instead of the alarm. Only RECEIVE_SMS
        /// missing: a notice, and the alarm still goes out. OK on either asks for the setup wizard.
        /// </summary>
        [Theory]
        [InlineData(false, "FEHLER FUNKTION NICHT VERFÜGBAR")]
        [InlineData(true, "Impairment")]
        public void MissingSmsPermissionsShowTheSetupDialog(bool sendSms, string title)
        {
            Grant("ACCESS_FINE_LOCATION");
            if (sendSms) Grant("SEND_SMS");
            Device.PermissionAnswer = false;
            Alarm(("AlertSMS1", Number), ("AlertActive", "1"));

            Assert.Contains(Printed("dialog"), d => d.StartsWith(title + " | ") && d.EndsWith("| (OK) Einrichtung aktivieren, Abbruch"));
            // With SEND_SMS still granted, the alarm goes out and sends its one SMS.
            Assert.Equal(sendSms ? 1 : 0, Printed("sms").Length);
            Assert.Equal(sendSms, BusGot("emergency", $"APOSITION:{Id}:52.52:13.405:1"));
            Assert.True(Device.PressDialogButton("(OK) Einrichtung aktivieren"));
            // OK must set AssistRun to "0" within 5 seconds.
            Assert.True(WaitFor(() => Stored("AssistRun") == "0", 5));
        }

        /// <summary>Opens the SMS screen. Offline, because a breaking-news ticker takes the SMS button's place.</summary>
        void OpenSmsScreen()
        {
            Store(("AlertSMS1", Number));
            Device.SetNetwork(false, false);
            // While offline the start page shows btnSMS instead of the ticker.
            Device.Launch(Device.LauncherActivity);
            Assert.True(WaitFor(() => Printed("fragment").Contains("StartPage"), 20));
            Device.Idle(TimeSpan.FromSeconds(1));
            Assert.True(Device.Tap("btnSMS"));
            // The screen is ready only once SMSText has been filled in.
            Assert.True(WaitFor(() => Device.CurrentActivity is SendSMS && Device.Find<EditText>("SMSText").Text.Length > 0, 10));
            // The flag marks the SMS screen as opened from the start page; a successful send
            // clears it again.
            Assert.True(MainActivity.SenderSMSUser);
            // Network comes back only after the screen is open, so sending runs online.
            Device.SetNetwork(true, true);
        }

        [Fact]
        public void SmsButtonOpensThePrefilledSmsScreenThatSends()
        {
            Grant("SEND_SMS");
            OpenSmsScreen();

            Assert.Equal(Number, Device.Find<EditText>("SMSNumber").Text);
            Assert.Equal(Text, Device.Find<EditText>("SMSText").Text);
            Device.Type("SMSText", "Bitte rufen Sie zurück");
            Assert.True(Device.Tap("btnSendSMSNow"));
            Device.Idle();

            Assert.Equal(new[] { Number + " | Bitte rufen Sie zurück" }, Printed("sms"));
            Assert.Contains("SMS wurde gesendet.", Printed("toast"));
            Assert.IsType<MainActivity>(Device.CurrentActivity);
            Assert.False(MainActivity.SenderSMSUser);
        }

        [Theory]
        [InlineData("01701234567", true, "ACHTUNG Rufnummer muss mit + gefolgt von Länder und Ortskennung, eingegeben werden.")]
        [InlineData(Number, false, "Status fehlerhaft - SMS Versand nicht sichergestellt")]
        public void SmsScreenRefusesANumberWithoutPlusAndReportsAFailedSend(string number, bool sendSms, string toast)
        {
            if (sendSms) Grant("SEND_SMS");
            OpenSmsScreen();

            Device.Type("SMSNumber", number);
            Assert.True(Device.Tap("btnSendSMSNow"));
            Device.Idle();

            // Both cases keep the SMS screen open and send nothing: the first because the number
            // lacks "+", the second because SEND_SMS is missing.
            Assert.Contains(toast, Printed("toast"));
            Assert.Empty(Printed("sms"));
            Assert.IsType<SendSMS>(Device.CurrentActivity);
        }
    }
}
