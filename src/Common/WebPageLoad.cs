/*
 * Shows the portal's home page in a WebView with JavaScript, built-in zoom, a transparent
 * background and scrollbars that stay visible over the content.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using System.Web;
using Android.Graphics;
using Android.Views;
using AlvaVel.Helpers;

namespace AlvaVel.Common	
{
	[Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/Theme.MyTheme")]
	class WebPageLoad : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
			SetContentView(Resource.Layout.webpage);
			WebView webView = FindViewById<WebView > (Resource.Id.webView1);
			// No WebViewClient is set, so link taps go to the system instead of loading here,
			// unlike in StartSideContent.
			webView.LoadUrl("https://www.news-portal.example");
			webView.Settings.JavaScriptEnabled = true;
			webView.SetBackgroundColor( Color.Transparent );
			webView.Settings.BuiltInZoomControls = true;
			webView.Settings.SetSupportZoom( true );
			webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
			webView.ScrollbarFadingEnabled=(false);
        }
    }
}
