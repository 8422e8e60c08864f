/*
 * Shows a web page in a WebView: the URL comes from the launching intent's "ToastURL" extra, and a
 * fixed news page is used when that extra is empty or not http/https. When the "AmazonAuth" extra
 * is "true", a custom WebViewClient watches navigations. Once one reaches the vendor redirect
 * address, it passes that URL to CompleteAmazonAuth, which exchanges the code for a token, returns
 * the result to the caller and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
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
            var toastUrl = Intent.GetStringExtra("ToastURL");
            Services.BWSUSAzureServices azure = new Services.BWSUSAzureServices();
            azure.CreateServiceBusMSG("Webseite aus Eilmeldung anzeigen", "debug");
            SetContentView(Resource.Layout.simple_webpage_activity);
            WebView webView = FindViewById<WebView>(Resource.Id.webview1);
           
            // A null extra loads nothing at all, so only an empty or non-web string falls back to
            // the news page.
            if (toastUrl != null )
            { if (toastUrl.Length > 0 && IsWebUrl(toastUrl))
                { webView.LoadUrl(toastUrl); }
                else
                { webView.LoadUrl("https://www.news-portal.example/index.php/allgemeines/29-eilnachricht"); }
              
            }
            
            // The Alexa link's sign-in page redirects to the vendor's address with a code.
            if (Intent.GetStringExtra("AmazonAuth") == "true")
            {
                webView.SetWebViewClient(new AmazonAuthClient { Page = this });
            }

            // enable javascript
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);

            webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = false;
        }
        
        const string AmazonRedirect = "https://www.app-vendor.example/";

        class AmazonAuthClient : WebViewClient
        {
            public WebPageToastExpress Page;

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // Returning false lets the WebView load any other address itself; returning true
                // keeps it from loading the redirect page.
                if (!url.StartsWith(AmazonRedirect)) return false;
                Page.CompleteAmazonAuth(url);
                return true;
            }
        }

        /// <summary>
        /// Exchanges the redirect's code for a token and finishes OK with the account text About's
        /// CompletedAuth reads (six fields, the access token second); an error finishes cancelled.
        /// </summary>
        private async void CompleteAmazonAuth(string url)
        {
            var answer = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query);
            try
            {
                // If the query holds an error or lacks a code, no result is set and the activity
                // finishes with the default cancelled result.
                if (answer["error"] == null && answer["code"] != null)
                {
                    var form = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["grant_type"] = "authorization_code",
                        ["code"] = answer["code"],
                        ["redirect_uri"] = AmazonRedirect,
                        ["client_id"] = "YOUR_AMAZON_CLIENT_ID"
                    });
                    var response = await new HttpClient().PostAsync("https://api.amazon.com/auth/o2/token", form);
                    using var token = JsonDocument.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                    // GetProperty throws when the token reply lacks a field; the catch swallows
                    // this, so no result is set.
                    string Field(string name) => token.RootElement.GetProperty(name).ToString();
                    // The fields are joined in query-string form, for example
                    // "token_type=…&access_token=…&refresh_token=…&expires_in=…&scope=profile&code=…".
                    // The redirect's code is appended unchanged.
                    string account = "token_type=" + Field("token_type") + "&access_token=" + Field("access_token") + "&refresh_token=" + Field("refresh_token")
                        + "&expires_in=" + Field("expires_in") + "&scope=profile&code=" + answer["code"];
                    SetResult(Result.Ok, new Intent().PutExtra("Account", account));
                }
            }
            catch
            {
            }
            // Runs after success, after a missing code and after any exception, so the page always
            // closes after the redirect.
            Finish();
        }

        private static bool IsWebUrl(string url)
        {
            var scheme = AndroidNet.Uri.Parse(url)?.Scheme;
            return string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase)
                || string.Equals(scheme, "http", StringComparison.OrdinalIgnoreCase);
        }

        public override void OnBackPressed()
        {
            FinishAndRemoveTask();
            Finish();
        }

    }

}
