/*
 * Shows a fixed inbox web page in the WebView of the webpageSeedDesk layout, with JavaScript on
 * and scrollbars kept visible.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;

namespace AlvaVel.Common	
{
	class StartSideContent : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.webpageSeedDesk);

			WebView webView = FindViewById<WebView>(Resource.Id.webView1);
			// A plain WebViewClient keeps link navigation inside this WebView.
			webView.SetWebViewClient(new WebViewClient());
			webView.LoadUrl("https://www.news-portal.example/AppManifest/AppInboxABeta.html");
			webView.Settings.JavaScriptEnabled = true;                      

			webView.ScrollbarFadingEnabled=(false);
		}
	}
}
