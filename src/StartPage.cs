/*
 * Runs the app's start screen as an Android fragment. A full setup in OnActivityCreated sizes a
 * web view and judges whether the device is online from network access, phone signal level and
 * WiFi. It then shows an offline ticker or the inbox page and ads, and starts two shared timers:
 * ReaderStatus loads the stored distance and radii, and CheckStatus colours the status ball from
 * them. A tap on the ball sends an alarm SMS built from stored settings and posts three messages
 * through BWSUSAzureServices, each retried. CheckExpressNews fetches a feed and can turn the
 * ticker into a scrolling urgent line. Static flags in VariablenPublic and MainActivity link the
 * page to the rest of the app.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Locations;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Location;
using Android.OS;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.Azure.NotificationHubs;
using AlvaVel.Common;
using AlvaVel.Helpers;
using Android.Webkit;
using Xamarin.Essentials;
using Android.Gms.Extensions;
using Microsoft.Maui.Controls.Compatibility;
using AndroidX.Core.Content;
using Permissions = Android.Manifest.Permission;
using AndroidX.Fragment.App;
using System.Net.Http;
using Android.Graphics;
using Java.Lang;
using System.Threading.Channels;
using System.Net.Mail;
using System.Collections.Generic;
using Android.Text;
using Android.Content.Res;
using Trace = System.Diagnostics.Trace;
using Timer = System.Threading.Timer;
using Stream = System.IO.Stream;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

namespace AlvaVel
{
    public class StartPage : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Written only by Connectivity_ConnectivityChanged. OnActivityCreated judges connectivity
        /// with its own local _isOnline instead.
        /// </summary>
        public static bool isOnline { get; set; } = false;
        /// <summary>
        /// Gates the full setup. OnActivityCreated looks up the views and then returns unless this
        /// is true. It clears the flag at once, so each time the flag is set true, exactly one full
        /// setup runs.
        /// </summary>
        public static bool UserCall { get; set; } = false;
        /// <summary>
        /// Values below 3 count as weak signal. The default 2 makes OnActivityCreated treat an
        /// internet connection as offline on Android P and later, unless a signal reading of 3 or
        /// more, a missing permission or an exception raises it to 5.
        /// </summary>
        public static int GSMStrength { get; set; } = 2;
        public static bool isWifi { get; set; } = false;
        ImageButton imageButton;
        private TextView warningText = null;
        ImageView btnSMS;
        ImageView imageRTM;
        TextView tickerText;
        public const string TAG = "StartPage";
        private List<FeedItem> RSSOutput;
        Android.Gms.Location.FusedLocationProviderClient fusedLocationProviderClient;

        /// <summary>
        /// Filled by ReaderStatus from stored strings and read by CheckStatus. While any of the
        /// three is still 0, CheckStatus skips classification.
        /// </summary>
        private double Meter = 0.0;
        private double R1 = 0.0;
        private double R2 = 0.0;
        /// <summary>
        /// Status is the latest computed ball colour letter ("G", "Y" or "R"). _Status is the last
        /// one applied to the button, and any difference between them triggers a redraw.
        /// </summary>
        private string Status;
        private string _Status;
        private bool _OnPause = false;
        private bool DualSIM = false;
        private bool AllowFinelocation = false;
        /// <summary>
        /// Round-trips through the saved-state bundle under "current_choice". It is read back with
        /// a default of 0.
        /// </summary>
        private double _currentCheckPosition;
        /// <summary>
        /// Keeps the delegate added to tickerText.Click so that the next express check can remove
        /// it before adding a new one.
        /// </summary>
        private EventHandler ExpressClick;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // OnActivityCreated reads this key back when the fragment is recreated from saved
            // state.
            outState.PutDouble("current_choice", _currentCheckPosition);
        }

        public override void OnDetach()
        {
            base.OnDetach();
            try
            {
                // Removing a handler that was never added leaves the event unchanged. The try
                // block only guards against other failures here.
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            catch { }

        }
        public override void OnResume()
        {
            base.OnResume();
            // Hooks the connectivity handler again after OnPause unhooked it; unhooking first keeps
            // it from being added twice.
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // OnDestroy sets StartPageDestroy. A resume after that re-attaches the fragment and
            // sets StartPageFocus instead of checking express news.
            if (VariablenPublic.StartPageDestroy == true)
            {
                try
                {
                    VariablenPublic.StartPageFocus = true;

                    // If the transaction throws, the next line is skipped. StartPageDestroy then
                    // stays true and the next resume tries the attach again.
                    FragmentManager.BeginTransaction().Attach(this).Commit();
                    VariablenPublic.StartPageDestroy = false;

                }
                catch { }
            }
            else
            {
                CheckExpressNews();
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Read by OnResume to decide whether the fragment must be attached again.
            VariablenPublic.StartPageDestroy = true;
            try
            {
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            catch { }
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

        }

        /// <summary>
        /// Unhooking on pause stops the handler from writing to views while the page is hidden.
        /// OnResume hooks it again.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            try
            {
                Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
            catch { }
        }


        public static StartPage NewInstance()
        {
            // The empty argument bundle lets Arguments be used later without a null check.
            return new StartPage { Arguments = new Bundle() };
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflating with a null root means the root element's own layout attributes from the
            // XML are not applied to a parent.
            return inflater.Inflate(Resource.Layout.StartPage, null);
        }

        private void StartNewActivity(object sender)
        {
            Intent i = new Intent(Activity, typeof(StartSideContent));
            StartActivity(i);
        }

        /// <summary>
        /// async void, so callers cannot await it. The work after the first await runs once the
        /// awaited settings and service calls finish. The view lookups come first, so tickerText,
        /// btnSMS and imageButton are set even when the UserCall gate returns early.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (savedInstanceState != null)
            {
                try
                {
                    _currentCheckPosition = savedInstanceState.GetDouble("current_choice", 0);
                }
                catch { }
            }

            imageButton = View.FindViewById<ImageButton>(Resource.Id.imageButton);
            WebView webView = View.FindViewById<WebView>(Resource.Id.webView);
            warningText = View.FindViewById<TextView>(Resource.Id.textView133);

            btnSMS = View.FindViewById<ImageView>(Resource.Id.btnSMS);
            tickerText = View.FindViewById<TextView>(Resource.Id.mywidget);
            // A TextView scrolls in marquee mode only while selected, so the ticker is selected up
            // front.
            tickerText.Selected = true;


            // CheckExpressNews and the connectivity handler still find the views looked up above
            // when the setup stops here.
            if (UserCall == false)
            {
                return;
            }

            UserCall = false;

            // The status ball: ReaderStatus loads distance and radii, CheckStatus sorts them, every
            // 10 s. The timers of an earlier full setup are disposed, or they would keep firing.
            VariablenPublic.Rtimer?.Dispose();
            // ReaderStatus starts at once and CheckStatus 5 s later, both every 10 s. The first
            // classification therefore runs after the first read has had time to fill Meter, R1
            // and R2.
            VariablenPublic.Rtimer = new Timer(ReaderStatus, this, 0, 10000);
            VariablenPublic.Timer?.Dispose();
            VariablenPublic.Timer = new Timer(CheckStatus, this, 5000, 10000);

            DisplayMetrics dm = Resources.DisplayMetrics;
            // A wider-than-tall screen is treated as landscape. The image's layout height and
            // width are halved, and the web view is scaled to half size.
            if (dm.WidthPixels > dm.HeightPixels)
            {
                imageRTM = View.FindViewById<ImageView>(Resource.Id.imageRTM);
                imageRTM.LayoutParameters.Height = imageRTM.LayoutParameters.Height / 2;
                imageRTM.LayoutParameters.Width = imageRTM.LayoutParameters.Width / 2;


                webView.ScaleX = webView.ScaleX / 2;
                webView.ScaleY = webView.ScaleY / 2;
                // Example, landscape 2340×1080: height 1080/2 − 250 = 290 and width 2340 − 250 =
                // 2090. Portrait 1080×2340 gives height 2340/2 − 150 = 1020 and width 1080 − 250 =
                // 830.
                webView.LayoutParameters.Height = (dm.HeightPixels / 2) - 250;
                webView.LayoutParameters.Width = dm.WidthPixels - 250;
            }
            else
            {
                webView.LayoutParameters.Height = (dm.HeightPixels / 2) - 150;
                webView.LayoutParameters.Width = dm.WidthPixels - 250;
            }

            bool _isOnline = false;
            var myNetworkAccess = Connectivity.NetworkAccess;
            if (myNetworkAccess == NetworkAccess.Internet)
            {
                _isOnline = true;
            }
            // The start value 2 counts as weak. Below Android P no reading is taken, so the level
            // is set to 5 and treated as strong.
            int signalLevel = 2;

            var currentSdk = Build.VERSION.SdkInt;
            if (currentSdk < BuildVersionCodes.P)
            {
                signalLevel = 5;
                GSMStrength = 5;
            }

            try
            {
                // The signal is read only with READ_PHONE_STATE granted and on Android P or later.
                // Without the permission, the branch further down treats the signal as strong.
                if ((ContextCompat.CheckSelfPermission(Android.App.Application.Context, Permissions.ReadPhoneState) == Android.Content.PM.Permission.Granted) && Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    TelephonyManager myTelephonyManager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                    // On P through R the GSM strength is read (ASU 0–31, or 99 when unknown). From
                    // R on, the 0–4 level is read. On R both run and the level wins. The same
                    // threshold of 3 applies to both scales.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.P && Build.VERSION.SdkInt <= BuildVersionCodes.R)
                    {

                        signalLevel = myTelephonyManager.SignalStrength.GsmSignalStrength;
                    }
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                    {
                        signalLevel = myTelephonyManager.SignalStrength.Level;
                    }

                    // A reading of 3 or more marks the device online even when NetworkAccess is
                    // not Internet. A lower reading marks it offline but leaves GSMStrength at its
                    // old value.
                    if (signalLevel < 3)
                    {
                        _isOnline = false;
                    }
                    else
                    {
                        _isOnline = true;
                        GSMStrength = 5;
                    }
                }
                // Without the phone-state permission the signal is assumed strong, so GSMStrength
                // alone cannot force offline later.
                if ((ContextCompat.CheckSelfPermission(Android.App.Application.Context, Permissions.ReadPhoneState) != Android.Content.PM.Permission.Granted))
                {
                    signalLevel = 5;
                    GSMStrength = 5;
                }
            }
            catch
            {
                // Any failure while reading the signal counts as online with strong signal.
                _isOnline = true;
                GSMStrength = 5;
            }


            IEnumerable<ConnectionProfile> profiles = Connectivity.ConnectionProfiles;
            // Example: internet access with GSMStrength still 2 turns offline here. A WiFi profile
            // below turns it back online.
            if (_isOnline && GSMStrength < 3)
            {
                _isOnline = false;
            }

            // A WiFi profile overrides every earlier result, so a weak phone signal does not
            // matter on WiFi.
            if (profiles != null && profiles.Contains(ConnectionProfile.WiFi))
            {
                // Connecting over WiFi, can also use Ethernet here
                _isOnline = true;
            }

            if (_isOnline == false)
            {
                try
                {
                    // Posted to the main looper so that the ticker views are touched on the UI
                    // thread. The async lambda frees that thread during each 2 s delay.
                    new Handler(Looper.MainLooper).Post(async () =>
                    {
                        
                        tickerText.Text = "Funktionalität eingeschränkt: Sie sind gerade nicht mit dem Internet verbunden.";
                        tickerText.Visibility = ViewStates.Visible;






                        bool DoLoop = true;
                        int passes = 0;
                        do
                        {
                            // Only NetworkAccess is polled here. Once _isOnline becomes true it
                            // stays true, which ends the loop.
                            myNetworkAccess = Connectivity.NetworkAccess;
                            if (myNetworkAccess == NetworkAccess.Internet)
                            {
                                _isOnline = true;
                            }
                            if (_isOnline == false)
                            {
                                tickerText.Visibility = Android.Views.ViewStates.Visible;
                            }
                            else
                            {
                                DoLoop = false;
                            }
                            passes = passes + 1;
                            // passes is checked after being incremented, so the loop ends after the
                            // seventh pass (passes 6).
                            if (passes > 5)
                            {
                                DoLoop = false;
                            }

                            // The delay also follows the last pass, so the ticker is hidden only
                            // after that final wait.
                            await Task.Delay(2000);

                        } while (DoLoop == true);
                        // If the network never returned while polling, the ticker stays visible
                        // with the offline text.
                        if (_isOnline == true)
                        {
                            tickerText.Visibility = Android.Views.ViewStates.Gone;
                        }

                    });
                }
                catch (Exception e)
                {
                    Android.Util.Log.Info("StartPageStartPage - OnlineHandler: ", e.ToString());
                }

            }
            else
            {
                // Only the online path shows the web view at this point. Offline it keeps its
                // layout visibility until the later try block.
                webView.Visibility = Android.Views.ViewStates.Visible;
            }


            // Ads are requested only when MainActivity enables them and the device was judged
            // online.
            if (MainActivity.AdMobOn == true && _isOnline == true)
            {
                AdView adView = View.FindViewById<AdView>(Resource.Id.adView);
                adView.Visibility = Android.Views.ViewStates.Visible;
                AdRequest adRequest = new AdRequest.Builder()
                   .Build();
                adView.LoadAd(adRequest);
            }


            // Invisible rather than Gone, so the SMS button keeps its space in the layout.
            if (MainActivity.HardwareSMSR == true)
            {
                btnSMS.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                btnSMS.Visibility = Android.Views.ViewStates.Invisible;
            }
            AlvaVel.Helpers.utilitys _Utility = new AlvaVel.Helpers.utilitys();
            try
            {
                webView.SetWebViewClient(new WebViewClient());

                // The German inbox page loads when DeviceLanguage contains "de" in either case. All other
                // values get the English page.
                if (MainActivity.DeviceLanguage.Contains("de") || MainActivity.DeviceLanguage.Contains("DE"))
                {
                    webView.LoadUrl("https://www.portal.example/AppManifest/AppInboxSARP.html");
                }
                else
                {
                    webView.LoadUrl("https://www.portal.example/AppManifest/AppInboxSARP-EN.html");
                }

                // The debug message is awaited inside the try. If it throws, the catch hides the
                // web view, even though a page was already requested.
                Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
                await _Azure.CreateServiceBusMSG("Startseite initialisiert", "debug");

                if (_isOnline == true)
                {
                    webView.Visibility = Android.Views.ViewStates.Visible;
                }
            }

            catch
            {
                webView.Visibility = Android.Views.ViewStates.Invisible;
            }

            // Runs after the inbox setup and overrides it: the premium page is loaded into the
            // same web view and both buttons are hidden.
            if (MainActivity.HardwareSMSS == false)
            {
                webView.LoadUrl("https://www.portal.example/AppManifest/AppInboxPremium.html");
                btnSMS.Visibility = Android.Views.ViewStates.Invisible;
                imageButton.Visibility = Android.Views.ViewStates.Invisible;
            }


            imageButton.Click += SendAlert;
            btnSMS.Click += btnSMS_Click;
            // Added on every full setup, after unhooking what OnResume may have added. The pause,
            // detach and destroy paths remove it, which keeps the handler from firing twice.
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;


            // Vretrieveset yields the stored string or null. A value containing "1" sets
            // AlertActive. Null clears it. Any other non-null value leaves the flag as it was.
            var AlertActive = await _Utility.Vretrieveset("AlertActive");
            if (AlertActive != null)
            {
                if (AlertActive.Contains("1"))
                {
                    VariablenPublic.AlertActive = true;
                }
            }
            else
            {
                VariablenPublic.AlertActive = false;
            }
            bool showText = false;
            // A stored FLWarnung containing "1" shows the red restricted-use warning. Null or
            // other values leave the warning hidden.
            var flWarnung = await _Utility.Vretrieveset("FLWarnung");
            if (flWarnung != null)
            {
                if (flWarnung.Contains("1")) { showText = true; }
            }
            if (showText == true)
            {
                warningText.Text = "NUTZUNG DER APP NUR EINGESCHRÄNKT MÖGLICH";
                warningText.SetTextColor(Android.Graphics.Color.Red);
                warningText.Visibility = Android.Views.ViewStates.Visible;
            }
            // The express feed is fetched only when the device was judged online during this
            // setup.
            if (_isOnline == true)
            {
                CheckExpressNews();
            }

        } // of OnActivity

        /// <summary>
        /// Recomputes the static isOnline from scratch on each change and shows or hides the
        /// offline ticker to match. It uses the profiles from the event and the current
        /// NetworkAccess.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            IEnumerable<ConnectionProfile> profiles = e.ConnectionProfiles;
            var myNetworkAccess = Connectivity.NetworkAccess;
            // Both flags are reset first, so a result from an earlier event never carries over.
            isOnline = false;
            isWifi = false;
            if (myNetworkAccess == NetworkAccess.Internet)
            {
                isOnline = true;
            }
            if (isOnline == true && GSMStrength < 3)
            {
                isOnline = false;
            }
            if (profiles.Contains(ConnectionProfile.WiFi))
            {
                // Connecting over WiFi, can also use Ethernet here
                isOnline = true;
            }
            // Internet access sets the flag again after the signal check. So in this handler,
            // internet access or a WiFi profile alone marks the device online.
            if (myNetworkAccess == NetworkAccess.Internet)
            {
                isOnline = true;
            }



            if (isOnline == false)
            {
                tickerText.Text = "Funktionalität eingeschränkt: Sie sind gerade nicht mit dem Internet verbunden.";
                tickerText.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                tickerText.Visibility = Android.Views.ViewStates.Gone;
            }

        }

        /// <summary>
        /// Reads the stored ExpressNews flag, fetches the express feed on a pool thread and parses
        /// its tags. It then resets the stored flag to "0" and, when the feed is flagged, turns the
        /// ticker into the urgent line. The stored flag only decides whether it is reset; what is
        /// shown depends on the feed alone.
        /// </summary>
        public async void CheckExpressNews()
        {
            AlvaVel.Helpers.utilitys _Utility = new AlvaVel.Helpers.utilitys();
            bool ExpressNews = false;
            var myExpressNews = await _Utility.Vretrieveset("ExpressNews");
            if (myExpressNews != null)
            {
                if (myExpressNews.Contains("1"))
                {
                    ExpressNews = true;
                }
            }

            bool showExpress = false;
            // The defaults stay in force when the fetch fails. A successful parse overwrites
            // EToastURL even when the feed is not flagged.
            string requestUri = "https://www.portal.example/AppManifest/ExpressBroker.xml";
            string EToastMessage = "";
            string EToastMessageLong = "";
            string EToastURL = "https://www.portal.example/";
            try
            {

                // Network and parse errors are swallowed. showExpress then stays false and nothing
                // on screen changes.
                await System.Threading.Tasks.Task.Run(async () =>
                {
                    using HttpClient client = new HttpClient
                    {
                        Timeout = TimeSpan.FromSeconds(30)
                    };
                    using HttpResponseMessage response = await client.GetAsync(requestUri);
                    response.EnsureSuccessStatusCode();
                    var HTMLData = await response.Content.ReadAsStringAsync();

                    // HttpStatusCode.OK prints as "OK". Other 2xx codes pass
                    // EnsureSuccessStatusCode but not this check, so only a 200 response is
                    // parsed.
                    if (response.StatusCode.ToString().Contains("Ok") || response.StatusCode.ToString().Contains("OK"))
                    {
                        // Each field is pulled from the response text by tag name. The result is
                        // used as a string, so no parsed value is checked for null here.
                        BW0StringParsing sp = new BW0StringParsing();
                        var EXpressRun = sp.Parsing(HTMLData, "NotifyMSGID");
                        var ToastMessage = sp.Parsing(HTMLData, "ToastMessage");
                        EToastMessageLong = sp.Parsing(HTMLData, "ToastMessageLong");

                        EToastURL = sp.Parsing(HTMLData, "ToastURL");
                        var ToastPictureURL = sp.Parsing(HTMLData, "ToastPictureURL");
                        // The feed counts as flagged when NotifyMSGID contains "1". Only then is
                        // the message taken over, and with it the ticker changed.
                        if (EXpressRun.Contains("1"))
                        {

                            showExpress = true;
                            EToastMessage = ToastMessage;
                        }
                    }
                });
            }
            catch
            {

            }

            // Whenever the stored flag was set, it is reset to "0", whatever the feed said.
            if (ExpressNews == true)
            {
                await _Utility.Vsaveset("ExpressNews", "0");
                ExpressNews = false;
            }
            string EmeldungToast = "";
            if (showExpress == true)
            {
                // A flagged feed with an empty message hides the ticker and brings back the SMS
                // button.
                if (EToastMessage.Length > 0)
                {
                    EmeldungToast = EToastMessage;
                    string tickerLine = "EILMELDUNG : ";
                    // Runs at least once and repeats the message until the line reaches 100
                    // characters. Example: a 20-character message adds 27 characters per pass to
                    // the 13-character prefix, giving 40, 67, 94, 121, so four copies.
                    do
                    {
                        tickerLine = tickerLine + " " + EToastMessage + " .... ";
                    }
                    while (tickerLine.Length < 100);

                    tickerText.Text = tickerLine;
                    tickerText.Visibility = ViewStates.Visible;
                    // The SMS button gives way to the ticker while an urgent message is shown.
                    btnSMS.Visibility = ViewStates.Gone;
                    if (MainActivity.SpeachOn == true)
                    {
                        TextToSpeechImplementation vSpeech = new TextToSpeechImplementation();
                        vSpeech.Speak(Android.App.Application.Context, "Es liegt eine Eilmeldung vor. Diese lautet wie folgt: " + EmeldungToast);
                    }
                    // The handler of an earlier check is removed before the new one is added, so one
                    // tap opens the page once.
                    tickerText.Click -= ExpressClick;
                    tickerText.Click += ExpressClick = delegate
                    {
                       // Started from the application context, which is why NewTask is added. The
                       // URL captured is the one parsed during this check.
                       Intent intent = new Intent(Android.App.Application.Context, typeof(WebPageToastExpress));
                        intent.PutExtra("ToastURL", EToastURL);
                        intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                        Android.App.Application.Context.StartActivity(intent);
                    };
                }
                else
                {
                    tickerText.Visibility = ViewStates.Gone;
                    btnSMS.Visibility = ViewStates.Visible;
                }
            }
        }


        /// <summary>
        /// Called by Rtimer on a pool thread with the fragment as state. A null stored value leaves
        /// the field unchanged. A value that fails to convert is replaced by a default both in the
        /// field and in storage.
        /// </summary>
        public async void ReaderStatus(object state)
        {

            AlvaVel.Helpers.utilitys Reader = new AlvaVel.Helpers.utilitys();
            BW0CharConverters Converter = new BW0CharConverters();
            var myEntfernung = await Reader.Vretrieveset("Entfernung");
            var myR1 = await Reader.Vretrieveset("GeoFenceR1");
            var myR2 = await Reader.Vretrieveset("GeoFenceR2");
            if (myEntfernung != null)
            {
                try
                {
                    Meter = Converter.ConvertToDouble(myEntfernung);
                }
                catch
                {
                    // Example: an unreadable Entfernung gives Meter 1 for this tick but stores
                    // "0". The next tick reads 0, and CheckStatus then skips classification.
                    Meter = 1;
                    await Reader.Vsaveset("Entfernung", "0");
                }
            }
            if (myR1 != null)
            {
                try
                {
                    R1 = Converter.ConvertToDouble(myR1);
                }
                catch
                {
                    R1 = 100;
                    await Reader.Vsaveset("GeoFenceR1", "100");
                }
            }
            if (myR2 != null)
            {
                try
                {
                    R2 = Converter.ConvertToDouble(myR2);
                }
                catch
                {
                    R2 = 500;
                    await Reader.Vsaveset("GeoFenceR2", "500");
                }
            }
        }
        private void DeleteDialog_Cancel(object sender, DialogClickEventArgs e)
        {

        }
        /// <summary>
        /// Called by Timer every 10 s. It classifies Meter against the two radii, then stores the
        /// colour and swaps the ball image when the result changed and the page has focus. It also
        /// pushes both timers far out once the page loses focus.
        /// </summary>
        public async void CheckStatus(object state)
        {
            try
            {

                if (R1 != 0 && R2 != 0 && Meter != 0)
                {
                    // Example with R1 100 and R2 500: 50 gives "G", 300 gives "Y" and 800 gives
                    // "R". A value exactly equal to R1 or R2 matches no case and keeps the
                    // previous Status.
                    if (Meter > R1 && Meter < R2) { Status = "Y"; }
                    if (Meter > R2) { Status = "R"; }
                    if (Meter < R1) { Status = "G"; }

                    // The image is set through RunOnUiThread because this runs on a timer thread.
                    // GeoFStatus stores the letter for use elsewhere.
                    if (VariablenPublic.StartPageFocus == true && _Status != Status && _OnPause == false)
                    {
                        AlvaVel.Helpers.utilitys _Utility = new AlvaVel.Helpers.utilitys();
                        await _Utility.Vsaveset("GeoFStatus", Status);
                        if (Status.Contains("Y")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelYellow); }); }
                        if (Status.Contains("R")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelRot); }); }
                        if (Status.Contains("G")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelGruen); }); }

                        // Detaching and attaching rebuilds the fragment's view, so
                        // OnActivityCreated runs again. Unless UserCall is set, it only looks up
                        // the views and returns.
                        FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();

                        _Status = Status;
                    }
                }
            }
            catch
            {

            }

            // StartPageFocus false pushes both timers out to 10,080,000 ms, that is 168 minutes,
            // for the first call and each period. A later full setup disposes them and creates new
            // ones.
            if (VariablenPublic.StartPageFocus == false)
            {
                try
                {
                    VariablenPublic.Timer.Change(10080000, 10080000);
                    VariablenPublic.Rtimer.Change(10080000, 10080000);
                }
                catch { }

            }




            // Same update without the _OnPause condition. After the first block has applied a
            // change, _Status equals Status and this block is skipped.
            try
            {
                if (_Status != Status && VariablenPublic.StartPageFocus == true)
                {
                    AlvaVel.Helpers.utilitys _Utility = new AlvaVel.Helpers.utilitys();
                    await _Utility.Vsaveset("GeoFStatus", Status);

                    if (Status.Contains("Y")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelYellow); }); }
                    if (Status.Contains("R")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelRot); }); }
                    if (Status.Contains("G")) { this.Activity.RunOnUiThread(() => { imageButton.SetImageResource(Resource.Drawable.KugelGruen); }); }

                    FragmentManager.BeginTransaction().Detach(this).Attach(this).Commit();

                    _Status = Status;
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// Sets SenderSMSUser before starting the SendSMS activity, so that the activity can tell a
        /// user-started send.
        /// </summary>
        private void btnSMS_Click(object sender, EventArgs e)
        {
            MainActivity.SenderSMSUser = true;
            Intent intent = new Intent(Android.App.Application.Context, typeof(SendSMS));
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.FromBackground);
            StartActivity(intent);
        }
        /// <summary>
        /// Tap handler for the status ball. It checks the SMS permissions and may show a setup
        /// dialog, then gets the position and reads the stored alarm settings. Next it sends the
        /// alarm SMS and posts the APOSITION, POSITION and NOTIFY messages with retries. Finally it
        /// shows the button again and restores AlertActive if it was forced.
        /// </summary>
        public async void SendAlert(object sender, EventArgs e)
        {
            bool missingReceiveSms = false;
            bool missingSendSms = false;
            bool needsSetup = false;
            // RECEIVE_SMS is checked only when MainActivity reports SMS receive hardware.
            // Otherwise it counts as present.
            if (MainActivity.HardwareSMSR == true)
            {
                if (ContextCompat.CheckSelfPermission(this.Activity, Permissions.ReceiveSms) != Android.Content.PM.Permission.Granted)
                {
                    missingReceiveSms = true;
                }
            }

            if (ContextCompat.CheckSelfPermission(this.Activity, Permissions.SendSms) != Android.Content.PM.Permission.Granted)
            {
                missingSendSms = true;
            }

            // The blocking setup dialog appears only when both permissions are missing. This can
            // only happen when HardwareSMSR is set, because otherwise missingReceiveSms stays false.
            if (missingReceiveSms == true && missingSendSms == true)
            {
                needsSetup = true;
            }


            if (needsSetup == true)
            {
                TextToSpeechImplementation vSpeech = new TextToSpeechImplementation();
                string DialogHead = "";
                string DialogText = "";
                string DialogTextS = "";

                if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
                {
                    DialogHead = "FEHLER FUNKTION NICHT VERFÜGBAR";
                }
                else
                {
                    DialogHead = "ERROR: FUNCTION NOT ACCESSIBLE";
                }

                if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
                {
                    DialogText = "\nDiese Anwendung benötigt für die Ausführung von Notfall- SMS und den Optionen Search & Rescue einige Berechtigungen die nicht vorhanden sind. \n \n" +
                     "Diese Berechtigungen sind erforderlich, damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, damit der Empfänger der Notfall SMS entsprechend handeln kann. \n \n" +
                     " Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";
                    DialogTextS = "\nDiese Anwendung benötigt für die Ausführung von Notfall- SMS und den Optionen Search & Rescue einige Berechtigungen die nicht vorhanden sind. \n \n" +
                     "Diese Berechtigungen sind erforderlich, damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, damit der Empfänger der Notfall SMS entsprechend handeln kann. \n \n" +
                     " Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";
                }
                else
                {
                    DialogText = "\nThis application requires some permissions that are not available for running emergency SMS and the Search & Rescue options. \n \n" +
                    "These permissions are required for the app to send the alert and in the further alert chain the Seach & Rescue feature works so that the recipient can act on the emergency SMS accordingly. \n \n" +
                    "If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";
                    DialogTextS = "This application requires some permissions that are not available for running emergency SMS and the Search & Rescue options. " +
                    "These permissions are required for the app to send the alert and in the further alert chain the Seach & Rescue feature works so that the recipient can act on the emergency SMS accordingly. " +
                    "If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";
                }
                new AlertDialog.Builder(this.Activity).SetPositiveButton("(OK) Einrichtung aktivieren", SetupWizardDialog_OK).SetNegativeButton("Abbruch", SetupWizardDialog_Cancel).SetMessage(DialogText).SetTitle(DialogHead).Show();
                if (MainActivity.SpeachOn == true) vSpeech.Speak(this.Activity, DialogTextS);
                return;
            }
            else
            {
                // Only RECEIVE_SMS missing: the dialog is shown, but Show does not block, so the
                // alarm still goes out below. With only SEND_SMS missing, no dialog appears at
                // all.
                if (missingReceiveSms == true && missingSendSms == false)
                {
                    TextToSpeechImplementation vSpeech1 = new TextToSpeechImplementation();

                    string AlertDialogHead = "";
                    string AlertDialogS = "";
                    string AlertDialogText = "";
                    if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
                    {
                        AlertDialogHead = "Impairment";
                    }
                    else
                    {
                        AlertDialogHead = "Setup Wizard";
                    }
                    if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
                    {
                        AlertDialogText = "\nDie notwendigen Berechtigungen sind nur teilweise verfügbar. \n \n" +
                     "Alarm kann gesendet werden, aber die Alarmmeldung kann nicht weiter verarbeitet werden. Hierfür benötigt die App weitere Berechtigungen, " +
                     "damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, der Empfänger der Notfall SMS entsprechend " +
                     "handeln kann. \n \n" +
                     " Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";
                        AlertDialogS = "Die notwendigen Berechtigungen sind nur teilweise verfügbar. " +
                     "Alarm kann gesendet werden, aber die Alarmmeldung kann nicht weiter verarbeitet werden. Hierfür benötigt die App weitere Berechtigungen, " +
                     "damit die App den Alarm senden kann und in der weiteren Alarmkette die Seach & Rescue Funktion arbeitet, der Empfänger der Notfall SMS entsprechend " +
                     "handeln kann. " +
                     "Wenn Sie mit OK bestätigen, wird nach dem Beenden und Neustart der App, der Einrichtungsassistent gestartet.";
                    }
                    else
                    {
                        AlertDialogText = "\nThe necessary permissions are only partially available. \n \n" +
                     "Alarm can be sent, but the alarm message can not be processed further. For this, the app needs more permissions, so that the app can send the " +
                     "alarm and in the further alarm chain, the Seach & Rescue function works, the recipient of emergency SMS can act accordingly. \n \n" +
                     "If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";
                        AlertDialogS = "The necessary permissions are only partially available. " +
                     "Alarm can be sent, but the alarm message can not be processed further. For this, the app needs more permissions, so that the app can send the " +
                     "alarm and in the further alarm chain, the Seach & Rescue function works, the recipient of emergency SMS can act accordingly. " +
                     "If you confirm with OK, the setup wizard will be launched after the app is closed and restarted.";
                    }
                    new AlertDialog.Builder(this.Activity).SetPositiveButton("(OK) Einrichtung aktivieren", SetupWizardDialog_OK).SetNegativeButton("Abbruch", SetupWizardDialog_Cancel).SetMessage(AlertDialogText).SetTitle(AlertDialogHead).Show();
                    if (MainActivity.SpeachOn == true) vSpeech1.Speak(this.Activity, AlertDialogS);
                }
            }

            // The button stays hidden while the alarm is being sent and reappears after the final
            // 5 s wait, or at once when alerts are off.
            imageButton.Visibility = Android.Views.ViewStates.Invisible;
            Toast.MakeText(Context, "Bitte warten. Konfiguration wird gelesen", ToastLength.Short).Show();
            double myAltitude = 0;
            double myLalitude = 0;
            double myLongitude = 0;
            // Saved before the no-location branch can force AlertActive on, so that the end of the
            // method can put it back.
            bool previousAlertActive = VariablenPublic.AlertActive;
            VariablenPublic.AllowFineLocation = ContextCompat.CheckSelfPermission(this.Activity, Permissions.AccessFineLocation) == Android.Content.PM.Permission.Granted;
            if (VariablenPublic.AllowFineLocation == true)
            {
                try
                {
                    // A null result gives 0/0/0. An exception leaves the initial zeros in place
                    // and the alarm still goes out.
                    Xamarin.Essentials.Location WGSLocation = await Geolocation.GetLocationAsync();

                    if (WGSLocation == null)
                    {
                        myAltitude = 0;
                        myLalitude = 0;
                        myLongitude = 0;
                    }
                    else
                    {
                        // Altitude is nullable in Xamarin.Essentials and falls back to 0 when the
                        // fix has none.
                        myAltitude = WGSLocation.Altitude ?? 0;
                        myLalitude = WGSLocation.Latitude;
                        myLongitude = WGSLocation.Longitude;

                    }
                }
                catch
                {
                }
            }
            else
            {
                // Without fine location the alarm is forced on and sent with 0/0/0 coordinates.
                // previousAlertActive restores the previous flag at the end.
                myAltitude = 0;
                myLalitude = 0;
                myLongitude = 0;
                VariablenPublic.AlertActive = true;
            }
            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
            utilitys _utilitys = new utilitys();
            // Awaited before any of the VariablenPublic alarm settings below are read.
            await _utilitys.ReadAlertParameters();
            // Both start values are replaced below by the stored DeviceID and GeoSearchMe, or by
            // "0" when none is stored.
            string DeviceID = VariablenPublic.DeviceHardwareID;
            string GeoSearchMe = VariablenPublic.GeoSearchMe;

            string GeoMSGID = "";
            string Entfernung = "0";

            var storedGeoMSGID = await _utilitys.Vretrieveset("GeoMSGID");
            if (storedGeoMSGID != null)
            {
                GeoMSGID = storedGeoMSGID;
            }
            var storedEntfernung = await _utilitys.Vretrieveset("Entfernung");
            if (storedEntfernung != null)
            {
                Entfernung = storedEntfernung;
            }

            var storedDeviceID = await _utilitys.Vretrieveset("DeviceID");
            if (storedDeviceID != null)
            {
                DeviceID = storedDeviceID;
            }
            else
            {
                DeviceID = "0";
            }

            var storedGeoSearchMe = await _utilitys.Vretrieveset("GeoSearchMe");
            if (storedGeoSearchMe != null)
            {
                GeoSearchMe = storedGeoSearchMe;
            }
            else
            {
                GeoSearchMe = "0";
            }


            // Alerts off: no SMS is sent, the button comes back, and the service messages are
            // skipped further down.
            if (VariablenPublic.AlertActive == false)
            {
                imageButton.Visibility = Android.Views.ViewStates.Visible;
                try
                {
                    Toast.MakeText(Context, "KEINE ALARMIERUNG!! Sie haben die SMS - Alarmierung deaktiviert !!!", ToastLength.Long).Show();
                }
                catch
                { }

            }
            else
            {
                // Example: text "Hilfe" at 48.1/11.5/500 with position on gives "Hilfe", then the
                // three labelled lines, then "48.1:11.5" between blank lines. double.ToString
                // follows the current culture, so a German culture writes "48,1".
                string MessageString = VariablenPublic.AlertSMSText;
                MessageString = MessageString + "\r\n";
                if (VariablenPublic.AlertSendPos == true)
                {
                    MessageString = MessageString + "Lalitude : " + myLalitude.ToString() + "\r\n" + "Longitude : " + myLongitude.ToString() + "\r\n" + "Altitude : " + myAltitude.ToString() + "\r\n";
                    MessageString = MessageString + "\r\n" + "\r\n" + myLalitude.ToString() + ":" + myLongitude.ToString() + "\r\n" + "\r\n";
                }
                if (VariablenPublic.AlertSendID == true)
                {
                    MessageString = MessageString + "Geräte-ID : " + VariablenPublic.DeviceHardwareID + "\r\n" + "\r\n";
                }

                // The result is not checked. With no SMS number stored, SendRegisteredSMS shows
                // its warning, yet the service messages below are still sent.
                await SendRegisteredSMS(MessageString);
            }

            if (VariablenPublic.AlertActive == true)
            {
                var i = 0;
                bool notifySent = false;
                bool alarmSent = false;
                bool positionSent = false;

                // Each failure waits 10 s and counts one retry. Success sets i to 10 to leave the
                // loop. At worst that is 10 attempts and 100 s, and the same holds for each of the
                // three loops.
                do
                {
                    alarmSent = await _Azure.CreateServiceBusMSG("APOSITION:" + DeviceID + ":" + myLalitude.ToString() + ":" + myLongitude.ToString() + ":" + GeoSearchMe, "emergency");
                    if (alarmSent == false && i < 10)
                    {
                        await Task.Delay(10000);
                        i++;
                    }
                    else
                    {
                        i = 10;
                    }
                }
                while (i < 10);

                // The counter must be reset, or the next loop would end after its first attempt.
                i = 0;

                await Task.Delay(1000);
                do
                {
                    positionSent = await _Azure.CreateServiceBusMSG("POSITION:" + DeviceID + ":" + myLalitude.ToString() + ":" + myLongitude.ToString() + ":" + GeoSearchMe, "geo1");
                    if (positionSent == false && i < 10)
                    {
                        await Task.Delay(10000);
                        i++;
                    }
                    else
                    {
                        i = 10;
                    }
                }
                while (i < 10);
                i = 0;
                do
                {
                    // The NOTIFY payload is colon-separated: GeoMSGID, alarm text, distance and
                    // device ID, sent as a raw notification rather than on a queue.
                    notifySent = await _Azure.SendRawNotificationAsync("NOTIFY:" + GeoMSGID + ":ALARM AUSGELÖST ! .." + VariablenPublic.AlertSMSText + ":" + Entfernung + ":" + AlvaVel.Common.VariablenPublic.DeviceHardwareID);

                    if (notifySent == false && i < 10)
                    {
                        await Task.Delay(10000);
                        i++;
                    }
                    else
                    {
                        i = 10;
                    }
                }
                while (i < 10);

                try
                {
                    // Context is null once the fragment is detached, so each toast that uses it
                    // sits in its own try block.
                    Android.Widget.Toast.MakeText(Context, "Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst", ToastLength.Long).Show();
                }
                catch { }

                // A warning is shown if any of the three messages still failed after its retries.
                if (notifySent == false || alarmSent == false || positionSent == false)
                {
                    await Task.Delay(3500);
                    // The application's context, as the page's is gone once the user has left it.
                    Toast.MakeText(Android.App.Application.Context, "Verbindungsprobleme. Nicht alle Alarme gesendet!", ToastLength.Long).Show();
                }

                try
                {
                    Android.Widget.Toast.MakeText(Context, "Mit Ihrer letzten bekannten Position haben sie einen Alarm ausgelöst", ToastLength.Long).Show();
                }
                catch { }
            }
            else
            {
                imageButton.Visibility = Android.Views.ViewStates.Visible;
                try
                {
                    Toast.MakeText(Context, "KEINE ALARMIERUNG!! Sie haben die Alarmierung deaktiviert !!!", ToastLength.Long).Show();
                }
                catch { }

            }

            // Keeps the button hidden for 5 s after the alarm so that it is not tapped again at
            // once.
            await Task.Delay(5000);
            imageButton.Visibility = Android.Views.ViewStates.Visible;
            // Puts AlertActive back only when it was forced on for lack of fine location.
            if (VariablenPublic.AllowFineLocation == false)
            {
                VariablenPublic.AlertActive = previousAlertActive;
            }
        }
        private async void SetupWizardDialog_Cancel(object sender, DialogClickEventArgs e)
        {
        }
        /// <summary>
        /// Stores AssistRun "0". The dialog text tells the user that the setup wizard starts after
        /// a restart.
        /// </summary>
        private async void SetupWizardDialog_OK(object sender, DialogClickEventArgs e)
        {
            AlvaVel.Helpers.utilitys utility = new AlvaVel.Helpers.utilitys();
            await utility.Vsaveset("AssistRun", "0");
        }

        private void NoticeDialog_OK(object sender, DialogClickEventArgs e)
        {

        }
        /// <summary>
        /// Splits the message into SMS-sized parts with DivideMessage and sends them as one
        /// multipart text with no sent or delivery intents, so delivery is not reported. A failure
        /// shows a toast. The method returns true either way, and the SIM argument is not read.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SendSMS(string ReceiverID, string SMSMessage, int SIM)
        {
            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
            try
            {
                _Azure.CreateServiceBusMSG("SMS Aalrm über intern ausgelöst über Startpage. Empfänger: " + ReceiverID, "debug");
                var smsManager = SmsManager.Default;
                // DivideMessage splits text longer than one SMS allows into parts, which
                // SendMultipartTextMessage then sends as one multipart message.
                var parts = smsManager.DivideMessage(SMSMessage);
                smsManager.SendMultipartTextMessage(ReceiverID, null, parts, null, null);
                _Azure.CreateServiceBusMSG("SMS Aalrm über intern gesendet", "debug");

            }
            catch (Exception)
            {
                Toast.MakeText(Context, "Status fehlerhaft - SMS Versand nicht sichergestellt", ToastLength.Long).Show();
            }

            await System.Threading.Tasks.Task.Delay(10);
            // Returns true whether or not sending threw, so callers cannot tell a failed send from
            // this result.
            return true;
        }
        public async System.Threading.Tasks.Task<bool> SendRegisteredSMS(string Message)
        {
            int SIMCount = 0;

            // Without a first SMS number the alarm cannot go out. The user is warned by dialog,
            // and by speech when enabled, and false is returned.
            if (AlvaVel.Common.VariablenPublic.AlertSMS1 == "" || AlvaVel.Common.VariablenPublic.AlertSMS1 == null)
            {
                TextToSpeechImplementation vSpeech1 = new TextToSpeechImplementation();
                string DialogHead = "Fehler in der Konfiguration: \n \n- Sie haben keine SMS Nummer hinterlegt. Daher kann der Alarm nicht gesendet werden. Aktivieren Sie für die Search & Rescue Funktion auch den SMS-Empfang über 'Mich finden'. ";
                string DialogHead1 = "Fehler in der Konfiguration. Sie haben keine SMS Nummer hinterlegt. Daher kann der Alarm nicht gesendet werden.";
                TextView clickableText = new TextView(Android.App.Application.Context);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    // Do something for Nougat and above versions
                    clickableText.TextFormatted = global::Android.Text.Html.FromHtml(DialogHead, global::Android.Text.FromHtmlOptions.ModeLegacy);
                }
                else
                {
                    clickableText.TextFormatted = global::Android.Text.Html.FromHtml(DialogHead);
                }

                clickableText.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                // The dialog shows DialogHead as plain text, including its line breaks.
                new AlertDialog.Builder(this.Activity).SetPositiveButton("OK", NoticeDialog_OK).SetMessage(DialogHead).SetTitle("Warnung !").Show();

                if (MainActivity.SpeachOn == true) vSpeech1.Speak(Android.App.Application.Context, DialogHead1);
                return false;

            }


            // Only AlertSMS1 receives the alarm, passed with SIM index 0.
            await SendSMS(AlvaVel.Common.VariablenPublic.AlertSMS1, Message, SIMCount);
            return true;

        }


    }
}
