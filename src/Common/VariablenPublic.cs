/*
 * Holds process-wide state as static auto-properties that any class can read or write directly.
 * This covers start page and drawer flags, three timers, and license and store identifiers. It
 * also covers geofence and alert settings, sensor readings, article, toast and live-tile text, and
 * a few UI and speech objects. Strings used as switches or IDs mostly start as "0", and the others
 * as empty text. No property uses locking, so code that touches them from timer callbacks and the
 * UI thread must order its own access.
 */
using System;

namespace AlvaVel.Common
{
    /// <summary>
    /// Every member is static, so the class never needs an instance.
    /// </summary>
    class VariablenPublic
    {
        public static bool AllowFineLocation { get; set; } = false;
        public static bool StartPageDestroy { get; set; } = false;
        public static bool StartPageFocus { get; set; } = false;
        /// <summary>
        /// The timers stay null until assigned. Holding them here keeps them referenced for the
        /// life of the process, because a System.Threading.Timer with no live reference can be
        /// collected and stop firing.
        /// </summary>
        public static System.Threading.Timer Rtimer { get; set; }
        public static System.Threading.Timer Stimer { get; set; }
        public static System.Threading.Timer Timer { get; set; }
        /// <summary>
        /// AmpelStatus and AppVersion have no initializer and start as null, unlike the other
        /// strings, so readers must handle null.
        /// </summary>
        public static string AmpelStatus { get; set; }
        public static bool AppInit { get; set; } = false;
        public static int FragDelay { get; set; } = 0;
        /// <summary>
        /// Readers get this feed address until something reassigns it.
        /// </summary>
        public static string WebURL { get; set; } = "https://feeds.feedburner.com/news-portal/tpxS";
        public static string AppVersion { get; set; }
        /// <summary>
        /// Null until a bitmap is assigned; being static, it keeps that bitmap alive until
        /// replaced.
        /// </summary>
        public static Android.Graphics.Bitmap BitMapPublic { get; set; } = null;
        public static bool MDrawer { get; set; } = false;
        // FENCE
        public static bool OutGeoFenceAktiv { get; set; } = false;
        /// <summary>
        /// Switches and identifiers in this group are strings that default to "0", so checks
        /// against them compare text, not numbers or booleans.
        /// </summary>
        public static string StoreID_Debug { get; set; } = "0";
        public static string DebugAktiv { get; set; } = "0";
        public static string GeoDBSearchBox { get; set; } = "";
        public static string ADMAlertActiv { get; set; } = "0";
        public static string ADMLicense { get; set; } = "0";
        public static string GeoSearchMe { get; set; } = "0";
        public static string StoreID_Administration { get; set; } = "0";
        public static string SMSAllertLicAktive { get; set; } = "0";
        public static string StoreID_SMSAllert { get; set; } = "0";
        public static string StoreID_TwilioSMS { get; set; } = "0";
        public static string TwilioSMSLicense { get; set; } = "0";
        public static string StoreID_GeoFence { get; set; } = "0";
        public static string GeoFenceLicense { get; set; } = "0";
        public static string GeoFenceAktiv { get; set; } = "0";
        public static string GeoFenceInt { get; set; } = "0";
        /// <summary>
        /// Coordinates and the R values are kept as text starting at "0" and must be parsed before
        /// any arithmetic.
        /// </summary>
        public static string GeoFenceLali1 { get; set; } = "0";
        public static string GeoFenceLong1 { get; set; } = "0";
        public static string GeoFenceR1 { get; set; } = "0";
        public static string GeoFenceToast { get; set; } = "0";
        public static string GeoFenceSMS { get; set; } = "0";
        public static string GeoFenceR2 { get; set; } = "0";
        public static string GeoFenceR3 { get; set; } = "0";
        /// <summary>
        /// AlertActive is the only alert switch that starts true; the other alert switches start
        /// false.
        /// </summary>
        public static bool AlertActive { get; set; } = true;
        public static bool AlertStartPage { get; set; } = false;
        public static bool AlertSendPos { get; set; } = false;
        public static bool AlertSendID { get; set; } = false;
        /// <summary>
        /// Five SMS and five email recipient slots, all empty until filled.
        /// </summary>
        public static string AlertSMS1 { get; set; } = "";
        public static string AlertSMS2 { get; set; } = "";
        public static string AlertSMS3 { get; set; } = "";
        public static string AlertSMS4 { get; set; } = "";
        public static string AlertSMS5 { get; set; } = "";
        public static string AlertEMAIL1 { get; set; } = "";
        public static string AlertEMAIL2 { get; set; } = "";
        public static string AlertEMAIL3 { get; set; } = "";
        public static string AlertEMAIL4 { get; set; } = "";
        public static string AlertEMAIL5 { get; set; } = "";
        public static string AlertSMSText { get; set; } = "";
        public static string AlertSubject { get; set; } = "";
        public static string Alert { get; set; } = "";
        /// <summary>
        /// DateTime properties without an initializer hold DateTime.MinValue until first assigned.
        /// </summary>
        public static DateTime BackLastTaskRun { get; set; }
        public static int GeoStoreCount { get; set; } = 0;
        public static int GeoStoreCountSum { get; set; } = 0;
        public static DateTime GeoLastStore { get; set; }
        public static DateTime GeoLastRun { get; set; }
        // ACCELOMETER
        public static string AccmeterChange { get; set; } = "";
        public static string GyroChange { get; set; } = "";
        public static string AngularVelocityX { get; set; } = "";
        public static string AngularVelocityY { get; set; } = "";
        public static string AngularVelocityZ { get; set; } = "";
        public static string GyroVelocityX { get; set; } = "";
        public static string GyroVelocityY { get; set; } = "";
        public static string GyroVelocityZ { get; set; } = "";
        public static string ActivityChange { get; set; } = "";
        public static string GeoSearchDate { get; set; } = "";
        public static string GeoSearchLalitude { get; set; } = "";
        public static string GeoSearchLongitude { get; set; } = "";
        public static string GeoLicenseAktive { get; set; } = "";
        public static string GeoLicense { get; set; } = "";
        public static string GeoLalitude { get; set; } = "";
        public static string GeoLongitude { get; set; } = "";
        public static string GeoIsUpdate { get; set; } = "";
        public static string GeoStatus { get; set; } = "";
        public static string DeviceHardwareID { get; set; } = "";
        public static string StoreID_OfflineBook { get; set; } = "";
        public static string StoreID_Advertising { get; set; } = "";
        public static string WebUpdateU { get; set; } = "";
        public static string AdvertisingEnabled { get; set; } = "";
        public static string OfflineBookEnabled { get; set; } = "";
        public static string WebUpdateP { get; set; } = "";
        public static string DatabaseUpdateRequired { get; set; } = "";
        public static string DatabaseDateBook { get; set; } = "";
        public static string DatabasePath { get; set; } = "";
        public static string CheckedLicence { get; set; } = "";
        public static string LizenzStatus { get; set; } = "";
        public static string CortanaVoiceID { get; set; } = "";
        public static string ClientRegistrationID { get; set; } = "";
        public static string ToastStatus { get; set; } = "";
        public static string HttpContent { get; set; } = "";
        public static string ArtImageURL { get; set; } = "";
        public static string ArtHeader { get; set; } = "";
        public static string NotifyMSGID { get; set; } = "";
        public static string ArtLink { get; set; } = "";
        public static string ArtAuthor { get; set; } = "";
        public static bool ArtShare { get; set; } = false;
        //TOAST
        public static string ToastMessage { get; set; } = "";
        public static string ToastMessageLong { get; set; } = "";
        public static string ToastURL { get; set; } = "";
        public static string ToastPictureURL { get; set; } = "";
        //LIVETILE
        public static string LiveTfrom { get; set; } = "";
        public static string LiveTsubject { get; set; } = "";
        public static string LiveTBody { get; set; } = "";
        public static string LiveTArguments { get; set; } = "";
        // ArtikelVie
        public static Microsoft.Maui.Controls.TextCell LastArtikel { get; set; } = null;
        public static Microsoft.Maui.Controls.Image LastArtikelI { get; set; } = null;
        public static string KategorieURL { get; set; } = "";
        public static string CortanaKategorie { get; set; } = "";
        /// <summary>
        /// Shared text-to-speech engine, null until some code creates one.
        /// </summary>
        public static Android.Speech.Tts.TextToSpeech TextToSpeak { get; set; } = null;
        public static string SelectBookCategory { get; set; } = "";
        public static string BookSearchBox { get; set; } = "";
        public static string SelectOfflineDBLabel { get; set; } = "";
        public static string OfflineDBSearchBox { get; set; } = "";

    }
}
