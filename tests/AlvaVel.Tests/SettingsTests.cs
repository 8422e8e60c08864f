using AlvaVel.Common;
using AlvaVel.Fragments;
using Android.Views;
using Android.Widget;
using Switch = Android.Widget.Switch;
using SQLite;
using Xunit;

namespace AlvaVel.Tests
{
    /// <summary>
    /// Settings page tests driven through taps and typing on the simulated device.
    /// </summary>
    public class SettingsTests : DeviceTest
    {
        /// <summary>First start with location and SMS allowed; the portal page that opens over the start page is closed, then the settings page opened.</summary>
        void OpenSettings()
        {
            StartApp();
            Device.Back();
            Device.Idle();
            Device.Tap("navSettings");
            Device.Idle();
        }

        /// <summary>
        /// The text after "id | ", e.g. "btnWP | kreisgruen" gives "kreisgruen"; null if that view
        /// never got an image.
        /// </summary>
        static string LastImage(string id) =>
            Printed("image").LastOrDefault(l => l.StartsWith(id + " | "))?.Substring(id.Length + 3);

        [Fact]
        public void SwitchesStoreTheirSettingsRotationIsAppliedAndTheServiceRadiosStayHidden()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            OpenSettings();
            Assert.Contains("Setting", Printed("fragment"));

            Assert.True(Device.Tap("tglRotate"));
            // AutoUpdate starts on, so this tap stores "0"; the other three switches start off.
            Assert.True(Device.Tap("AutoUpdate"));
            Assert.True(Device.Tap("tglAS"));
            Assert.True(Device.Tap("tglGui"));
            Device.Idle();
            Assert.Equal("1", Stored("Rotate"));
            Assert.Equal("0", Stored("AutoUpdate"));
            Assert.Equal("1", Stored("AutoRestart"));
            Assert.Equal("1", Stored("ButtonGUI"));

            // MainActivity applies the rotation when the next page opens.
            Device.Tap("navStart");
            Device.Idle();
            Assert.Equal("orientation FullSensor", Printed("screen").Last(l => l.StartsWith("orientation")));

            // Free version: the service radios stay hidden and no licence value turns "1".
            Device.Tap("navSettings");
            Device.Idle();
            foreach (var radio in new[] { "LCS", "SS", "SJ", "SBS", "BTF" })
                Assert.False(Device.Tap(radio), radio + " can be tapped");
            foreach (var licence in new[] { "LizenzStatus", "ADMLicense", "ELic" })
                Assert.Equal("0", Stored(licence));
            Assert.DoesNotContain(Printed("toast"), t => t.Contains("Service"));
        }

        [Fact]
        public void AlarmNumberIsStoredOnlyWithLeadingPlus()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            OpenSettings();
            // Counted first, so only a warning caused by this input counts.
            int warnings = Printed("toast").Count(t => t.StartsWith("ACHTUNG Rufnummer"));

            Device.Type("SrNum", "01712345678");
            Device.Idle();
            Assert.Equal(warnings + 1, Printed("toast").Count(t => t.StartsWith("ACHTUNG Rufnummer muss mit +")));
            // A rejected number is never stored.
            Assert.Null(Stored("AlertSMS1"));

            Device.Type("SrNum", "+491712345678");
            Device.Idle();
            Assert.Equal("+491712345678", Stored("AlertSMS1"));
            Assert.Equal("+491712345678", VariablenPublic.AlertSMS1);

            // Reopening the page shows the number read back from the store.
            Device.Tap("navStart");
            Device.Idle();
            Device.Tap("navSettings");
            Device.Idle();
            Assert.Equal("+491712345678", Device.Find<EditText>("SrNum").Text);
        }

        [Fact]
        public void MichFindenOffStopsTheBackgroundServicesAndOnStartsThemAgain()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            OpenSettings();
            Assert.True(Device.Find<Switch>("tglbtnSetting").Checked);
            Assert.Equal("Mich finden", Device.Find<TextView>("textView5").Text);

            Device.Tap("tglbtnSetting");
            // The stop happens in the background, so wait for it before checking the stored
            // values.
            Assert.True(WaitFor(() => Printed("service").Contains("stopped SimpleUpdateService"), 10));
            Device.Idle();
            Assert.Equal("0", Stored("GeoSearchMe"));
            Assert.Equal("0", Stored("LTMODE"));
            Assert.Equal("0", Stored("SetLocationEnabled"));
            Assert.Contains(Printed("dialog"), d => d.StartsWith("Wichtiger Hinweis! | Durch das deaktivieren dieser Funktion"));
            Assert.Contains("stopped LocationUpdateService", Printed("service"));
            Assert.Contains("stopped ServiceBinderListner", Printed("service"));

            // Counted first, so only the start caused by switching on counts.
            int started = Printed("service").Count(s => s == "started LocationUpdateService");
            Device.Tap("tglbtnSetting");
            Device.Idle();
            Assert.Equal("1", Stored("GeoSearchMe"));
            Assert.Equal("1", Stored("AlertSendPos"));
            Assert.Equal("1", Stored("AlertSendID"));
            Assert.Equal("1", Stored("SetLocationEnabled"));
            Assert.Equal(started + 1, Printed("service").Count(s => s == "started LocationUpdateService"));
            Assert.Contains(Printed("dialog"), d => d.StartsWith("Wichtiger Hinweis! | Neustart der App empfohlen"));

            // On a second time, one alarm SMS is still noticed once by search and once by the location service.
            int stopped = Printed("service").Count(s => s == "stopped SimpleUpdateService");
            Device.Tap("tglbtnSetting");
            // Wait for the stop before switching on again, or the second start could overlap the
            // first stop.
            Assert.True(WaitFor(() => Printed("service").Count(s => s == "stopped SimpleUpdateService") > stopped, 10));
            Device.Tap("tglbtnSetting");
            Device.Idle();
            Device.ReceiveSms("+4917012345678", "Hilfe!\r\nLalitude : 48.137\r\nLongitude : 11.575\r\n");
            Device.Idle(10);
            Assert.Equal(2, Printed("notification").Count(n => n.StartsWith("3 | ")));
        }

        [Fact]
        public void MichFindenWithOnlyOneSmsPermissionShowsThePermissionNoticeAndStaysOff()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS");
            // The permission request for RECEIVE_SMS is denied.
            Device.PermissionAnswer = false;
            OpenSettings();
            Device.Tap("tglbtnSetting");
            Assert.True(WaitFor(() => Printed("service").Contains("stopped SimpleUpdateService"), 10));
            Device.Idle();

            Device.Tap("tglbtnSetting");
            Device.Idle();
            Assert.Contains(Printed("dialog"), d => d.StartsWith("Hinweis zu Berechtigungen | "));
            Assert.Equal("0", Stored("GeoSearchMe"));
            Assert.False(Device.Find<Switch>("tglbtnSetting").Checked);
        }

        [Fact]
        public void WithoutPreciseLocationTheNoticeAsksOnceAndMichFindenStaysLocked()
        {
            Grant("SEND_SMS", "RECEIVE_SMS");
            // Set before the page opens, so the location notice is shown on this opening.
            Setting.AllowFineLocation = false;
            OpenSettings();
            // Shown only once; after OK, Show_LocationNotice is "1" and reopening shows no second
            // notice.
            Assert.Single(Printed("dialog"), d => d.StartsWith("Hinweis zum Standort | Diese App benötigt Ihren genauen Standort"));
            Assert.Equal("0", Stored("AllowFineLocation"));
            // The switch stays disabled until precise location is granted.
            Assert.False(Device.Tap("tglbtnSetting"));
            Device.Tap("textView5");
            Device.Idle();
            Assert.DoesNotContain("SettingLocation", Printed("activity"));

            Assert.True(Device.PressDialogButton("OK"));
            Device.Idle();
            Assert.Contains("android.permission.ACCESS_FINE_LOCATION granted", Printed("permission"));
            Assert.Equal("1", Stored("Show_LocationNotice"));

            Device.Tap("navStart");
            Device.Idle();
            Device.Tap("navSettings");
            Device.Idle();
            Assert.Single(Printed("dialog"), d => d.StartsWith("Hinweis zum Standort"));
            Assert.True(Device.Find("tglbtnSetting").Enabled);
            Device.Tap("textView5");
            Device.Idle();
            Assert.Equal("SettingLocation", Device.CurrentActivity.GetType().Name);
        }

        [Fact]
        public void QrCodeShowsTheDeviceIdAndTakesTurnsWithTheButtons()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            OpenSettings();

            Assert.True(Device.Tap("tbDelbtn"));
            Device.Idle();
            // Built the same way the app builds it: a 600x600 QR code of the DeviceID, compared by
            // its printed form.
            var expected = new ZXing.Android.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 600, Height = 600 } }
                .Write(Stored("DeviceID"));
            Assert.Equal("bitmap " + expected, LastImage("qrimg"));
            Assert.Equal(ViewStates.Visible, Device.Find("qrimg").Visibility);
            // While the code is shown, neither button can be tapped. Tapping the code hides it and
            // unlocks them.
            Assert.False(Device.Tap("tbDelbtn"));
            Assert.False(Device.Tap("tbDelbtnDB"));

            Assert.True(Device.Tap("qrimg"));
            Device.Idle();
            Assert.Equal(ViewStates.Invisible, Device.Find("qrimg").Visibility);
            Assert.True(Device.Tap("tbDelbtnDB"));
        }

        [Fact]
        public void DeleteDataEmptiesTheOfflineArticlesAndRebuildsADamagedCache()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            OpenSettings();
            string Db(string name) => Path.Combine(DataDir, name);
            using (var db = new SQLiteConnection(Db("RSSOfflineDB.db")))
            {
                db.CreateTable<RSSView.RSSOfflineDB>();
                db.Insert(new RSSView.RSSOfflineDB { Title = "Artikel", Link = "https://www.news-portal.example/a" });
            }
            // A damaged file must be rebuilt as an empty database. A missing file must stay
            // missing.
            File.WriteAllText(Db("BRSSOfflineDB.db"), "no database");
            File.Delete(Db("MRSSOfflineDB.db"));

            Device.Tap("tbDelbtnDB");
            Device.Idle();
            // Dialogs print as "title | message | buttons".
            Assert.Contains("Daten löschen | Bitte wählen sie aus, welche Daten gelöscht werden sollen. | abbrechen, Inhalte", Printed("dialog"));
            Device.PressDialogButton("abbrechen");
            Device.Idle();
            // Cancelling deletes nothing.
            using (var db = new SQLiteConnection(Db("RSSOfflineDB.db"))) Assert.Equal(1, db.Table<RSSView.RSSOfflineDB>().Count());

            Device.Tap("tbDelbtnDB");
            Device.PressDialogButton("Inhalte");
            Assert.True(WaitFor(() => Printed("toast").Contains("Offline Artikel gelöscht"), 10));
            using (var db = new SQLiteConnection(Db("RSSOfflineDB.db"))) Assert.Equal(0, db.Table<RSSView.RSSOfflineDB>().Count());
            using (var db = new SQLiteConnection(Db("BRSSOfflineDB.db"))) Assert.Equal(0, db.Table<RSSView.RSSOfflineDB>().Count());
            Assert.False(File.Exists(Db("MRSSOfflineDB.db")));
        }

        [Fact]
        public void DebugOnWithANonNumericTickLeavesThatLightAndKeepsTheAppRunning()
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            File.WriteAllText(Path.Combine(DataDir, "config.xml"), "<DualSIM>0</DualSIM>");
            // A non-numeric tick for the toast light.
            Store(("DualSIM", "0"), ("GeoSearchMe", "0"), ("ADMLicense", "0"), ("ViewSetting", "2"), ("WebToastTick", "x"));
            StartApp();
            Device.Tap("navSettings");
            Device.Idle();
            Assert.True(Device.Tap("tglbtn"));
            // The WebJob light turning green shows the check has run.
            Assert.True(WaitFor(() => LastImage("btnWP") == "kreisgruen", 15));
            // Gives the check time; the unreadable tick must leave btnTM yellow instead of
            // stopping the app.
            Thread.Sleep(1000);
            Assert.Equal("kreisgelb", LastImage("btnTM"));
            Assert.True(Device.Tap("tglbtn"));
            Device.Idle();
            Assert.Equal("0", Stored("DebugSwitch"));
        }

        /// <summary>
        /// The status lights run only after the debug switch is turned on, which needs an installation
        /// that has no debug value yet (the switch then shows unchecked). "Mich finden" is off, so no
        /// background service writes the ticks. Lights turn yellow and red by the age of each tick.
        /// </summary>
        [Theory]
        [InlineData("kreisgruen")]
        [InlineData("kreiswgelb")]
        [InlineData("kreisred")]
        public void DebugOnShowsStatusLightsByTickAgeAndOffHidesTheDebugFields(string band)
        {
            Grant("ACCESS_FINE_LOCATION", "SEND_SMS", "RECEIVE_SMS");
            File.WriteAllText(Path.Combine(DataDir, "config.xml"), "<DualSIM>0</DualSIM>");
            Store(("DualSIM", "0"), ("GeoSearchMe", "0"), ("ADMLicense", "0"), ("ViewSetting", "2"));
            StartApp();
            Device.Tap("navSettings");
            Device.Idle();
            // Unchecked because no DebugSwitch value is stored yet.
            Assert.False(Device.Find<Switch>("tglbtn").Checked);

            // Tick ages in minutes; the check runs about 5 s after the switch is turned on.
            var ages = new Dictionary<string, double[]>
            {
                ["kreisgruen"] = new[] { 0, 14.5, 9, 59, 29, 9 },
                ["kreiswgelb"] = new[] { 10 / 60.0, 16.5, 12, 65, 45, 15 },
                ["kreisred"] = new[] { 30 / 60.0, 18.5, 16, 71, 61, 21 },
            }[band];
            var lights = new[] { ("btnLCS", "LCSTick"), ("btnSJ", "SJTick"), ("btnSBS", "SBSTick"), ("btnWP", "WebJobTick"), ("btnTM", "WebToastTick"), ("btnSS", "SensorTick") };
            // Each tick is UTC now minus its age in DateTime ticks, e.g. 9 min gives
            // UtcNow.AddMinutes(-9).Ticks.
            var ticks = lights.Select((l, i) => (l.Item2, DateTime.UtcNow.AddMinutes(-ages[i]).Ticks.ToString())).ToArray();
            // Stored before the switch is turned on, so the first check reads these ages.
            Store(ticks);
            Assert.True(Device.Tap("tglbtn"));
            Device.Idle();
            Assert.Equal("1", Stored("DebugSwitch"));
            Assert.Contains(Printed("dialog"), d => d.StartsWith("Hinweis ! | Bei der Aktivierung der Debugfunktion"));
            // Right after turning on, btnLCS shows yellow before the ages are judged.
            Assert.Equal("kreisgelb", LastImage("btnLCS"));
            Device.Type("textLernet", "Gruppe7");
            Device.Idle();
            Assert.Equal("Gruppe7", Stored("SRNummer"));

            // For the sensor, 9 minutes is already yellow; in the other bands it matches the band.
            string sensor = band == "kreisgruen" ? "kreisgelb" : band;
            // On failure the message lists every printed image line.
            Assert.True(WaitFor(() => LastImage("btnTM") == band && LastImage("btnSS") == sensor, 15), string.Join("; ", Printed("image")));
            // Services left running by earlier tests in this process may have renewed a tick meanwhile.
            for (int i = 0; i < 5; i++)
                if (Stored(lights[i].Item2) == ticks[i].Item2) Assert.Equal((lights[i].Item1, band), (lights[i].Item1, LastImage(lights[i].Item1)));

            Assert.True(Device.Tap("tglbtn"));
            Device.Idle();
            Assert.Equal("0", Stored("DebugSwitch"));
            Assert.Equal("0", Stored("AlertSendPos"));
            Assert.Equal("0", Stored("AlertSendID"));
            Assert.All(lights, l => Assert.Equal(ViewStates.Invisible, Device.Find(l.Item1).Visibility));
            int updates = Printed("image").Count(i => i.StartsWith("btnLCS "));
            // Longer than 10 s with no new btnLCS image shows the light updates have stopped.
            Thread.Sleep(10500);
            Assert.Equal(updates, Printed("image").Count(i => i.StartsWith("btnLCS ")));
            // AutoUpdate was never touched in this test, so it is still on and this tap stores
            // "0".
            Assert.True(Device.Tap("AutoUpdate"));
            Device.Idle();
            Assert.Equal("0", Stored("AutoUpdate"));
        }
    }
}
