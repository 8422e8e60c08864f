using Android.Content;
using WebView = Android.Webkit.WebView;
using Xunit;
using Application = Android.App.Application;

namespace AlvaVel.Tests
{
    public class WebPageTests : DeviceTest
    {
        const string Eilnachricht = "https://www.news-portal.example/index.php/allgemeines/29-eilnachricht";

        /// <summary>
        /// Every web page here needs location permission.
        /// </summary>
        public WebPageTests() => Grant("ACCESS_FINE_LOCATION");

        static void Open(Type page, string toastUrl = null)
        {
            var intent = new Intent(Application.Context, page);
            if (toastUrl != null) intent.PutExtra("ToastURL", toastUrl);
            // The activity is started from the application context, not from an activity, so
            // Android requires the NewTask flag.
            Device.RunOnMain(() => Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask)));
            Device.Idle();
        }

        [Fact]
        public void EachWebPageLoadsItsPageWithJavaScript()
        {
            StartApp();
            Assert.Equal("WebPageLoad", Printed("activity").Last());
            Assert.Equal("webView1 | https://www.news-portal.example", Printed("webview").Last());
            Assert.True(Device.Find<WebView>("webView1").Settings.JavaScriptEnabled);

            Open(typeof(WebPageToastExpress), Eilnachricht);
            Assert.Equal("WebPageToastExpress", Printed("activity").Last());
            Assert.Equal("webview1 | " + Eilnachricht, Printed("webview").Last());
            Assert.True(Device.Find<WebView>("webview1").Settings.JavaScriptEnabled);
        }

        /// <summary>
        /// Only http and https addresses load as given. An empty, non-web or scheme-less address
        /// falls back to the news page, and a missing extra loads nothing.
        /// </summary>
        [Theory]
        [InlineData("http://www.portal.example/AppManifest/AppInboxSARP.html", "http://www.portal.example/AppManifest/AppInboxSARP.html")]
        [InlineData("", Eilnachricht)]
        [InlineData("ftp://www.portal.example/eil.txt", Eilnachricht)]
        [InlineData("www.portal.example/ohne-schema", Eilnachricht)]
        [InlineData(null, null)]
        public void BreakingNewsPageOpensOnlyWebAddressesAndFallsBackToTheNewsPage(string toastUrl, string loaded)
        {
            Open(typeof(WebPageToastExpress), toastUrl);

            Assert.Equal("WebPageToastExpress", Printed("activity").Last());
            Assert.Equal(loaded == null ? new string[0] : new[] { "webview1 | " + loaded }, Printed("webview"));
        }

        [Theory]
        [InlineData("1")]
        [InlineData("0")]
        public void BreakingNewsPageReportsTheVisitToTheDebugBusWhenDebuggingAndBackClosesTheApp(string debug)
        {
            StartApp();
            // A fresh SRNummer keeps messages from earlier runs on the shared bus from matching.
            Store(("DebugSwitch", debug), ("SRNummer", "SR-" + Guid.NewGuid().ToString("N")));
            const string bus = "sample-debug-bus.servicebus.windows.net";
            // Counting the messages first lets the check skip everything that arrived before this
            // page opened.
            int before = Received(bus, "debug").Length;
            Open(typeof(WebPageToastExpress), Eilnachricht);

            string sent = (debug == "1" ? Stored("SRNummer") + ": " : "") + "Webseite aus Eilmeldung anzeigen";
            // The wait is short when no message is expected, since the test then only confirms
            // that nothing arrived.
            Assert.Equal(debug == "1", WaitFor(() => Received(bus, "debug").Skip(before).Any(m => m.EndsWith(sent)), debug == "1" ? 30 : 2));

            // Back from the breaking-news page must leave no activity running.
            Device.Back();
            Device.Idle();
            Assert.Null(Device.CurrentActivity);
        }
    }
}
