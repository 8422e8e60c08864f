using System.Globalization;
using AlvaVel.Common;
using AlvaVel.Fragments;
using AlvaVel.Helpers;
using SQLite;
using Xunit;

namespace AlvaVel.Tests
{
    /// <summary>What the news, article and about tests share: a fresh process's statics, the news page, the screen and the feed cache.</summary>
    public abstract class NewsPageTest : DeviceTest
    {
        /// <summary>
        /// The two titles of the default feed, in feed order.
        /// </summary>
        protected const string Rente = "Rentenerhöhung zum Juli beschlossen", Ausweis = "Neue Regeln für den Schwerbehindertenausweis";

        protected NewsPageTest()
        {
            // A new process starts with these; earlier tests in this one may have changed them.
            VariablenPublic.WebURL = "https://feeds.feedburner.com/news-portal/tpxS";
            RSSView.SpeachOn = false;
            RSSView.MainSpeachOn = true;
            RSSView.OnBackPressed = false;
            Grant("ACCESS_FINE_LOCATION");
            // ViewSetting "2" keeps the start page in front, so the navigation can be tapped.
            Store(("ViewSetting", "2"));
        }

        /// <summary>Starts the app, applies the settings a user chose, and opens the news page from the navigation.</summary>
        protected static void OpenNews(params (string, string)[] settings)
        {
            StartApp();
            Store(settings);
            Assert.True(Device.Tap("navNews"));
            Device.Idle(30);
        }

        /// <summary>The lines the device prints for what is on screen now.</summary>
        protected static string[] Screen()
        {
            int before;
            // Counted before Dump so that only the lines it adds are returned.
            lock (Device.Output) before = Device.Output.Count;
            Device.Dump();
            lock (Device.Output) return Device.Output.Skip(before).ToArray();
        }

        protected static string[] Shown(string id) =>
            Screen().Select(l => l.Trim()).Where(l => l.StartsWith("[screen]") && l.Contains(" " + id + " "))
                .Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToArray();

        protected string[] Cached(string file)
        {
            using var db = new SQLiteConnection(Path.Combine(DataDir, file));
            return db.Query<RSSView.RSSOfflineDB>("select * from RSSOfflineDB").Select(r => r.Title).ToArray();
        }
    }

    public class NewsTests : NewsPageTest
    {
        [Fact]
        public void NewsPageCachesTheFeedShowsItsGridSpeaksNothingAndOpensAnArticle()
        {
            OpenNews();

            // The full dialog line: title, message and an empty button field.
            Assert.Contains("Bitte warten | lade aktuelle Nachrichten ... | ", Printed("dialog"));
            Assert.Equal(new[] { Rente, Ausweis }, Cached("RSSOfflineDB.db"));
            Assert.Equal(new[] { Rente, Ausweis }, Shown("ArticlerSS"));
            Assert.All(Shown("RSSArticleImage"), image => Assert.StartsWith("bitmap png", image));
            // The free version starts with speech off.
            Assert.Empty(Printed("speech"));

            // Position 1 is the second article.
            Assert.True(Device.Pick("RSSViewGrid", 1));
            Device.Idle();
            Assert.Equal("HTMLContentViewActivity", Printed("activity").Last());
            Assert.Contains(Printed("webview"), w => w.StartsWith("contentWebview | <p>Ab Januar gelten neue Regeln"));
        }

        [Fact]
        public void TopicSpinnerLoadsThatTopicsFeedAndTapsOpenItsArticles()
        {
            OpenNews();

            Assert.True(Device.Pick("MainApp", 1));
            Device.Idle(30);

            Assert.Equal("https://feeds.feedburner.com/telrivio/zbJq", VariablenPublic.WebURL);
            Assert.Contains("Bitte warten | Rufe Inhalte ab ... | ", Printed("dialog"));
            Assert.Equal(new[] { Ausweis }, Shown("ArticlerSS"));
            // The cached list must not answer the tap any more: position 0 is the new topic's article.
            Assert.True(Device.Pick("RSSViewGrid", 0));
            Device.Idle();
            Assert.StartsWith("contentWebview | <p>Ab Januar gelten neue Regeln", Printed("webview").Last());

            // A topic change that fetches nothing leaves the grid and the list its taps index as they were.
            Device.Back();
            Device.Idle();
            // Offline, so the next topic change fetches nothing.
            Device.SetNetwork(false, false);
            Assert.True(Device.Pick("MainApp", 2));
            Device.Idle(30);
            Assert.Equal(new[] { Ausweis }, Shown("ArticlerSS"));
            Assert.True(Device.Pick("RSSViewGrid", 0));
            Device.Idle();
            Assert.Empty(Device.Crashes);
            // Both taps, before and after the failed change, opened the same article.
            Assert.Equal(2, Printed("webview").Count(w => w.StartsWith("contentWebview | <p>Ab Januar gelten neue Regeln")));
        }

        [Theory]
        [InlineData("pull", true, true)]
        [InlineData("scroll", true, false)]
        [InlineData("pull", false, false)]
        public void PullingAtTheGridsEdgeRefreshesTheCacheWhenOnline(string gesture, bool online, bool refreshes)
        {
            OpenNews();
            // The cache is emptied so that only a refresh can fill it again.
            using (var db = new SQLiteConnection(Path.Combine(DataDir, "RSSOfflineDB.db"))) db.DeleteAll<RSSView.RSSOfflineDB>();
            Device.SetNetwork(online, online);
            Device.Idle();

            Assert.True(gesture == "pull" ? Device.Pull("RSSViewGrid") : Device.Scroll("RSSViewGrid"));
            Device.Idle(30);

            // The cache stays empty when scrolling or when offline.
            Assert.Equal(refreshes ? new[] { Rente, Ausweis } : new string[0], Cached("RSSOfflineDB.db"));
        }

        [Fact]
        public void OfflineTheNoticeIsShownAndTheCachedArticlesStayThroughATopicChangeAndOpen()
        {
            StartApp();
            // The cache is seeded as an earlier online run would have left it.
            using (var db = new SQLiteConnection(Path.Combine(DataDir, "RSSOfflineDB.db")))
            {
                db.CreateTable<RSSView.RSSOfflineDB>();
                db.Insert(new RSSView.RSSOfflineDB { Title = "Gespeicherter Artikel", Content = "<p>offline</p>" });
            }
            Device.SetNetwork(false, false);
            Device.Idle();
            Store(("AutoUpdate", "0"));
            Assert.True(Device.Tap("navNews"));
            Device.Idle(30);

            Assert.Contains("Hinweis ! | Ihr Gerät ist zur Zeit nicht online. Daher werden unter Umständen nicht die aktuellsten Artikel angezeigt. | OK", Printed("dialog"));
            Assert.Empty(Printed("speech"));
            Assert.Equal(new[] { "Gespeicherter Artikel" }, Shown("ArticlerSS"));
            // "App" is the placeholder shown in place of a picture.
            Assert.Equal(new[] { "App" }, Shown("RSSArticleImage"));

            Assert.True(Device.Pick("MainApp", 1));
            Device.Idle(30);
            Assert.Equal(new[] { "Gespeicherter Artikel" }, Shown("ArticlerSS"));
            Assert.True(Device.Pick("RSSViewGrid", 0));
            Device.Idle();
            Assert.Empty(Device.Crashes);
            Assert.StartsWith("contentWebview | <p>offline</p>", Printed("webview").Last());
        }

        [Fact]
        public void FirstLoadKeepsAnItemWhosePictureAndPlaceholderBothFail()
        {
            StartApp();
            // A file URI, so the feed itself is read without the network; its item has no picture.
            VariablenPublic.WebURL = Serve("<rss><channel><item><title>Ohne Bild</title></item></channel></rss>");
            Assert.True(Device.Tap("navNews"));
            Assert.True(WaitFor(() => Printed("dialog").Contains("Bitte warten | lade aktuelle Nachrichten ... | ")));
            // The connection drops while the news load, so no picture can be fetched.
            Device.SetNetwork(false, false);
            Device.Idle(30);

            Assert.Empty(Device.Crashes);
            Assert.Equal(new[] { "Ohne Bild" }, Cached("RSSOfflineDB.db"));
            Assert.Equal(new[] { "App" }, Shown("RSSArticleImage"));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void MembersOnlyArticlesAreKeptOutOfTheCacheOnFirstLoadAndOnAutoUpdate(string autoUpdate)
        {
            OpenNews(("AutoUpdate", autoUpdate));

            // The image status turns active only with AutoUpdate on.
            Assert.Equal(autoUpdate == "1", Printed("image").Contains("imageStatus | active"));
            // Both paths cache the same two titles and leave the members-only article out.
            Assert.Equal(new[] { Rente, Ausweis }, Cached("RSSOfflineDB.db"));
            Assert.Equal(new[] { Rente, Ausweis }, Shown("ArticlerSS"));
        }

        [Fact]
        public void ADamagedCacheIsRebuiltFromTheFeed()
        {
            StartApp();
            // A file that is no SQLite database, in place of the cache.
            File.WriteAllText(Path.Combine(DataDir, "RSSOfflineDB.db"), "this is no database");
            Assert.True(Device.Tap("navNews"));
            Device.Idle(30);

            Assert.Equal(new[] { Rente, Ausweis }, Cached("RSSOfflineDB.db"));
            Assert.Equal(new[] { Rente, Ausweis }, Shown("ArticlerSS"));
            // Only crashes with RSSView in their stack trace fail this test.
            Assert.Empty(Device.Crashes.Where(e => e.StackTrace?.Contains("RSSView") == true));
        }

        [Theory]
        [InlineData("<img src=\"https://img.example/a/rente.jpg\" /> Text", "https://img.example/a/rente.jpg")]
        [InlineData("<img src=\"https://img.example/a/rente.JPG\" /> Text", "https://img.example/a/rente.jpg")]
        [InlineData("Bild: https://img.example/logo.png und mehr", "https://img.example/logo.png")]
        [InlineData("<img src='http://img.example/B.PNG'>", "http://img.example/B.png")]
        [InlineData("<img src=\"https://img.example/a.jpg\"> <img src=\"https://img.example/b.png\">", "https://img.example/b.png")]
        [InlineData("Nur Text, kein Bild.", "https://www.newsportal.example/images/NoPicture.png")]
        public void FeedReaderTakesThePictureLinkFromTheDescription(string description, string pictureLink)
        {
            // The extension is lowercased while the rest of the link keeps its case, and a bare
            // link counts too. Of several pictures the last one wins; with none the default
            // picture link is used.
            string feed = "<rss xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:content=\"http://purl.org/rss/1.0/modules/content/\"><channel><item>"
                + "<title>T</title><description><![CDATA[" + description + "]]></description></item></channel></rss>";

            var item = Assert.Single(FeedService.GetFeedItems(Serve(feed)));

            Assert.Equal(pictureLink, item.PictureLink);
        }

        [Theory]
        [InlineData("de-DE", "")]
        [InlineData("de-DE", "<description>Siehe foto.jpg im Anhang.</description>")]
        [InlineData("de-DE", "<description><![CDATA[\n<img src=\"https://img.example/a.jpg\" /> Text]]></description>")]
        [InlineData("th-TH", "<pubDate>Fri, 11 Dec 2026 09:00:00 GMT</pubDate><description>Text</description>")]
        public void NoItemIsLostForTheItemBeforeItOrTheDevicesLanguage(string language, string itemParts)
        {
            // Item B follows A, so a fault in A's parts would show as a lost B.
            string feed = "<rss><channel><item><title>A</title>" + itemParts + "</item><item><title>B</title><description>Text</description></item></channel></rss>";
            var before = CultureInfo.CurrentCulture;
            try
            {
                // th-TH's calendar differs from the Gregorian one that pubDate is written in.
                CultureInfo.CurrentCulture = new CultureInfo(language);
                Assert.Equal(new[] { "A", "B" }, FeedService.GetFeedItems(Serve(feed)).Select(i => i.Title));
            }
            finally { CultureInfo.CurrentCulture = before; }
        }

        [Fact]
        public void AFeedWithoutTheDcAndContentPrefixesStillGivesItsItems()
        {
            string feed = "<rss><channel><item><title>Ohne Präfix</title><link>https://x.example/1</link><creator>Niemand</creator>"
                + "<description>Nur die Beschreibung.</description></item></channel></rss>";

            var item = Assert.Single(FeedService.GetFeedItems(Serve(feed)));

            Assert.Equal("Ohne Präfix", item.Title);
            // The creator is read even without the dc prefix.
            Assert.Equal("Niemand", item.Creator);
            Assert.Equal("Nur die Beschreibung.", item.Content);
        }

        string Serve(string feed)
        {
            // A unique file in the test's data folder, returned as an absolute file URI.
            string file = Path.Combine(DataDir, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, feed);
            return new Uri(file).AbsoluteUri;
        }
    }
}
