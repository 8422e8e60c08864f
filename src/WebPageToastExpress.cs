using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidNet = Android.Net;
using AlvaVel.Common;

namespace AlvaVel
{
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false, Icon = "@drawable/iconRTM")]
    public class WebPageToastExpress : Activity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var strToastURL = Intent.GetStringExtra("ToastURL");
            Services.BWSUSAzureServices cLAzureServices = new Services.BWSUSAzureServices();
            // Logs the visit to the service bus before any page is shown.
            cLAzureServices.CreateServiceBusMSG("Webseite aus Eilmeldung anzeigen", "debug");
            SetContentView(Resource.Layout.simple_webpage_activity);
            WebView webView = FindViewById<WebView>(Resource.Id.webview1);
           
            // A missing extra leaves the page blank. An empty or non-http(s) address loads the
            // fixed news page instead.
            if (strToastURL != null )
            { if (strToastURL.Length > 0 && IsWebUrl(strToastURL))
                { webView.LoadUrl(strToastURL); }
                else
                { webView.LoadUrl("https://www.news-portal.example/index.php/allgemeines/29-eilnachricht"); }
              
            }
            
            // enable javascript
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);

            webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = false;
        }
        
        private static bool IsWebUrl(string url)
        {
            // Only http and https pass. A scheme-less or relative string has a null scheme and
            // returns false, so it falls back.
            var scheme = AndroidNet.Uri.Parse(url)?.Scheme;
            return string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase)
                || string.Equals(scheme, "http", StringComparison.OrdinalIgnoreCase);
        }

        public override void OnBackPressed()
        {
            // Back closes the whole task instead of returning to an earlier screen of the app.
            FinishAndRemoveTask();
            Finish();
        }

    }

}
