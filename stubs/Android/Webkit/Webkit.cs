// Stand-in for the host: Android.Webkit (a WebView that reports what it is given to show); not part of the app.
using Android.Content;
using Android.Stub;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        string shown;
        WebViewClient client;

        public void SetWebViewClient(WebViewClient client) { this.client = client; }

        /// <summary>A person follows a link (or a page redirects): the client may take it, else the page loads.</summary>
        internal void Follow(string url)
        {
            if (client?.ShouldOverrideUrlLoading(this, url) != true) LoadUrl(url);
        }

        public void LoadUrl(string url) => Show(url);
        public void LoadData(string data, string mimeType, string encoding) => Show(data);

        void Show(string what)
        {
            shown = what;
            Device.Print("webview", IdName + " | " + Flat(what, 300));
        }

        internal override string Describe() => shown;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }
}
