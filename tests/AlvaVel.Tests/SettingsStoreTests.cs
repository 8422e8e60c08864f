using System.Globalization;
using AlvaVel.Common;
using AlvaVel.Helpers;
using Xunit;

namespace AlvaVel.Tests
{
    public class SettingsStoreTests : DeviceTest
    {
        string ConfigFile => Path.Combine(DataDir, "config.xml");
        string DumpLog => Path.Combine(DataDir, "VARDumpLog.log");

        /// <summary>
        /// Elements without a root, e.g. Tags(("A", "1")) gives "&lt;A&gt;1&lt;/A&gt;".
        /// </summary>
        static string Tags(params (string Key, string Value)[] values) => string.Concat(values.Select(v => $"<{v.Key}>{v.Value}</{v.Key}>"));

        /// <summary>The files the backend keeps for a host path (uploads under their own name, requests as NNNNNN.msg with the request line).</summary>
        static string[] Backend(string hostPath)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("BACKEND_STATE") ?? throw new InvalidOperationException("run behind the backend"), hostPath);
            return Directory.Exists(dir) ? Directory.GetFiles(dir) : System.Array.Empty<string>();
        }

        [Fact]
        public void LeavingLocationSettingsRestoresAGapFromConfigFileAndReportsTheDump()
        {
            Grant("ACCESS_FINE_LOCATION");
            // A unique id per run, so the upload lookup below finds only this run's file.
            string id = "T3GAP" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var kept = new[] { ("DeviceID", id), ("DebugSwitch", "1"), ("SRNummer", "T3"), ("UpdateIntervalInMilliseconds", "720000"),
                ("FastestUpdateIntervalInMilliseconds", "240000"), ("LSUpdate", "1"), ("GPSUpdate", "1") };
            Store(kept);
            // The file has two keys the store lost (one of them first) and an older DeviceID.
            File.WriteAllText(ConfigFile, Tags(("AlertSMS1", "+4930123"), ("DeviceID", "OLD"), ("Rotate", "1")) + Tags(kept.Skip(1).ToArray()));

            Device.Launch(typeof(SettingLocation));
            Device.Idle();
            Device.Back();
            Assert.True(Device.Idle(60));

            Assert.Equal("+4930123", Stored("AlertSMS1"));
            Assert.Equal("1", Stored("Rotate"));
            Assert.Equal(id, Stored("DeviceID"));
            // DumpDiv is file elements minus store keys: 9 - 7 = 2. After the two lost keys are
            // restored the store also holds 9.
            Assert.Equal("2", Stored("DumpDiv"));

            // The dump is uploaded as VAR-{DeviceID}-...; exactly one such file is expected.
            var upload = Backend("www.portal.example/AppSender/upload").Single(f => Path.GetFileName(f).StartsWith("VAR-" + id + "-"));
            Assert.Contains("Error: Consistency", File.ReadAllText(upload));
            Assert.Contains("DumpDiv = 2", File.ReadAllText(upload));
            Assert.Single(Backend("www.portal.example/AppSender/ErrReport.aspx"), f => File.ReadAllText(f).StartsWith("POST /AppSender/ErrReport.aspx?ErrorText=VAR-" + id + "-"));
            Assert.Contains(Received("sample-debug-bus.servicebus.windows.net", "debug"), m => m.Contains("T3: DumpReport: ") && m.Contains("DeviceID = " + id));
            // The upload reply matched, so the log and its per-device copy are gone.
            Assert.Empty(Directory.GetFiles(DataDir, "*.log"));

            // The check on destroy finds the counts equal and rewrites the file from the store.
            Assert.Contains("<DumpDiv>2</DumpDiv>", File.ReadAllText(ConfigFile));
            Assert.Contains($"<DeviceID>{id}</DeviceID>", File.ReadAllText(ConfigFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutUsableConfigFileTheStoreIsWrittenAsTags(bool oversized)
        {
            Store(("DeviceID", "D1"), ("Rotate", "0"));
            // A file this large is treated like a missing one: nothing is restored from it, and it
            // is overwritten.
            if (oversized) File.WriteAllText(ConfigFile, "<Big>" + new string('x', 20480) + "</Big>");

            // Without a usable file the store is written out even when not saving.
            Assert.True(new utilitys().VcheckConsistency(false).Result);

            Assert.Equal(Tags(("DeviceID", "D1"), ("Rotate", "0")), File.ReadAllText(ConfigFile));
            Assert.Null(Stored("DumpDiv"));
            Assert.Null(Stored("Big"));
        }

        /// <summary>
        /// Consistent when the store holds as many keys as the file has elements, or one more; saving then
        /// rewrites the file. Otherwise the difference goes to DumpDiv, the dump log is written and kept
        /// (debug is off, so nothing is uploaded) and keys missing from the store are restored.
        /// </summary>
        [Theory]
        [InlineData(0, 0, true, null)]
        [InlineData(0, 0, false, null)]
        [InlineData(1, 0, true, null)]
        [InlineData(2, 0, true, "-2")]
        [InlineData(0, 1, true, "1")]
        public void CountsDecideBetweenRewriteAndRestore(int storeExtra, int fileExtra, bool saving, string dumpDiv)
        {
            // DebugSwitch "0" keeps the dump log local, so its presence shows whether a dump was
            // written.
            var store = new List<(string, string)> { ("DebugSwitch", "0"), ("DeviceID", "NEW") };
            store.AddRange(Enumerable.Range(0, storeExtra).Select(i => ("Added" + i, "a")));
            Store(store.ToArray());
            string file = Tags(("DebugSwitch", "0"), ("DeviceID", "OLD")) + Tags(Enumerable.Range(0, fileExtra).Select(i => ("Lost" + i, "l" + i)).ToArray());
            File.WriteAllText(ConfigFile, file);

            Assert.True(new utilitys().VcheckConsistency(saving).Result);

            Assert.Equal(dumpDiv, Stored("DumpDiv"));
            // The store's DeviceID always wins over the file's "OLD".
            Assert.Equal("NEW", Stored("DeviceID"));
            Assert.Equal(dumpDiv != null, File.Exists(DumpLog));
            // Only a consistent save rewrites the file. A restore leaves the file as it was.
            Assert.Equal(saving && dumpDiv == null ? Tags(store.ToArray()) : file, File.ReadAllText(ConfigFile));
            for (int i = 0; i < fileExtra; i++) Assert.Equal("l" + i, Stored("Lost" + i));
        }

        /// <summary>The partner's number is read from the documents folder (here HOME/Documents), under the device ID stored for the name.</summary>
        [Fact]
        public void PartnerSmsNumberIsThatOfTheWholeDeviceId()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            // HOME is redirected so MyDocuments resolves under DataDir; it is restored in finally.
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            try
            {
                using (var db = new SQLite.SQLiteConnection(Path.Combine(DataDir, "LocationDB.db")))
                {
                    db.CreateTable<LocationDB>();
                    db.Insert(new LocationDB { Name = "Anna", DeviceID = "AB12" });
                }
                using (var db = new SQLite.SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SMSPartnerPDB.db")))
                {
                    db.CreateTable<SMSDB>();
                    // "XAB12" ends with "AB12". The lookup must match the whole id, not a part of
                    // it.
                    db.Insert(new SMSDB { DeviceID = "XAB12", Phone = "+4930111" });
                    db.Insert(new SMSDB { DeviceID = "AB12", Phone = "+4930222" });
                }
                Assert.Equal("+4930222", new DB_Partner().SearchSMSDeviceByName("Anna").Result);
            }
            finally { Environment.SetEnvironmentVariable("HOME", home); }
        }

        [Fact]
        public void GeoSettingsAreReadFromTheStore()
        {
            Store(("GeoSearchMe", "1"), ("GeoLalitude", "48.137"), ("GeoLongitude", "11.575"), ("GeoStoreCount", "2"), ("GeoStoreCountSum", "5"));

            Assert.True(new utilitys().ReadGeoSettings().Result);

            Assert.Equal(("48.137", "11.575"), (VariablenPublic.GeoLalitude, VariablenPublic.GeoLongitude));
            Assert.Equal((2, 5), (VariablenPublic.GeoStoreCount, VariablenPublic.GeoStoreCountSum));
            // GeoLastRun is not in the store, so it stays at its default.
            Assert.Equal(DateTime.MinValue, VariablenPublic.GeoLastRun);
        }

        /// <summary>
        /// Both parsers must agree: the first &lt;a&gt;…&lt;/a&gt; pair, trimmed. An unclosed or
        /// reversed pair gives "".
        /// </summary>
        [Theory]
        [InlineData("<x/><a> hi </a>", "hi")]
        [InlineData("x<a>1</a><a>2</a>", "1")]
        [InlineData("x<a>1", "")]
        [InlineData("x<b>1</b>", "")]
        [InlineData("x</a>1<a>", "")]
        [InlineData("<a>1</a>", "1")]
        [InlineData("xyz1</a>", "")]
        public void TagParsingReturnsTheFirstTrimmedValueOrEmpty(string text, string expected)
        {
            Assert.Equal(expected, new BW0StringParsing().Parsing(text, "a"));
            Assert.Equal(expected, new AlvaVel.Services.BRALAFENStringParsing().Parsing(text, "a"));
        }

        /// <summary>Either separator is read as the decimal point, whatever the device's language, also before a zero fraction.</summary>
        [Theory]
        [InlineData("", 0)]
        [InlineData("2", 2)]
        [InlineData("2.5", 2.5)]
        [InlineData("2,5", 2.5)]
        [InlineData("10.50", 10.5)]
        [InlineData("34.761347", 34.761347)]
        [InlineData("1.000", 1)]
        [InlineData("3,0", 3)]
        public void DecimalConversionAcceptsPointOrComma(string text, double expected)
        {
            // CurrentCulture is per thread and would leak into later tests, so it is restored in
            // finally.
            var before = CultureInfo.CurrentCulture;
            try
            {
                foreach (var culture in new[] { "de-DE", "en-US" })
                {
                    CultureInfo.CurrentCulture = new CultureInfo(culture);
                    // Compared to 9 decimal places. "1.000" is 1 even under de-DE, where the point
                    // would be a group separator.
                    Assert.Equal(expected, new BW0CharConverters().ConvertToDouble(text), 9);
                    Assert.Equal(expected, new AlvaVel.Services.BWSUSCharConverters().ConvertToDouble(text), 9);
                    Assert.Equal(expected, new AlvaVel.Services.BRALAFENCharConverters().ConvertToDouble(text), 9);
                }
            }
            finally { CultureInfo.CurrentCulture = before; }
        }
    }
}
