// The resource ids of src/Resources, as an Android build generates them; keep in step with the XML and images.
namespace AlvaVel
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int tpc_array = 0x7f030000;
        }

        public partial class Drawable
        {
            public const int active = 0x7f080000;
            public const int App = 0x7f080001;
            public const int FavIcon = 0x7f080002;
            public const int FavIconRot = 0x7f080003;
            public const int iconRTM = 0x7f080004;
            public const int idle = 0x7f080005;
            public const int kreisgelb = 0x7f080006;
            public const int kreisgruen = 0x7f080007;
            public const int kreisred = 0x7f080008;
            public const int kreiswgelb = 0x7f080009;
            public const int KugelGruen = 0x7f08000a;
            public const int KugelRot = 0x7f08000b;
            public const int KugelYellow = 0x7f08000c;
            public const int monkeygeo_b = 0x7f08000d;
            public const int mooviefilm = 0x7f08000e;
            public const int notification_template_icon_bg = 0x7f08000f;
            public const int paused = 0x7f080010;
            public const int pending = 0x7f080011;
        }

        public partial class Id
        {
            public const int adView = 0x7f0a0000;
            public const int ArticlerSS = 0x7f0a0001;
            public const int Artikel_View = 0x7f0a0002;
            public const int AutoUpdate = 0x7f0a0003;
            public const int BTF = 0x7f0a0004;
            public const int btnEsetup = 0x7f0a0005;
            public const int btnfavoritesArt = 0x7f0a0006;
            public const int btnLCS = 0x7f0a0007;
            public const int btnPlayArt = 0x7f0a0008;
            public const int btnSBS = 0x7f0a0009;
            public const int btnSendSMSNow = 0x7f0a000a;
            public const int btnSJ = 0x7f0a000b;
            public const int btnSMS = 0x7f0a000c;
            public const int btnSS = 0x7f0a000d;
            public const int btnStopArt = 0x7f0a000e;
            public const int btnTM = 0x7f0a000f;
            public const int btnWP = 0x7f0a0010;
            public const int button_AboutHelpPoint = 0x7f0a0011;
            public const int button_aws = 0x7f0a0012;
            public const int contentWebview = 0x7f0a0013;
            public const int fragmentContainerBus = 0x7f0a0014;
            public const int framepage = 0x7f0a0015;
            public const int GPSSec = 0x7f0a0016;
            public const int imageButton = 0x7f0a0017;
            public const int imageRTM = 0x7f0a0018;
            public const int imageStatus = 0x7f0a0019;
            public const int LCS = 0x7f0a001a;
            public const int MainApp = 0x7f0a001b;
            public const int mywidget = 0x7f0a001c;
            public const int navAbout = 0x7f0a001d;
            public const int navNews = 0x7f0a001e;
            public const int navSettings = 0x7f0a001f;
            public const int navStart = 0x7f0a0020;
            public const int progressbarartikel = 0x7f0a0021;
            public const int qrimg = 0x7f0a0022;
            public const int RSSArticleImage = 0x7f0a0023;
            public const int RSSViewGrid = 0x7f0a0024;
            public const int SBS = 0x7f0a0025;
            public const int seekBarGPS = 0x7f0a0026;
            public const int ShareButton = 0x7f0a0027;
            public const int SJ = 0x7f0a0028;
            public const int SMSNumber = 0x7f0a0029;
            public const int SMSText = 0x7f0a002a;
            public const int SrNum = 0x7f0a002b;
            public const int SS = 0x7f0a002c;
            public const int Start_View = 0x7f0a002d;
            public const int swipeContainer = 0x7f0a002e;
            public const int tbDelbtn = 0x7f0a002f;
            public const int tbDelbtnDB = 0x7f0a0030;
            public const int textLernet = 0x7f0a0031;
            public const int textView133 = 0x7f0a0032;
            public const int textView4 = 0x7f0a0033;
            public const int textView5 = 0x7f0a0034;
            public const int textView8 = 0x7f0a0035;
            public const int textViewAS = 0x7f0a0036;
            public const int tglAS = 0x7f0a0037;
            public const int tglbtn = 0x7f0a0038;
            public const int tglbtnSetting = 0x7f0a0039;
            public const int tglGui = 0x7f0a003a;
            public const int tglRotate = 0x7f0a003b;
            public const int txt_AuthID = 0x7f0a003c;
            public const int txt_ClientID = 0x7f0a003d;
            public const int txt_DeviceID = 0x7f0a003e;
            public const int txt_dsr = 0x7f0a003f;
            public const int txt_version = 0x7f0a0040;
            public const int txtclnt = 0x7f0a0041;
            public const int Web_View = 0x7f0a0042;
            public const int webView = 0x7f0a0043;
            public const int webview1 = 0x7f0a0044;
            public const int webView1 = 0x7f0a0045;
        }

        public partial class Layout
        {
            public const int activity_main = 0x7f0b0000;
            public const int fragment_about = 0x7f0b0001;
            public const int JoomlaContentPage = 0x7f0b0002;
            public const int RSSView = 0x7f0b0003;
            public const int RSSViewElement = 0x7f0b0004;
            public const int SendSMS = 0x7f0b0005;
            public const int settingsLocation = 0x7f0b0006;
            public const int SettingsV = 0x7f0b0007;
            public const int SettingsV1 = 0x7f0b0008;
            public const int simple_webpage_activity = 0x7f0b0009;
            public const int StartPage = 0x7f0b000a;
            public const int webpage = 0x7f0b000b;
            public const int webpageSeedDesk = 0x7f0b000c;
        }

        public partial class Mipmap
        {
            public const int eu_logo = 0x7f0d0000;
        }

        public partial class String
        {
            public const int app_name = 0x7f100000;
        }

        public partial class Style
        {
            public const int Theme_MyTheme = 0x7f110000;
        }
    }
}
