using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Telephony;
using Android.Widget;
using AlvaVel.Common;
using AlvaVel.Fragments;
using AlvaVel.Helpers;
using AlvaVel.Services;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace AlvaVel
{
    /// <summary>
    /// Launcher: initialises the app, shows the start page in framepage and switches between the
    /// four pages. The statics are process-wide state that the pages and services read and set.
    /// </summary>
    [Activity(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.MainActivity", Label = "@string/app_name", MainLauncher = true, Theme = "@style/Theme.MyTheme", Icon = "@mipmap/eu_logo")]
    public class MainActivity : AndroidX.Fragment.App.FragmentActivity
    {
        const string PremiumPackage = "com.wNachrichtenSchwerbehinderungCo_5660707.premium";

        /// <summary>
        /// Device language such as "de-DE". The pages choose German when it contains "de".
        /// </summary>
        public static string DeviceLanguage { get; set; } = "";
        public static bool HardwareSMSS { get; set; } = false;
        public static bool HardwareSMSR { get; set; } = false;
        public static bool AdMobOn { get; set; } = false;
        public static bool SpeachOn { get; set; } = false;
        /// <summary>
        /// True while OnCreate initialises the app; RSSView refreshes its feed then.
        /// </summary>
        public static bool InitializeApp { get; set; } = false;
        /// <summary>
        /// Set by Setting when a setting changed; ApplySettings applies Rotate and clears it.
        /// </summary>
        public static bool Csetting { get; set; } = false;
        public static bool AutoRestart { get; set; } = false;
        public static bool Rotate { get; set; } = false;
        public static bool SenderSMSUser { get; set; } = false;
        public static bool PremiumInstalled { get; set; } = false;
        public static Context MainContextApplication { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitializeApp = true;
            MainContextApplication = ApplicationContext;
            DeviceLanguage = Java.Util.Locale.Default.ToLanguageTag();
            TelephonyManager telephony = (TelephonyManager)GetSystemService(TelephonyService);
            HardwareSMSS = telephony.IsSmsCapable;
            HardwareSMSR = telephony.SimState == SimState.Ready;
            PremiumInstalled = PackageManager.GetLaunchIntentForPackage(PremiumPackage) != null;
            VariablenPublic.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            SetContentView(Resource.Layout.activity_main);
            FindViewById<Button>(Resource.Id.navStart).Click += (s, e) => { StartPage.UserCall = true; ShowPage(StartPage.NewInstance()); };
            FindViewById<Button>(Resource.Id.navNews).Click += (s, e) => { RSSView.UserCall = true; ShowPage(RSSView.NewInstance()); };
            FindViewById<Button>(Resource.Id.navSettings).Click += (s, e) => { Setting.UserCall = true; ShowPage(Setting.NewInstance()); };
            FindViewById<Button>(Resource.Id.navAbout).Click += (s, e) => { About.UserCall = true; ShowPage(About.NewInstance()); };

            // The pages read the licence, language and stored switches, so they open only after
            // the first-start defaults are in place.
            utilitys _util = new utilitys();
            await _util.InitializeApp();
            AdMobOn = VariablenPublic.LizenzStatus.Contains("0");
            SpeachOn = (await _util.Vretrieveset("SpeachOn"))?.Contains("1") == true;
            AutoRestart = (await _util.Vretrieveset("AutoRestart"))?.Contains("1") == true;
            Rotate = (await _util.Vretrieveset("Rotate"))?.Contains("1") == true;
            Csetting = true;

            StartPage.UserCall = true;
            ShowPage(StartPage.NewInstance());
            MyRegistrationService.Register(this);
            if (VariablenPublic.GeoSearchMe.Contains("1") && AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                BackgroundServiceSwitcher(this, true);
            }

            // The view chosen in SettingLocation opens over the start page: "0" or nothing the
            // portal website, "1" the news page, "2" leaves the start page.
            string ViewSetting = await _util.Vretrieveset("ViewSetting") ?? "0";
            if (ViewSetting.Contains("0"))
            {
                StartActivity(new Intent(this, typeof(WebPageLoad)));
            }
            if (ViewSetting.Contains("1"))
            {
                RSSView.UserCall = true;
                ShowPage(RSSView.NewInstance());
            }
            InitializeApp = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            ApplySettings();
        }

        Fragment currentPage;

        /// <summary>
        /// Hides the page it leaves (its OnHiddenChanged runs), then replaces it in framepage, so the
        /// new page builds its view and, with its UserCall set by the caller, does its full setup.
        /// </summary>
        void ShowPage(Fragment page)
        {
            VariablenPublic.StartPageFocus = page is StartPage;
            ApplySettings();
            if (currentPage != null) SupportFragmentManager.BeginTransaction().Hide(currentPage).Commit();
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.framepage, page).Commit();
            currentPage = page;
        }

        void ApplySettings()
        {
            if (Csetting)
            {
                RequestedOrientation = Rotate ? ScreenOrientation.FullSensor : ScreenOrientation.Portrait;
                Csetting = false;
            }
        }

        /// <summary>
        /// Setting calls this on a new instance, so it uses only the given context. The stored
        /// "SetLocationEnabled" is written first, because LocationUpdateService reads it in OnCreate.
        /// </summary>
        public async void BackgroundServiceSwitcher(Context context, bool on)
        {
            await new utilitys().Vsaveset("SetLocationEnabled", on ? "1" : "0");
            foreach (Type service in new[] { typeof(LocationUpdateService), typeof(ServiceBinderListner), typeof(SimpleUpdateService) })
            {
                Intent intent = new Intent(context, service);
                if (on)
                {
                    context.StartForegroundService(intent);
                }
                else
                {
                    context.StopService(intent);
                }
            }
        }
    }
}
