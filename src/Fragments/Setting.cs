/*
 * Runs a settings screen that loads stored on/off values into switches, radio buttons and text
 * fields, and writes each user change back through utilitys.Vsaveset as "1" or "0" strings. Many
 * of these changes are also copied into static flags on MainActivity and VariablenPublic.
 * OnActivityCreated does all lookup and wiring, but only while the static UserCall flag is set,
 * and then hands stored values to SetToggle. Debug mode rebuilds the view with Detach and Attach
 * and starts a shared timer whose CheckStatus callback turns saved tick counts into ages and
 * colors status lights. OnPause and OnDetach dispose that timer, and OnDestroy flags several
 * *Update keys with "1".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using SQLite;
using Xamarin.Essentials;
using AndroidX.Core.App;
using AlvaVel.Helpers;
using AlvaVel.Common;
using ZXing.Common;
using AlvaVel.Services;

namespace AlvaVel.Fragments
{
    /// <summary>
    /// Holds one view's control references, the flags read during setup and the last computed
    /// status ages. A new instance starts with every tgl* field false and every *Minutes field at
    /// zero until CheckStatus runs.
    /// </summary>
    public class Setting : AndroidX.Fragment.App.Fragment
    {
        EditText tDB;
        Switch tglbtn;
        Switch tglbtnSetting;
        private Button tbDelbtn;
        private Button tbDelbtnDB;
        private Button refreshDB;
        Switch tglTracking;
        Switch tglspeack;
        TextView Text8;
        Switch tglAS;
        TextView textViewAS;
        TextView textView4;
        TextView textView5;
        TextView txtclnt;
        Switch AutoUpdate;
        ImageView btnEsetup;
        EditText SMS1;
        Switch ButtonGUI;

        /// <summary>
        /// One shared helper used by several handlers; other methods create their own utilitys
        /// instance and read and write the same keys through it.
        /// </summary>
        readonly utilitys _util = new utilitys();
        RadioButton LCS;
        RadioButton GFS;
        RadioButton SS;
        RadioButton SJ;
        RadioButton SBS ;
        RadioButton BTF;

        ImageButton btnLCS;
        ImageButton btnGFS;
        ImageButton btnSS;
        ImageButton btnSJ;
        ImageButton btnSBS;
        ImageButton btnWP;
        ImageButton btnTM;
        ImageView qrimg;
        Switch tglRotate;
        /// <summary>
        /// Static, so one SMSBroadcastReceiver outlives fragment instances; SaveGToggleOn creates
        /// it only when it is still null and reuses it for each registration.
        /// </summary>
        static SMSBroadcastReceiver receiver;
        /// <summary>
        /// SpeachOn gates every spoken message on this screen. Lizenz and GeoLizenz are only ever
        /// set to true during setup, and GeoLizenz decides whether the LCSError check runs.
        /// </summary>
        bool SpeachOn = false;
        bool Lizenz = false;
        bool GeoLizenz = false;
        /// <summary>
        /// Per instance; SetToggle and the debug save methods set it, and OnActivityCreated and
        /// OnResume read it to decide whether the status timer runs.
        /// </summary>
        public bool DebugSwitch = false;

        /// <summary>
        /// Logical on state of each radio button. The click handlers flip these fields instead of
        /// reading RadioButton.Checked, and SetToggle sets them to true only for a stored "1".
        /// </summary>
        bool tglLCS;
        bool tglGFS;
        bool tglSS;
        bool tglSJ;
        bool tglSBS;
        bool tglBTF;

        /// <summary>
        /// Raw tick counts read from storage by CheckStatus. Each falls back to the current UTC
        /// ticks when its key is missing, which makes that component's age about zero.
        /// </summary>
        string LCSTick;
        string GFSTick;
        string SSTick;
        string SJTick;
        string SBSTick;
        string WebJobTick;
        string WebToastTick;

        /// <summary>
        /// Ages in minutes from the last CheckStatus pass, read by StatusShow_Click. They stay 0
        /// until a timer callback gets past the matching conversion.
        /// </summary>
        double LCSMinutes;
        double GFSMinutes;
        double SJMinutes;
        double SSMinutes;
        double SBSMinutes;
        double WPMinutes;
        double TMMinutes;

        /// <summary>
        /// Static, so the value is shared by all fragment instances. OnActivityCreated sets it to
        /// true on a granted permission but leaves it unchanged on a denial, while SaveGToggleOn
        /// sets it in both cases.
        /// </summary>
        static bool v_AllowFineLocation = false;
        public static bool AllowFineLocation
        {
            get { return v_AllowFineLocation; }
            set { v_AllowFineLocation = value; }
        }
        /// <summary>
        /// Static gate for the whole setup in OnActivityCreated. The debug branch clears it after
        /// starting the timer, and SaveToggleOff sets it again before rebuilding the view.
        /// </summary>
        static bool v_UserCall = false;
        public static bool UserCall
        {
            get { return v_UserCall; }
            set { v_UserCall = value; }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
        }
        /// <summary>
        /// Arguments gets an empty Bundle, so the fragment has a non-null arguments object from the
        /// start.
        /// </summary>
        public static Setting NewInstance()
        {
            return new Setting { Arguments = new Bundle() };
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // A German layout is chosen when DeviceLanguage contains "DE" or "de", and the other layout for
            // everything else. Both must define every ID looked up in OnActivityCreated.
            if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
            {
                // Inflating with a null parent means the root's layout parameters from XML are not
                // resolved against a container; the fragment manager adds the view itself.
                return inflater.Inflate(Resource.Layout.SettingsV, null);
            }
            else
            {
                return inflater.Inflate(Resource.Layout.SettingsV1, null);
            }
        }

        /// <summary>
        /// async void: each await hands control back to the UI loop, so later setup steps can run
        /// after the view is already on screen, and no caller awaits or observes a failure here.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstancesState)
        {
            base.OnActivityCreated(savedInstancesState);
            // With UserCall false nothing is looked up or wired, so the inflated layout keeps its
            // default control states and no taps are handled.
            if (UserCall)
            {
                // Initializes Xamarin.Essentials with the hosting activity before its APIs, such
                // as FileSystem and permission handling, are used by this screen.
                Platform.Init(Activity, savedInstancesState);
                var _utility = new utilitys();
                tglbtn = View.FindViewById<Switch>(Resource.Id.tglbtn);
                tglbtnSetting = View.FindViewById<Switch>(Resource.Id.tglbtnSetting);
                textView5 = View.FindViewById<TextView>(Resource.Id.textView5);
                textView4 = View.FindViewById<TextView>(Resource.Id.textView4);
                tDB = View.FindViewById<EditText>(Resource.Id.textLernet);
                tbDelbtn = View.FindViewById<Button>(Resource.Id.tbDelbtn);
                tbDelbtnDB = View.FindViewById<Button>(Resource.Id.tbDelbtnDB);
                Text8 = View.FindViewById<TextView>(Resource.Id.textView8);
                qrimg = View.FindViewById<ImageView>(Resource.Id.qrimg);
                AutoUpdate = View.FindViewById<Switch>(Resource.Id.AutoUpdate);
                tglRotate = View.FindViewById<Switch>(Resource.Id.tglRotate);
                btnEsetup = View.FindViewById<ImageView>(Resource.Id.btnEsetup);
                SMS1 = View.FindViewById<EditText>(Resource.Id.SrNum);
                ButtonGUI = View.FindViewById<Switch>(Resource.Id.tglGui);
                txtclnt = View.FindViewById<TextView>(Resource.Id.txtclnt);
                // Without SMS sending hardware the lock-screen option is disabled and stored as
                // "0". The save is awaited before SetToggle runs, so SetToggle reads "0" as well.
                if (MainActivity.HardwareSMSS == false)
                {
                    ButtonGUI.Enabled = false;
                    await _util.Vsaveset("ButtonGUI", "0");
                    ButtonGUI.Checked = false;
                }
                LCS = View.FindViewById<RadioButton>(Resource.Id.LCS);
                SS = View.FindViewById<RadioButton>(Resource.Id.SS);
                SJ = View.FindViewById<RadioButton>(Resource.Id.SJ);
                SBS = View.FindViewById<RadioButton>(Resource.Id.SBS);
                BTF = View.FindViewById<RadioButton>(Resource.Id.BTF);
                tglAS = View.FindViewById<Switch>(Resource.Id.tglAS);
                textViewAS = View.FindViewById<TextView>(Resource.Id.textViewAS);
                btnLCS = View.FindViewById<ImageButton>(Resource.Id.btnLCS);
                btnSS = View.FindViewById<ImageButton>(Resource.Id.btnSS);
                btnSJ = View.FindViewById<ImageButton>(Resource.Id.btnSJ);
                btnSBS = View.FindViewById<ImageButton>(Resource.Id.btnSBS);
                btnWP = View.FindViewById<ImageButton>(Resource.Id.btnWP);
                btnTM = View.FindViewById<ImageButton>(Resource.Id.btnTM);

                // A missing SpeachOn key defaults speech to on and stores "1". Any stored text
                // containing "1" counts as on; anything else leaves SpeachOn at false.
                string SSpeach = await _utility.Vretrieveset("SpeachOn");
                if (SSpeach != null)
                {
                    if (SSpeach.Contains("1"))
                    {
                        SpeachOn = true;
                    }
                }
                else
                {
                    await _utility.Vsaveset("SpeachOn", "1");
                    SpeachOn = true;
                }

                // Tested with Contains("1"), so a missing key or a value without a 1 leaves Lizenz
                // false. GeoLicenseAktiv below follows the same rule for GeoLizenz.
                string val = await _utility.Vretrieveset("LizenzStatus");
                if (val != null)
                {
                    if (val.ToString().Contains("1"))
                    {
                        Lizenz = true;
                    }
                }
                string geo = await _utility.Vretrieveset("GeoLicenseAktiv");
                if (geo != null)
                {
                    if (geo.Contains("1"))
                    {
                        GeoLizenz = true;
                    }
                }

                // Only an ADMLicense containing "1" makes the radio buttons visible and attaches
                // StatusShow_Click to the status lights. Otherwise the radio buttons keep their
                // layout visibility and the lights have no click handler.
                if (VariablenPublic.ADMLicense.Contains("1"))
                {
                    LCS.Visibility = ViewStates.Visible;
                    SS.Visibility = ViewStates.Visible;
                    SJ.Visibility = ViewStates.Visible;
                    SBS.Visibility = ViewStates.Visible;
                    BTF.Visibility = ViewStates.Visible;
                    btnLCS.Click += StatusShow_Click;
                    btnSBS.Click += StatusShow_Click;
                    btnSJ.Click += StatusShow_Click;
                    btnSS.Click += StatusShow_Click;
                    btnTM.Click += StatusShow_Click;
                    btnWP.Click += StatusShow_Click;

                }
                // SetToggle is async void and not awaited. It runs until its first await and then
                // returns here, so stored values can reach the controls after the handlers below
                // are attached, and TextChanged handlers then also see those programmatic text
                // changes.
                SetToggle();
                // On a denied fine-location permission a location notice is shown and "0" is
                // stored under AllowFineLocation; only a grant changes the static flag here.
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    UserNotice userNotice = new UserNotice();
                    userNotice.DialogMessageLocation(Activity);
                    await _utility.Vsaveset("AllowFineLocation", "0");
                }
                else
                {
                    AllowFineLocation = true;
                }
                // Without fine location the GeoSearchMe switch is disabled, and textView5 also
                // gets no click handler further down.
                if (AllowFineLocation == false)
                {
                    tglbtnSetting.Enabled = false;
                }

                if (AllowFineLocation == true)
                {
                    if (GeoLizenz == true)
                    {
                        // LCSError works as a one-shot flag. When it holds "1" a German restart
                        // hint is shown, and it is reset to "0" on every pass, so one recorded
                        // error produces one hint.
                        bool LCSError = false;
                        string data = await _utility.Vretrieveset("LCSError");
                        if (data != null)
                        {
                            if (data.Contains("1"))
                            {
                                LCSError = true;
                            }
                        }
                        if (LCSError == true)
                        {
                            _utility.DialogMessage(Context, "Fehler in den Geo-Diensten. Eventuell benötigt das Gerät einen Neustart!");
                        }
                        await _utility.Vsaveset("LCSError", "0");
                    }
                    textView5.Click += settinlocation_click;
                }
                btnEsetup.Click += BtnEsetup_Click;
                tbDelbtn.Click += tbDelbtn_click;
                SMS1.TextChanged += SMS1_Changed;
                ButtonGUI.Click += tglGui_Click;
                if (tglbtn.Checked == false)
                {
                    tDB.Visibility = ViewStates.Invisible;
                }
                // The switches use Click, not CheckedChanged, so setting Checked from SetToggle or
                // the save methods does not start another save. When Click fires, Checked already
                // holds the toggled state.
                tglbtn.Click += (object o, EventArgs e) =>
                {
                    if (tglbtn.Checked == true)
                    {
                        SaveToggleOn(Activity);
                    }
                    else
                    {
                        SaveToggleOff();
                    }
                };
                tglbtnSetting.Click += (object o, EventArgs e) =>
                {
                    if (tglbtnSetting.Checked == true)
                    {
                        SaveGToggleOn();
                    }
                    else
                    {
                        SaveGToggleOff();
                    }
                };
                tglAS.Click += (object o, EventArgs e) =>
                {
                    if (tglAS.Checked == true)
                    {
                        SaveASToggleOn();
                    }
                    else
                    {
                        SaveASToggleOff(Activity);
                    }
                };
                AutoUpdate.Click += (object o, EventArgs e) =>
                {
                    if (AutoUpdate.Checked == true)
                    {
                        SaveAUToggleOn();
                    }
                    else
                    {
                        SaveAUToggleOff();
                    }
                };
                tglRotate.Click += (object o, EventArgs e) =>
                {
                    if (tglRotate.Checked == true)
                    {
                        RotateOn();
                    }
                    else
                    {
                        RotateOff();
                    }
                };
                tDB.TextChanged += TextBoxChange;
                // RadioButton handlers rely on the tgl* fields because a tapped RadioButton is
                // always checked. Each handler flips its field and sets Checked itself, so a
                // second tap unchecks the button.
                LCS.Click += tglLCS_Checked;
                SS.Click += tglSS_Checked;
                SJ.Click += tglSJ_Checked;
                SBS.Click += tglSBS_Checked;
                BTF.Click += tglBTF_Checked;

                qrimg.Click += qrimg_click;
                // The callback first fires after 5000 ms and then every 10000 ms. It is kept in
                // VariablenPublic.Stimer, so only the most recently created timer is referenced.
                // The lights start as kreisgelb until the first callback sets them.
                if (DebugSwitch && UserCall)
                {
                    VariablenPublic.Stimer = new Timer(CheckStatus, this, 5000, 10000);
                    btnLCS.Visibility = ViewStates.Visible; btnLCS.SetImageResource(Resource.Drawable.kreisgelb);
                    btnSBS.Visibility = ViewStates.Visible; btnSBS.SetImageResource(Resource.Drawable.kreisgelb);
                    btnSJ.Visibility = ViewStates.Visible; btnSJ.SetImageResource(Resource.Drawable.kreisgelb);
                    btnSS.Visibility = ViewStates.Visible; btnSS.SetImageResource(Resource.Drawable.kreisgelb);
                    btnTM.Visibility = ViewStates.Visible; btnTM.SetImageResource(Resource.Drawable.kreisgelb);
                    btnWP.Visibility = ViewStates.Visible; btnWP.SetImageResource(Resource.Drawable.kreisgelb);
                    UserCall = false;
                }
                else
                {
                    btnLCS.Visibility = ViewStates.Invisible;
                    btnSBS.Visibility = ViewStates.Invisible;
                    btnSJ.Visibility = ViewStates.Invisible;
                    btnSS.Visibility = ViewStates.Invisible;
                    btnTM.Visibility = ViewStates.Invisible;
                    btnWP.Visibility = ViewStates.Invisible;
                }
                // The dialog's negative button ("Inhalte") runs tbDelbtnDB_click to empty the
                // offline article databases, and the positive button ("abbrechen") does nothing
                // beyond closing. With speech on, the question and a warning that deletion cannot
                // be undone are read aloud.
                tbDelbtnDB.Click += (object b, EventArgs c) =>
                {
                    AlertDialog.Builder deleteDialog = new AlertDialog.Builder(Activity);
                    string question = "Bitte wählen sie aus, welche Daten gelöscht werden sollen.";
                    if (SpeachOn == true)
                    {
                        TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                        Speacher.Speak(Activity, question + " Bitte beachten sie. Das Löschen von Daten kann nicht rückgängig gemacht werden.");
                    }
                    deleteDialog.SetMessage(question);
                    deleteDialog.SetTitle("Daten löschen");
                    deleteDialog.SetCancelable(true);
                    deleteDialog.SetNegativeButton("Inhalte", tbDelbtnDB_click);
                    deleteDialog.SetPositiveButton("abbrechen", DeleteDialog_Cancel);
                    deleteDialog.Show();
                };
            }
        }
        /// <summary>
        /// Forwarding to Platform lets Xamarin.Essentials complete any permission request it has
        /// started.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            utilitys _utility = new utilitys();
            await _utility.Vretrieveset("SetBackLocationAllways");
        }

        /// <summary>
        /// Runs on every text change, keystrokes included. The text is stored in AlertSMS1 and
        /// VariablenPublic only when it contains a "+" anywhere, so "+12345" is kept while "012345"
        /// only shows the warning toast.
        /// </summary>
        private async void SMS1_Changed(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (SMS1.Text.Contains("+"))
            {
                await _util.Vsaveset("AlertSMS1", SMS1.Text);
                VariablenPublic.AlertSMS1 = SMS1.Text;
            }
            else
            {
                Toast.MakeText(Android.App.Application.Context, "ACHTUNG Rufnummer muss mit + gefolgt von Länder und Ortskennung, eingegeben werden.", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// The stored ButtonGUI value follows the switch as "1" or "0". VariablenPublic.AlertActive
        /// is set to true in both branches.
        /// </summary>
        private async void tglGui_Click(object sender, EventArgs e)
        {
            if (ButtonGUI.Checked == true)
            {
                await _util.Vsaveset("ButtonGUI", "1");
                VariablenPublic.AlertActive = true;
                if (SpeachOn == true)
                {
                    TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                    Speacher.Speak(Android.App.Application.Context, "Erweiterte Anzeigeoptionen für gesperrtes Smartphone aktiv.");
                }
            }
            else
            {
                await _util.Vsaveset("ButtonGUI", "0");
                VariablenPublic.AlertActive = true;
                if (SpeachOn == true)
                {
                    TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                    Speacher.Speak(Android.App.Application.Context, "Erweiterte Anzeigeoptionen für gesperrtes Smartphone deaktivert.");
                }
            }
        }

        /// <summary>
        /// Both this image and the textView5 label open the SettingLocation activity; this handler
        /// also speaks a short title when speech is on.
        /// </summary>
        private void BtnEsetup_Click(object sender, EventArgs e)
        {
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Android.App.Application.Context, "Erweiterte Einstellungen");
            }
            Intent intent = new Intent(Android.App.Application.Context, typeof(SettingLocation));
            StartActivity(intent);
        }

        private void settinlocation_click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(SettingLocation));
            StartActivity(intent);
        }

        /// <summary>
        /// Empties the five offline article databases one after another, each awaited, then
        /// confirms with a toast and optional speech. Files that do not exist are skipped inside
        /// DBDelArtikel.
        /// </summary>
        private async void tbDelbtnDB_click(object sender, DialogClickEventArgs e)
        {
            await DBDelArtikel("RSSOfflineDB.db");
            await DBDelArtikel("BRSSOfflineDB.db");
            await DBDelArtikel("MRSSOfflineDB.db");
            await DBDelArtikel("PRSSOfflineDB.db");
            await DBDelArtikel("HRSSOfflineDB.db");
            Toast.MakeText(Context, "Offline Artikel gelöscht", ToastLength.Long).Show();
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Ihre Offline Artikel wurden gelöscht.");
            }
        }
        /// <summary>
        /// Empties the RSSOfflineDB table of one database file in the app data directory. If
        /// opening or deleting throws, the file is removed and recreated with an empty table, so a
        /// file that existed before still exists afterwards. It returns true in every path that
        /// does not throw, after a 100 ms delay.
        /// </summary>
        private async Task<bool> DBDelArtikel(string Filename)
        {
            string AppDataDirectory = FileSystem.AppDataDirectory;
            // This check guards the open: sqlite-net creates a missing file on open by default, so
            // databases that do not exist are left untouched.
            if (File.Exists(AppDataDirectory + "/" + Filename))
            {
                try
                {
                    // The existence check joins the path with "/", while the connection uses
                    // Path.Combine. On Android both give the same path. A throw closes the
                    // connection before the catch deletes the file.
                    using SQLiteConnection db = new SQLiteConnection(System.IO.Path.Combine(AppDataDirectory, Filename));
                    db.DeleteAll<RSSView.RSSOfflineDB>();
                    db.Close();
                }
                catch
                {
                    File.Delete(AppDataDirectory + "/" + Filename);
                    SQLiteConnection db = new SQLiteConnection(System.IO.Path.Combine(AppDataDirectory, Filename));
                    db.CreateTable<RSSView.RSSOfflineDB>();
                    db.Close();
                }
            }
            await Task.Delay(100);
            return true;
        }
        /// <summary>
        /// Empty because the dialog closes by itself after a button press; nothing else has to
        /// happen on cancel.
        /// </summary>
        void DeleteDialog_Cancel(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Chooses the toast by testing the sender's ToString text for each abbreviation, which
        /// relies on Android's view text containing the ID name such as btnLCS. The tests are
        /// independent, so a text matching several abbreviations shows several toasts. Values use
        /// width 5 with two decimals: 0.25 minutes shows as " 0.25".
        /// </summary>
        private async void StatusShow_Click(object sender, EventArgs e)
        {
            if (sender.ToString().Contains("GFS"))
            { Toast.MakeText(Context, "Geofence Service: " + $"{GFSMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("LCS"))
            { Toast.MakeText(Context, "Location Service: " + $"{LCSMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("SJ"))
            { Toast.MakeText(Context, "Service Job: " + $"{SJMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("SS"))
            { Toast.MakeText(Context, "Sensor Service: " + $"{SSMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("SBS"))
            { Toast.MakeText(Context, "Service Binder: " + $"{SBSMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("TM"))
            { Toast.MakeText(Context, "Toast Notification: " + $"{TMMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }

            if (sender.ToString().Contains("WP"))
            { Toast.MakeText(Context, "Web Job: " + $"{WPMinutes,5:0.00}" + " Minuten", ToastLength.Short).Show(); }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It reads six saved tick values, turns each into
        /// an age in minutes and posts image changes for the status lights to the UI thread. A
        /// missing key falls back to the current time, so that light shows an age of about 0
        /// minutes.
        /// </summary>
        private async void CheckStatus(object state)
        {
            utilitys _Utils = new utilitys();
            string _LCSTick = await _Utils.Vretrieveset("LCSTick");
            if (_LCSTick != null)
            {
                LCSTick = _LCSTick;
            }
            else
            {
                LCSTick = DateTime.UtcNow.Ticks.ToString();
            }
            string _SensorTick = await _Utils.Vretrieveset("SensorTick");
            if (_SensorTick != null)
            {
                SSTick = _SensorTick;
            }
            else
            {
                SSTick = DateTime.UtcNow.Ticks.ToString();
            }
            string _ServiceJobTick = await _Utils.Vretrieveset("SJTick");
            if (_ServiceJobTick != null)
            {
                SJTick = _ServiceJobTick;
            }
            else
            {
                SJTick = DateTime.UtcNow.Ticks.ToString();
            }
            string _SBSTick = await _Utils.Vretrieveset("SBSTick");
            if (_SBSTick != null)
            {
                SBSTick = _SBSTick;
            }
            else
            {
                SBSTick = DateTime.UtcNow.Ticks.ToString();
            }
            string _WebJobTick = await _Utils.Vretrieveset("WebJobTick");
            if (_WebJobTick != null)
            {
                WebJobTick = _WebJobTick;
            }
            else
            {
                WebJobTick = DateTime.UtcNow.Ticks.ToString();
            }
            string _WebToastTick = await _Utils.Vretrieveset("WebToastTick");
            if (_WebToastTick != null)
            {
                WebToastTick = _WebToastTick;
            }
            else
            {
                // Unlike the other keys, a missing WebToastTick is written back, so later passes
                // measure the toast age from this first check instead of from the current time on
                // every pass.
                await _Utils.Vsaveset("WebToastTick", DateTime.UtcNow.Ticks.ToString());
                WebToastTick = DateTime.UtcNow.Ticks.ToString();
            }

            try
            {
                // Each tick value is a UTC DateTime tick count saved as text by the monitored part.
                // Convert.ToInt64 throws on non-numeric text, and a null Activity after detach throws
                // too. The catch below ends these lights' check until the next tick of the timer.
                LCSMinutes = await TickToMinutes(Convert.ToInt64(LCSTick));
                // Two tests per light: above the lower limit kreiswgelb is posted, otherwise
                // kreisgruen, and above the upper limit kreisred is posted afterwards, so it
                // replaces the first image. For LCS, 0.3 minutes gives kreiswgelb and 0.5 minutes
                // gives kreiswgelb followed by kreisred.
                if (LCSMinutes > 0.2) { Activity.RunOnUiThread(() => { btnLCS.SetImageResource(Resource.Drawable.kreiswgelb); }); } else { Activity.RunOnUiThread(() => { btnLCS.SetImageResource(Resource.Drawable.kreisgruen); }); }; if (LCSMinutes > 0.4) { Activity.RunOnUiThread(() => { btnLCS.SetImageResource(Resource.Drawable.kreisred); }); }
                // All five lights share one try block, so a non-numeric LCSTick makes this pass
                // leave SJ, SBS, WP and TM unchanged. For SJ the limits are 15.25 and 17.5
                // minutes: 16 minutes gives kreiswgelb and 18 gives kreisred.
                SJMinutes = await TickToMinutes(Convert.ToInt64(SJTick));
                if (SJMinutes > 15.25) { Activity.RunOnUiThread(() => { btnSJ.SetImageResource(Resource.Drawable.kreiswgelb); }); } else { Activity.RunOnUiThread(() => { btnSJ.SetImageResource(Resource.Drawable.kreisgruen); }); }; if (SJMinutes > 17.5) { Activity.RunOnUiThread(() => { btnSJ.SetImageResource(Resource.Drawable.kreisred); }); }
                // SBS uses 10 and 15 minutes, so 12 minutes shows kreiswgelb and 9 shows
                // kreisgruen.
                SBSMinutes = await TickToMinutes(Convert.ToInt64(SBSTick));
                if (SBSMinutes > 10) { Activity.RunOnUiThread(() => { btnSBS.SetImageResource(Resource.Drawable.kreiswgelb); }); } else { Activity.RunOnUiThread(() => { btnSBS.SetImageResource(Resource.Drawable.kreisgruen); }); }; if (SBSMinutes > 15) { Activity.RunOnUiThread(() => { btnSBS.SetImageResource(Resource.Drawable.kreisred); }); }
                // WP uses 60 and 70 minutes, so 65 minutes shows kreiswgelb and 75 shows kreisred.
                WPMinutes = await TickToMinutes(Convert.ToInt64(WebJobTick));
                if (WPMinutes > 60) { Activity.RunOnUiThread(() => { btnWP.SetImageResource(Resource.Drawable.kreiswgelb); }); } else { Activity.RunOnUiThread(() => { btnWP.SetImageResource(Resource.Drawable.kreisgruen); }); }; if (WPMinutes > 70) { Activity.RunOnUiThread(() => { btnWP.SetImageResource(Resource.Drawable.kreisred); }); }
                // TM uses 30 and 60 minutes, so 45 minutes shows kreiswgelb only.
                TMMinutes = await TickToMinutes(Convert.ToInt64(WebToastTick));
                if (TMMinutes > 30) { Activity.RunOnUiThread(() => { btnTM.SetImageResource(Resource.Drawable.kreiswgelb); }); } else { Activity.RunOnUiThread(() => { btnTM.SetImageResource(Resource.Drawable.kreisgruen); }); }; if (TMMinutes > 60) { Activity.RunOnUiThread(() => { btnTM.SetImageResource(Resource.Drawable.kreisred); }); }
            }
            catch { }

            // The sensor light turns kreisgruen whenever a running service's class name contains
            // "SensorService"; at most 100 services are listed, and newer Android versions list
            // only the app's own services. When none matches, the age decides: above 10 minutes
            // kreiswgelb, above 20 kreisred, and at 10 or less the image stays as it was.
            try
            {
                ActivityManager manager = (ActivityManager)Context.GetSystemService(Context.ActivityService);
                List<string> runningServices = manager.GetRunningServices(100).Select(service => service.Service.ClassName).ToList();
                bool found = false;
                foreach (var item in runningServices)
                {
                    if (item.Contains("SensorService"))
                    {
                        Activity.RunOnUiThread(() => { btnSS.SetImageResource(Resource.Drawable.kreisgruen); }); found = true;
                    }
                }
                if (found == false)
                {
                    SSMinutes = await TickToMinutes(Convert.ToInt64(SSTick));
                    if (SSMinutes > 10) { Activity.RunOnUiThread(() => { btnSS.SetImageResource(Resource.Drawable.kreiswgelb); }); }
                    if (SSMinutes > 20) { Activity.RunOnUiThread(() => { btnSS.SetImageResource(Resource.Drawable.kreisred); }); }
                }
            }
            catch { }
        }
        /// <summary>
        /// Age of a UTC tick count in minutes. Ticks are 100 ns, so a count 3,000,000,000 ticks old
        /// gives 300 seconds, which is 5.0 minutes. A tick in the future gives a negative age,
        /// below every threshold. The age is computed on the calling thread; Task.Run only returns
        /// the finished value.
        /// </summary>
        public Task<double> TickToMinutes(long Ticks)
        {
            var endDate = DateTime.UtcNow.Ticks;
            var interval = endDate - Ticks;
            var duration = new TimeSpan(interval);
            return Task.Run(() => (duration.TotalMinutes));
        }

        /// <summary>
        /// Flips tglBTF, stores "1" or "0" under BTF and sets the button to match. Starting from
        /// false, the first tap stores "1" and the second stores "0"; the toast names the option on
        /// every tap.
        /// </summary>
        private async void tglBTF_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglBTF == true)
            {
                await Util.Vsaveset("BTF", "0");
                BTF.Checked = false;
                tglBTF = false;
            }
            else
            {
                await Util.Vsaveset("BTF", "1");
                BTF.Checked = true;
                tglBTF = true;
            }
            Toast.MakeText(Context, "BlueTooth Activity Starter", ToastLength.Short).Show();
        }

        /// <summary>
        /// Same flip pattern as the BTF handler, applied to the SBS key and its field.
        /// </summary>
        private async void tglSBS_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglSBS == true)
            {
                await Util.Vsaveset("SBS", "0");
                SBS.Checked = false;
                tglSBS = false;
            }
            else
            {
                await Util.Vsaveset("SBS", "1");
                SBS.Checked = true;
                tglSBS = true;
            }
            Toast.MakeText(Context, "Service Binder Service" , ToastLength.Short).Show();
        }

        /// <summary>
        /// Same flip pattern, applied to the SJ key and its field.
        /// </summary>
        private async void tglSJ_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglSJ == true)
            {
                await Util.Vsaveset("SJ", "0");
                SJ.Checked = false;
                tglSJ = false;
            }
            else
            {
                await Util.Vsaveset("SJ", "1");
                SJ.Checked = true;
                tglSJ = true;
            }
            Toast.MakeText(Context , "Service Job" , ToastLength.Short).Show();
        }

        /// <summary>
        /// Same flip pattern, applied to the SS key and its field.
        /// </summary>
        private async void tglSS_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglSS == true)
            {
                await Util.Vsaveset("SS", "0");
                SS.Checked = false;
                tglSS = false;
            }
            else
            {
                await Util.Vsaveset("SS", "1");
                SS.Checked = true;
                tglSS = true;
            }
            Toast.MakeText(Context, "Sensor Service" , ToastLength.Short).Show();
        }

        private async void tglGFS_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglGFS == true)
            {
                await Util.Vsaveset("GFS", "0");
                GFS.Checked = false;
                tglGFS = false;
            }
            else
            {
                await Util.Vsaveset("GFS", "1");
                GFS.Checked = true;
                tglGFS = true;
            }
            Toast.MakeText(Context, "Geofence Service" , ToastLength.Short).Show();
        }

        /// <summary>
        /// Same flip pattern, applied to the LCS key and its field.
        /// </summary>
        private async void tglLCS_Checked(object sender, EventArgs e)
        {
            utilitys Util = new utilitys();
            if (tglLCS == true)
            {
                await Util.Vsaveset("LCS", "0");
                LCS.Checked = false;
                tglLCS = false;
            }
            else
            {
                await Util.Vsaveset("LCS", "1");
                LCS.Checked = true;
                tglLCS = true;
            }
            Toast.MakeText(Context, "Location Service" , ToastLength.Short).Show();
        }

        private async void tglspeack_Click(object sender, System.EventArgs e)
        {
            utilitys Util = new utilitys();
            TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
            if (tglspeack.Checked == true)
            {
                if(Lizenz == true)
                {
                  await Util.Vsaveset("SpeachOn", "1");
                  SpeachOn = true;
                    MainActivity.SpeachOn = true;
                    RSSView.SpeachOn = true;
                    Speacher.Speak(Context, "Sie haben die Sprachausgabe aktiviert.");
                }
            }
            else
            {
                await Util.Vsaveset("SpeachOn", "0");
                SpeachOn = false;
                MainActivity.SpeachOn = false;
                RSSView.SpeachOn = false;
                if (Lizenz == false)
                {
                    tglspeack.Enabled = false;
                    Speacher.Speak(Context, "Da Sie die Kostenlose Version der Anwendung verwenden, können Sie die Sprachausgabe erst wieder aktivieren, wenn Sie diese Anwendung erwerben.");
                }
            }
        }

        private async void refresh_Click(object sender, EventArgs e)
        {
            var saveFilename = "BooksOffline.db";
            var AppDataDirectory = FileSystem.AppDataDirectory;
            ProgressDialog dialog = new ProgressDialog(Context);
            dialog.SetTitle("Bitte warten");
            dialog.SetMessage("Aktualisierung der Tipps & Tricks läuft ...");
            dialog.SetCancelable(false);

            string url = "https://downloads.example/Appdownload/BooksOffline.txt";
            string _fullPathWhereToSave = AppDataDirectory + "/" + saveFilename;
           
            dialog.Show();
            if (VariablenPublic.WebUpdateP.Length < 1)
            {
                dialog.Dismiss();
            }

            dialog.Show();
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Die aktuelle Version der Tipps und Tricks Datenbank, wird herunter geladen");
            }
            try
            {
                var client = new System.Net.Http.HttpClient();
                var credentials = string.Format("{0}:{1}", "YOUR_USERNAME", "YOUR_PASSWORD");
                var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64);
                var result = await client.GetAsync(url);
                result.EnsureSuccessStatusCode();
                // Einfaches entfernen vor dem speichern der neuen
                if (File.Exists(_fullPathWhereToSave))
                    File.Delete(_fullPathWhereToSave);
                using (Stream contentStream = await result.Content.ReadAsStreamAsync(), // Get HttpContent stream
                    fileStream = new FileStream(_fullPathWhereToSave, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var totalRead = 0L;
                    var totalReads = 0L;
                    var buffer = new byte[8192];
                    var isMoreToRead = true;
                    do
                    {
                        var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        if (read == 0)
                        {
                            isMoreToRead = false;
                        }
                        else
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;
                            totalReads += 1;
                        }
                    } while (isMoreToRead);
                }
            }
            catch
            {
                dialog.SetMessage("fehlerhafter Download ...");
                await Task.Delay(5000);
                dialog.Dismiss();
            }
            dialog.Dismiss();
        }

        /// <summary>
        /// Tapping the QR code hides it and shows the two delete buttons; tbDelbtn_click reverses
        /// the swap.
        /// </summary>
        private void qrimg_click(object sender, EventArgs e)
        {
            qrimg.Visibility = ViewStates.Invisible;
            tbDelbtn.Visibility = ViewStates.Visible;
            tbDelbtnDB.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The bitmap is generated again on every press, so it encodes the current
        /// DeviceHardwareID.
        /// </summary>
        private void tbDelbtn_click(object sender, EventArgs e)
        {
            qrimg.SetImageBitmap(GetQRCode());
            qrimg.Visibility = ViewStates.Visible;
            tbDelbtn.Visibility = ViewStates.Invisible;
            tbDelbtnDB.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// The Detach and Attach commits rebuild this fragment's view. OnActivityCreated runs again and
        /// rewires handlers only if UserCall is still set.
        /// </summary>
        public async void SaveToggleOn(Android.Content.Context context)
        {
            utilitys Util = new utilitys();
            // The stored "1" is what SetToggle later reads to show the debug controls on the
            // rebuilt view.
            await Util.Vsaveset("DebugSwitch", "1");
            tDB.Visibility = ViewStates.Visible;
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Sie haben die Debug Funktion aktiviert. Beachten Sie, diese Funktion kann zusätzliches Datenvolumen benötigen und somit Kosten verursachen.");
            }
            DebugSwitch = true;
            var content = "Bei der Aktivierung der Debugfunktion kann es zu zusätzlichen Kosten bei ihrer Datenverbindung kommen. Die Anwendung wird mit aktivierter Debug Funktion etwas langsamer laufen und es kann zu erhöhtem Akku- Verbrauch kommen.";
            new AlertDialog.Builder(context).SetPositiveButton("OK", NoticeDialog_OK).SetMessage(content).SetTitle("Hinweis !").Show();
            // Attach reuses this same instance, so fields such as DebugSwitch and SpeachOn keep
            // their values, while the new view brings fresh controls that must be looked up again.
            FragmentManager.BeginTransaction().Detach(this).Commit();
            FragmentManager.BeginTransaction().Attach(this).Commit();
        }
        /// <summary>
        /// Turning debug off also stops sending the position and ID with alerts, both in storage
        /// and in the shared flags, before the view is rebuilt and rewired without the status lights.
        /// </summary>
        public async void SaveToggleOff()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("DebugSwitch", "0");
            await _util.Vsaveset("AlertSendPos", "0");
            await _util.Vsaveset("AlertSendID", "0");
            VariablenPublic.AlertSendPos = false;
            VariablenPublic.AlertSendID = false;
            // Hidden at once here; after the rebuild, SetToggle hides them again because of the
            // stored "0".
            tglbtn.Visibility = ViewStates.Gone;
            tDB.Visibility = ViewStates.Gone;
            txtclnt.Visibility = ViewStates.Gone;
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Sie haben die Debug Funktion deaktiviert.");
            }
            DebugSwitch = false;
            // Set before the commits so the rebuilt view passes the UserCall gate. Because
            // DebugSwitch is already false, that setup takes the branch that does not start the
            // timer.
            UserCall = true;
            FragmentManager.BeginTransaction().Detach(this).Commit();
            FragmentManager.BeginTransaction().Attach(this).Commit();
        }
 
        /// <summary>
        /// Turns on the GeoSearchMe option only when SMS and fine-location permissions allow it.
        /// Each SMS permission counts only when MainActivity reports the matching hardware: with
        /// HardwareSMSR false and HardwareSMSS true, a granted SendSms alone is enough. On success
        /// it stores and mirrors the alert flags, starts background services and registers the SMS
        /// receiver; otherwise the switch is unchecked.
        /// </summary>
        public async void SaveGToggleOn()
        {
            bool NoReceive = false;
            bool NoSend = false;
            utilitys Util = new utilitys();

            if (MainActivity.HardwareSMSR == true && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReceiveSms) != Android.Content.PM.Permission.Granted) 
            {
                NoReceive = true;
            }
            if (MainActivity.HardwareSMSS == true && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.SendSms) != Android.Content.PM.Permission.Granted) 
            {
                NoSend = true;
            }
            bool PermissionResult = false;
            if (NoReceive == false && NoSend == false)
            {
                PermissionResult = true;
            }
            // A missing SMS permission unchecks the switch at once, clears RSSView.MainSpeachOn
            // and shows a notice whose OK button (SMSPerOK_True) asks for the permissions. This
            // call does not wait for that answer and goes on to the location check.
            if (PermissionResult == false)
            {
                tglbtnSetting.Checked = false;
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                RSSView.MainSpeachOn = false;
                string notice = "\n \nDie Nutzung der Search & Rescue funktion, erfolgt aus Sicherheitsgründen über eine verschlüsselte SMS. Damit die Search & Rescue Funktion funktionieren kann, müssen daher bestimmte Brechtigungen vorhanden sein, die der App das Lesen von SMS- Nachrichten ermöglicht.";
                string noticeSpoken = "Die Nutzung der Search & Rescue funktion, erfolgt aus Sicherheitsgründen über eine verschlüsselte SMS. Damit die Search & Rescue Funktion funktionieren kann, müssen daher bestimmte Brechtigungen vorhanden sein, die der App das Lesen von SMS- Nachrichten ermöglicht.";
                // Without SMS receiving hardware the notice explains instead that the feature
                // works only in a restricted way.
                if (MainActivity.HardwareSMSR == false)
                {
                    notice = "\n \nDie Nutzung der Search & Rescue funktion wurde eingeschränkt. Somit können hilfesuchende zwar noch eine Alarm SMS senden, aber ggf. kann die helfende Person nicht die entsprechenden Maßnahmen zur Hilfe einleiten. Es besteht auch die Möglichkeit, dass die helfende Person auf den Alarm nicht aufmerksam wird.";
                    noticeSpoken = "Die Nutzung der Search & Rescue funktion wurde eingeschränkt. Somit können hilfesuchende zwar noch eine Alarm SMS senden, aber ggf. kann die helfende Person nicht die entsprechenden Maßnahmen zur Hilfe einleiten. Es besteht auch die Möglichkeit, dass die helfende Person auf den Alarm nicht aufmerksam wird.";
                }
                new AlertDialog.Builder(Activity).SetPositiveButton("OK", SMSPerOK_True).SetMessage(notice).SetTitle("Hinweis zu Berechtigungen").Show();
                if (SpeachOn == true)
                {
                    Speacher.Speak(Android.App.Application.Context, noticeSpoken);
                }
            }
            // Unlike setup, this check sets and stores AllowFineLocation in both outcomes, and it
            // clears Show_LocationNotice before showing the location notice.
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                await Util.Vsaveset("Show_LocationNotice", "0");
                UserNotice userNotice = new UserNotice();
                userNotice.DialogMessageLocation(Activity);
                await Util.Vsaveset("AllowFineLocation", "0");
                AllowFineLocation = false;
            }
            else
            {
                AllowFineLocation = true;
                await Util.Vsaveset("AllowFineLocation", "1"); 
            }
            // Both conditions are needed. "1" is stored for GeoSearchMe, AlertSendPos, AlertSendID
            // and LSUpdate, and the same values are mirrored in VariablenPublic before the label
            // shows the active state.
            if (PermissionResult == true && AllowFineLocation == true)
            {
                await Util.Vsaveset("GeoSearchMe", "1");
                await _util.Vsaveset("AlertSendPos", "1");
                await _util.Vsaveset("AlertSendID", "1");
                VariablenPublic.AlertSendPos = true;
                VariablenPublic.AlertSendID = true;
                VariablenPublic.GeoSearchMe = "1";
                await Util.Vsaveset("LSUpdate", "1");
                MainActivity.Csetting = true;
                textView5.SetTextColor(Color.Black);
                textView5.Text = "Mich finden";

                try
                {
                    // A MainActivity object is created here only to call BackgroundServiceSwitcher
                    // with this fragment's Context. Any exception is ignored, so receiver
                    // registration still runs.
                    MainActivity _main = new MainActivity();
                    _main.BackgroundServiceSwitcher(Context, true);
                }
                catch { }
                try
                {

                    // Any earlier registration is removed first so that receivers do not stack.
                    // The one receiver is kept for every instance; when it is not registered with
                    // this activity, the unregister call throws, and the throw is ignored.
                    receiver ??= new SMSBroadcastReceiver();
                    try
                    {
                        Activity.UnregisterReceiver(receiver);
                    }
                    catch { }
                    Activity.RegisterReceiver(receiver, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
                }
                catch { }
                if (SpeachOn == true)
                {
                    TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                    Speacher.Speak(Context, "Sie können jetzt im Menü Position, zusätzliche Einstellungen durchführen.");
                }
            }
            else
            {
                tglbtnSetting.Checked = false;
                if (SpeachOn == true)
                {
                    TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                    Speacher.Speak(Context, "Funktion kann nicht aktviert werden, Sie haben der App die entsprechenden Berechtigungen nicht gegeben.");
                }
            }
            // Shown after either outcome. A German text is used when DeviceLanguage contains "de"
            // or "DE", and English otherwise; any exception while building the dialog is ignored.
            try
            {
                string content = "";
                string title = "";
                if (MainActivity.DeviceLanguage.Contains("de") || MainActivity.DeviceLanguage.Contains("DE"))
                {
                    content = "Neustart der App empfohlen, damit die Standortdienste im Hintergrund gestartet werden können.";
                    title = "Wichtiger Hinweis!";
                }
                else
                {
                    content = "We recommend restarting the app so that location services can start in the background.";
                    title = "ATTENTION !!!";
                }
                new AlertDialog.Builder(Context).SetPositiveButton("OK", NoticeDialog_OK).SetMessage(content).SetTitle(title).Show();
            }
            catch { }
        }
        /// <summary>
        /// OK handler of the permission notice. ReceiveSms (request code 39) is asked for only with
        /// receiving hardware, while SendSms (request code 33) is asked for whenever it is not
        /// granted. The requests are separate, so two system prompts can follow one another.
        /// </summary>
        private void SMSPerOK_True(object sender, DialogClickEventArgs e)
        {
            if (MainActivity.HardwareSMSR == true && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReceiveSms) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.ReceiveSms }, 39);
            }

            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.SendSms) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.SendSms }, 33);
            }
        }

        /// <summary>
        /// Turns GeoSearchMe off in storage and in VariablenPublic, stores "0" for LTMODE and
        /// CTMODE, flags LSUpdate and sets Csetting before showing a warning dialog in the device
        /// language.
        /// </summary>
        public async void SaveGToggleOff()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("GeoSearchMe", "0");
            VariablenPublic.GeoSearchMe = "0";
            await Util.Vsaveset("LTMODE", "0");
            await Util.Vsaveset("CTMODE", "0");
            await Util.Vsaveset("LSUpdate", "1");
            MainActivity.Csetting = true;
            try
            {
                string content = "";
                string title = "";
                if (MainActivity.DeviceLanguage.Contains("de") || MainActivity.DeviceLanguage.Contains("DE"))
                {
                    content = "Durch das deaktivieren dieser Funktion, können bei der Nutzung der Alarmfunktion, die Standortdaten fehlerhaft sein und der Alarmempfänger wird Sie nicht lokalisieren können. APP-NEUSTART EMPFOHLEN";
                    title = "Wichtiger Hinweis!";
                }
                else
                {
                    content = "By deactivating this function, the location data may be incorrect when using the alarm function and the alarm receiver will not be able to locate you. PLEASE RESTART YOUR APP";
                    title = "ATTENTION !!!";
                }
                new AlertDialog.Builder(Context).SetPositiveButton("OK", NoticeDialog_OK).SetMessage(content).SetTitle(title).Show();
            }
            catch { }
            try
            {
                // The location service is stopped first, then a 2000 ms wait passes before
                // background services are switched off. A failure shows a restart toast, wrapped
                // in its own try because the toast also needs Context.
                Intent _locationService = new Intent(Context, typeof(LocationUpdateService));
                Android.App.Application.Context.StopService(_locationService);
                await Task.Delay(2000);
                MainActivity _main = new MainActivity();
                _main.BackgroundServiceSwitcher(Context, false);
            }
            catch
            {
                try
                {
                    Toast.MakeText(Context, "Fehler beim Start Ihrer Einstellungen. Bitte App beenden und neu starten.", ToastLength.Long).Show();
                }
                catch { }
            }
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Vergewissenr Sie sich, dass Sie alle notwendigen Einstellungen für die SMS- Alarmierung durchgeführt haben.");
            }
        }

        /// <summary>
        /// Stores the TrackingOn choice and flags LSUpdate with "1"; like the other save methods,
        /// it also sets MainActivity.Csetting.
        /// </summary>
        public async void SaveTToggleOn()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("TrackingOn", "1");
            await Util.Vsaveset("LSUpdate", "1");
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Jetzt werden Ihre Bewegungen im Gerät gespeichert und können später über das Menü Position, abgerufen werden.");
            }
        }
        public async void SaveTToggleOff()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("TrackingOn", "0");
            await Util.Vsaveset("LSUpdate", "1");
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Sie haben die Tracking- Funktion, wieder deaktiviert");
            }
        }

        /// <summary>
        /// AutoRestart is mirrored in MainActivity.AutoRestart. textViewAS turns black when the
        /// option is on and red when it is off, the same colors SetToggle applies from storage.
        /// </summary>
        public async void SaveASToggleOn()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("AutoRestart", "1");
            MainActivity.AutoRestart = true;
            textViewAS.SetTextColor(Color.Black);
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Sie haben die Autostartfunktion aktiviert.");
            }
        }
        /// <summary>
        /// The passed context builds the dialog, while the fragment's own Context is used for
        /// speech. The warning is spoken when speech is on and is always shown in the dialog.
        /// </summary>
        public async void SaveASToggleOff(Android.Content.Context context)
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("AutoRestart", "0");
            MainActivity.AutoRestart = false;
            textViewAS.SetTextColor(Color.Red);
            MainActivity.Csetting = true;
            if (SpeachOn == true)
            {
                TextToSpeechImplementation Speacher = new TextToSpeechImplementation();
                Speacher.Speak(Context, "Sie haben die Autostart Option deaktiviert. Dadurch kann es zu Funktionsbeeinträchtigungen in der Anwendung kommen. Wir empfeheln daher, die Anwendung minimiert im Hintergrund weiter laufen zu lassen und diese Funktion nicht zu deaktivieren. Nähere Informationen entnehmen sie bitte dem Hilfebereich.");
            }
            var content = "Sie haben die Autostart Option deaktiviert. Dadurch kann es zu Funktionsbeeinträchtigungen in der Anwendung kommen. Grundfunktionen wie Push- und Toastbenachrichtigungen, können davon betroffen sein. Wenn ihr Gerät als Partnergerät bei einem anderen App- Anwender registriert ist, kann es auch hier zu Einschränkungen kommen.";
            content = content + "Wir empfeheln daher, die Anwendung minimiert im Hintergrund weiter laufen zu lassen und diese Funktion nicht zu deaktivieren. Nähere Informationen entnehmen sie bitte dem Hilfebereich.";
            new AlertDialog.Builder(context).SetPositiveButton("OK", NoticeDialog_OK).SetMessage(content).SetTitle("Hinweis !").Show();
        }

        /// <summary>
        /// Stores Rotate and mirrors it in MainActivity.Rotate; RotateOff below does the same with
        /// "0" and false.
        /// </summary>
        public async void RotateOn()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("Rotate", "1");
            MainActivity.Rotate = true;
            MainActivity.Csetting = true;
        }
        public async void RotateOff()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("Rotate", "0");
            MainActivity.Rotate = false;
            MainActivity.Csetting = true;
        }
        /// <summary>
        /// AutoUpdate is only stored and Csetting set; no static flag mirrors it.
        /// </summary>
        public async void SaveAUToggleOn()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("AutoUpdate", "1");
            MainActivity.Csetting = true;
        }
        public async void SaveAUToggleOff()
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("AutoUpdate", "0");
            MainActivity.Csetting = true;
        }
        /// <summary>
        /// Shared OK handler for notice dialogs; it is empty because pressing the button closes the
        /// dialog.
        /// </summary>
        private void NoticeDialog_OK(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Applies stored settings to the controls, testing each value with Contains("1"). Missing
        /// keys get their own defaults: SpeachOn is saved as "1", ButtonGUI and GeoSearchMe as "0",
        /// AutoRestart as "1" with its switch checked. Missing Rotate, AutoUpdate, DebugSwitch and
        /// radio keys leave the layout's state unchanged.
        /// </summary>
        public async void SetToggle()
        {
            utilitys Util = new utilitys();
            bool CheckInit = false;
            // Keeps reading DualSIM until it is non-null. Nothing after this loop runs until that
            // key has been stored.
            do
            {
                string DualSIM = await Util.Vretrieveset("DualSIM");
                if (DualSIM != null)
                {
                    CheckInit = true;
                }
            } while (CheckInit == false);
            string DebugStatus = await Util.Vretrieveset("DebugSwitch");
            string SRNummer = await Util.Vretrieveset("SRNummer");
            string SetGeo = await Util.Vretrieveset("GeoSearchMe");
            string TrackingOn = await Util.Vretrieveset("TrackingOn");
            string AutoRestart = await Util.Vretrieveset("AutoRestart");
            string AUStatus = await Util.Vretrieveset("AutoUpdate");
            string ARotate = await Util.Vretrieveset("Rotate");

            // Unlike setup, a stored value without "1" sets SpeachOn back to false here.
            string SSpeach = await Util.Vretrieveset("SpeachOn");
            if (SSpeach != null)
            {
                if (SSpeach.Contains("1"))
                {
                    SpeachOn = true;
                }
                else
                {
                    SpeachOn = false;
                }
            }
            else
            {
                await Util.Vsaveset("SpeachOn", "1");
                SpeachOn = true;
            }
            string SMS1Prevus = await _util.Vretrieveset("AlertSMS1");
            if (SMS1Prevus != null)
            {
                SMS1.Text = SMS1Prevus;
            }
            else
            {
                SMS1.Text = "";
            }
            string SetButtonGUI = await _util.Vretrieveset("ButtonGUI");
            if (SetButtonGUI != null)
            {
                if (SetButtonGUI.Contains("1"))
                {
                    ButtonGUI.Checked = true;
                }
                else
                {
                    ButtonGUI.Checked = false;
                }
            }
            else
            {
                ButtonGUI.Checked = false;
                await _util.Vsaveset("ButtonGUI", "0");
            }

            // AlertSMSText is overwritten with the fixed German alert text on every call, whatever
            // was stored before.
            await _util.Vsaveset("AlertSMSText", "Der Panik- Button wurde ausgelöst - Bitte kontaktieren sie den Absender.");
            if (SRNummer != null)
            {
                tDB.Text = SRNummer;
            }

            if (ARotate != null)
            {
                if (ARotate.Contains("1"))
                {
                    tglRotate.Checked = true;
                }
                else
                {
                    tglRotate.Checked = false;
                }
            }
            if (AUStatus != null)
            {
                if (AUStatus.Contains("1"))
                {
                    AutoUpdate.Checked = true;
                }
                else
                {
                    AutoUpdate.Checked = false;
                }
            }
            // The debug controls are shown only for a stored "1". Gone removes them from the
            // layout, so they leave no empty space.
            if (DebugStatus != null)
            {
                if (DebugStatus.Contains("1"))
                {
                    tglbtn.Checked = true;
                    tglbtn.Visibility = ViewStates.Visible;
                    tDB.Visibility = ViewStates.Visible;
                    txtclnt.Visibility = ViewStates.Visible;
                    DebugSwitch = true;
                }
                else
                {
                    tglbtn.Checked = false;
                    tglbtn.Visibility = ViewStates.Gone;
                    tDB.Visibility = ViewStates.Gone;
                    txtclnt.Visibility = ViewStates.Gone;
                    DebugSwitch = false;
                }
            }
            // With GeoSearchMe on, missing SMS permissions are requested right away (codes 39 and
            // 33, each only with the matching hardware). The label then turns red and reads
            // "(eingeschränkt)", but the switch is still shown as checked.
            if (SetGeo != null)
            {
                if (SetGeo.Contains("1"))
                {
                    bool NoReceive = false;
                    bool NoSend = false;

                    if (MainActivity.HardwareSMSR == true && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReceiveSms) != Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.ReceiveSms }, 39);
                        NoReceive = true;
                    }
                    if (MainActivity.HardwareSMSS == true && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.SendSms) != Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.SendSms }, 33);
                        NoSend = true;
                    }
                    if (NoReceive == false && NoSend == false)
                    {
                        textView5.Text = "Mich finden";
                    }
                    else
                    {
                        textView5.Text = "Mich finden (eingeschränkt)";
                        textView5.SetTextColor(Color.Red);
                    }

                    tglbtnSetting.Checked = true;
                }
                else
                {
                    tglbtnSetting.Checked = false;
                    await Util.Vsaveset("GeoSearchMe", "0");

                }
            }
            else
            {
                tglbtnSetting.Checked = false;
                await Util.Vsaveset("GeoSearchMe", "0");
            }
            // A missing AutoRestart key is treated as on and saved as "1"; in that case textViewAS
            // keeps its layout color.
            if (AutoRestart != null)
            {
                if (AutoRestart.Contains("1"))
                {
                    tglAS.Checked = true;
                    textViewAS.SetTextColor(Color.Black);
                }
                else
                {
                    tglAS.Checked = false;
                    textViewAS.SetTextColor(Color.Red);
                }
            }
            else
            {

                tglAS.Checked = true;
                await Util.Vsaveset("AutoRestart", "1");
            }
            // A stored "1" checks the radio button and sets its tgl* field. Any other value only
            // unchecks the button and leaves the field as it was, which is false on a new
            // instance.
            string SetLCS = await Util.Vretrieveset("LCS");
            string SetSS = await Util.Vretrieveset("SS");
            string SetSJ = await Util.Vretrieveset("SJ");
            string SetSBS = await Util.Vretrieveset("SBS");
            string SetBTF = await Util.Vretrieveset("BTF");

            if (SetLCS != null)
            {
                if (SetLCS.Contains("1"))
                {
                    LCS.Checked = true;
                    tglLCS = true;
                }
                else 
                {
                     LCS.Checked = false;
                }
            }
            if (SetSS != null)
            {
                if (SetSS.Contains("1"))
                {
                    SS.Checked = true;
                    tglSS = true;
                }
                else
                {
                    SS.Checked = false;
                }
            }
            if (SetSJ != null)
            {
                if (SetSJ.Contains("1"))
                {
                    SJ.Checked = true;
                    tglSJ = true;
                }
                else
                {
                    SJ.Checked = false;
                }
            }
            if (SetSBS != null)
            {
                if (SetSBS.Contains("1"))
                {
                    SBS.Checked = true;
                    tglSBS = true;
                }
                else
                {
                    SBS.Checked = false;
                }
            }
            if (SetBTF != null)
            {
                if (SetBTF.Contains("1"))
                {
                    BTF.Checked = true;
                    tglBTF = true;
                }
                else
                {
                    BTF.Checked = false;
                }
            }
        }

        /// <summary>
        /// Stores each change of tDB as SRNummer, including text that SetToggle puts in from
        /// storage.
        /// </summary>
        public async void TextBoxChange(object sender, Android.Text.TextChangedEventArgs e)
        {
            utilitys Util = new utilitys();
            await Util.Vsaveset("SRNummer", tDB.Text);
        }
        /// <summary>
        /// Encodes VariablenPublic.DeviceHardwareID as a 600 by 600 QR bitmap with ZXing.
        /// </summary>
        Bitmap GetQRCode()
        {

            var writer = new ZXing.Android.BarcodeWriter();
            writer.Format = ZXing.BarcodeFormat.QR_CODE;
            writer.Options = new EncodingOptions
            {
                Height = 600,
                Width = 600,
            };
            return writer.Write(VariablenPublic.DeviceHardwareID);
        }
        /// <summary>
        /// SettingRefresh is async void and not awaited, so its saves continue after OnDestroy has
        /// returned.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            SettingRefresh();
        }


        /// <summary>
        /// Stores "1" for six *Update keys, each awaited in turn. The local utilitys hides the
        /// _util field inside this method.
        /// </summary>
        public async void SettingRefresh()
        {
            utilitys _util = new utilitys();
            await _util.Vsaveset("SJUpdate", "1");
            await _util.Vsaveset("GFUpdate", "1");
            await _util.Vsaveset("RSUpdate", "1");
            await _util.Vsaveset("SSUpdate", "1");
            await _util.Vsaveset("SBUpdate", "1");
            await _util.Vsaveset("LSUpdate", "1");
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        /// <summary>
        /// Only with debug on is the shared timer rescheduled, to a 5000 ms first call and a 10000
        /// ms period. A null Stimer throws NullReferenceException, and that and any other exception
        /// are ignored.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (DebugSwitch == true)
            {
                try
                {
                    VariablenPublic.Stimer.Change(5000, 10000);
                }
                catch (System.NullReferenceException)
                {
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes the shared timer; exceptions from a null or already disposed timer are ignored.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            try
            {
                VariablenPublic.Stimer.Change(0, 0);
                VariablenPublic.Stimer.Dispose();
            }
            catch
            {
            }
        }
        /// <summary>
        /// The timer is also disposed here, so it is released whenever the fragment leaves the
        /// foreground.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            try
            {
                VariablenPublic.Stimer.Change(0, 0);
                VariablenPublic.Stimer.Dispose();
            }
            catch (System.NullReferenceException)
            {
            }
            catch
            {
            }
        }

    }

}
