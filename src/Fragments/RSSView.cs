using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Net;
using AndroidX.Fragment.App;
using System.Collections.Generic;
using Android.Util;
using Java.Net;
using Android.Graphics;
using AlvaVel.Common;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using AlvaVel.Helpers;
using AndroidX.SwipeRefreshLayout.Widget;
using Xamarin.Essentials;
using Android.Gms.Ads;
using BaseAdapter = Android.Widget.BaseAdapter;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using SQLite;

namespace AlvaVel.Fragments
{
    /// <summary>
    /// Fragment that owns the article grid, the topic spinner, the status icon and the swipe
    /// container. The instance fields below belong to one view, while the v_ statics behind the
    /// public properties are shared by all instances and can be set through those properties.
    /// </summary>
    public class RSSView : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Backing field of isOnline. OnActivityCreated sets it from the current network access,
        /// and Connectivity_ConnectivityChanged keeps it current; only full internet access counts
        /// as online.
        /// </summary>
        static bool v_isOnline = false;

        /// <summary>
        /// Backing field of OnBackPressed. While it is true, UpdateViewSwipe returns at once and
        /// the startup refresh is skipped; OnDetach sets it back to false.
        /// </summary>
        static bool v_OnBackPressed = false;

        /// <summary>
        /// Backing field of SpeachOn, set from the stored SpeachOn setting. A stored value without
        /// "1" leaves it unchanged rather than clearing it.
        /// </summary>
        static bool v_SpeachOn = false;

        /// <summary>
        /// Backing field of MainSpeachOn. It starts true and, together with SpeachOn, gates the
        /// headline announcement at the end of OnActivityCreated.
        /// </summary>
        static bool v_MainSpeachOn = true;

        /// <summary>
        /// Backing field of UserCall. OnActivityCreated returns early unless it is true and then
        /// resets it to false, so setup runs once for each time the flag is set.
        /// </summary>
        static bool v_UserCall = false;


        GridView gridview;
        WebPageToastExpress webPageToast;
        Spinner topicSpinner;
        Bitmap myBitmap;

        ProgressBar progressbar;
        ImageView imageStatus;
        SwipeRefreshLayout swipeContainer;

        private Bundle _saveState;
        public const string TAG = "RSSViewFragmentArtikel";
        /// <summary>
        /// Saved and restored under the key current_choice.
        /// </summary>
        private double _currentCheckPosition;
        AlertDialog dialog;
        AlertDialog ProcessD;
        AlertDialog.Builder dialogBuilder;

        /// <summary>
        /// GridViewSCount and GridViewScroll drive the idle-scroll refresh in
        /// gridview_scrollStateChanged.
        /// </summary>
        int GridViewSCount;
        bool GridViewScroll;
        /// <summary>
        /// True while UpdateViewSwipe or UpdateView runs. Every refresh trigger checks it so that a
        /// second download does not start on top of the first.
        /// </summary>
        bool UpdateLock;
        /// <summary>
        /// False until the first setup of this instance finishes; the auto-update condition treats
        /// the first run differently from later ones.
        /// </summary>
        bool firstload;
        /// <summary>
        /// SpinnerUpdate asks for a refresh even when AutoUpdate is off; the broker setting or a
        /// spoken topic choice sets it, and a refresh clears it. SpinnerChange records that a topic
        /// other than position 0 was chosen, so that picking position 0 again also reloads.
        /// </summary>
        bool SpinnerUpdate;
        bool SpinnerChange;

        /// <summary>
        /// RSSOutput holds live feed items shown by GridAdapter, and RSSOutputDB holds cached rows
        /// shown by GridAdapterOff. gridview_click picks its list by looking at RSSOutputDB, so the
        /// chosen list must match what the grid is showing.
        /// </summary>
        List<FeedItem> RSSOutput;
        List<RSSOfflineDB> RSSOutputDB;

        public static bool isOnline { get => v_isOnline; set => v_isOnline = value; }
        public static bool OnBackPressed { get => v_OnBackPressed; set => v_OnBackPressed = value; }
        public static bool SpeachOn { get => v_SpeachOn; set => v_SpeachOn = value; }
        public static bool MainSpeachOn { get => v_MainSpeachOn; set => v_MainSpeachOn = value; }
        public static bool UserCall { get => v_UserCall; set => v_UserCall = value; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


        /// <summary>
        /// Stores the check position and the saved bundle so that OnActivityCreated can restore
        /// them on a run with saved state.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
            outState.PutDouble("current_choice", _currentCheckPosition);
            outState.PutBundle("RSSFragment", _saveState);
        }

        /// <summary>
        /// Makes the grid visible again after FromClick or OnDestroy hid it; the null check covers
        /// a resume where setup never found the grid.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                if (gridview != null)
                {
                    gridview.Visibility = ViewStates.Visible;
                }
            }
            catch
            {

            }


        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

        }


        /// <summary>
        /// Creates the fragment with an empty Arguments bundle; setup still depends on UserCall
        /// being set before the activity is created.
        /// </summary>
        public static RSSView NewInstance()
        {
            return new RSSView { Arguments = new Bundle() };
        }

        /// <summary>
        /// Inflates the layout with a null root, so the parent's layout parameters are not applied
        /// to its root view. If inflation throws, null is returned, and the view lookups in
        /// OnActivityCreated then fall into their catch.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                return inflater.Inflate(Resource.Layout.RSSView, null);
            }
            catch
            {
                return null;
            }

        }


        /// <summary>
        /// Removes the connectivity handler added in OnActivityCreated. Hiding the grid is wrapped
        /// in a try because gridview is null when setup never ran.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            try
            {
                gridview.Visibility = ViewStates.Invisible;
            }
            catch
            {

            }

        }


        /// <summary>
        /// Clears the static OnBackPressed flag so that the next attached instance can refresh
        /// again.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            OnBackPressed = false;
        }

        /// <summary>
        /// Setup runs as async void, so the lifecycle call returns at the first await. Every later
        /// step resumes on the UI thread after the framework has moved on.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Skipped unless a caller set UserCall. Clearing it at once means a later recreation
            // of the fragment does nothing until the flag is set again.
            if (!UserCall) { return; }

            UserCall = false;


            // Restored only on runs that pass the UserCall check.
            if (savedInstanceState != null)
            {
                _currentCheckPosition = savedInstanceState.GetDouble("current_choice", 0);
                _saveState = savedInstanceState.GetBundle("RSSFragment");
            }

            // Gives async access to stored string settings through Vretrieveset and Vsaveset.
            utilitys _utility = new utilitys();

            bool FromBroker = false;

            // Settings are strings, and a value counts as on when it contains "1". A FromBroker
            // value of "1" switches WebURL to the same feed as spinner position 10 and requests a
            // refresh through SpinnerUpdate. It then writes "0" back, so the switch happens only
            // once.
            string brokerSetting = await _utility.Vretrieveset("FromBroker");
            if (brokerSetting != null)
            {
                if (brokerSetting.Contains("1")) { FromBroker = true; }
            }

            if (FromBroker)
            {
                VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/VHWB";
                SpinnerUpdate = true;
                FromBroker = false;
                await _utility.Vsaveset("FromBroker", "0");
            }
            else
            {
                SpinnerChange = false;
            }


            // A missing SpeachOn setting is written as "1", so speech is on by default.
            string speachSetting = await _utility.Vretrieveset("SpeachOn");

            if (speachSetting != null)
            {
                if (speachSetting.Contains("1")) { SpeachOn = true; }
            }
            else
            {
                await _utility.Vsaveset("SpeachOn", "1");
                SpeachOn = true;
            }

            // If any lookup throws, the catch builds a new RSSView, adds it to framepage, and
            // detaches and hides it in one transaction. That commit is allowed even after state
            // was saved. Any error there is ignored, and setup continues with the fields as they
            // are.
            try
            {
                gridview = View.FindViewById<GridView>(Resource.Id.RSSViewGrid);
                topicSpinner = View.FindViewById<Spinner>(Resource.Id.MainApp);
                progressbar = View.FindViewById<ProgressBar>(Resource.Id.progressbarartikel);
                imageStatus = View.FindViewById<ImageView>(Resource.Id.imageStatus);
                swipeContainer = View.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeContainer);
                imageStatus.SetImageResource(Resource.Drawable.idle);
                imageStatus.Visibility = ViewStates.Visible;
            }
            catch { try { AndroidX.Fragment.App.FragmentTransaction tx = FragmentManager.BeginTransaction(); RSSView frag = new RSSView(); tx.Remove(frag); tx.Add(Resource.Id.framepage, frag); tx.Detach(frag); tx.Hide(frag); tx.CommitAllowingStateLoss(); } catch { } };

            // The swipe colours and the swipe handler are set in separate try blocks, so a missing
            // container is only logged.
            try
            {
                swipeContainer.SetColorSchemeResources(global::Android.Resource.Color.HoloBlueLight, global::Android.Resource.Color.HoloBlueDark);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Info("RSSViewFragmentArtikelRSSVies Swipe Container: ", ex.ToString());
            }

            try
            {
                swipeContainer.Refresh += SwipeContainer_Refresh;
            }

            catch (Exception ex)
            {
                Android.Util.Log.Info("RSSViewFragmentArtikelRSSVies Swipe Container-Listner: ", ex.ToString());
            }



            // Recomputed on each setup. Only NetworkAccess.Internet counts, so a constrained or
            // local-only connection is treated as offline.
            isOnline = false;
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                isOnline = true;

            }

            // A new handler is subscribed on every run of this method that gets past the UserCall
            // check, and removed when the fragment is destroyed.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // When offline, a notice dialog is shown and, with speech on, the warning is also
            // spoken; the cache is still loaded below.
            if (!isOnline)
            {
                string offlineMessage = "Ihr Gerät ist zur Zeit nicht online. Daher werden unter Umständen nicht die aktuellsten Artikel angezeigt.";

                AlertDialog.Builder offlineDialogBuilder = new AlertDialog.Builder(Context);
                offlineDialogBuilder.SetPositiveButton("OK", OfflineDialog_OK);
                offlineDialogBuilder.SetMessage(offlineMessage);
                offlineDialogBuilder.SetTitle("Hinweis !");
                offlineDialogBuilder.Show();

                if (SpeachOn)
                {
                    TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                    textToSpeech.Speak(Context, "Ihr Gerät ist nicht mit dem Internet verbunden und können keine aktuellen Artikel angezeigt werden.");
                }
            }

            // The banner ad loads only when ads are enabled and the device is online; a missing ad
            // view is ignored.
            if (MainActivity.AdMobOn && isOnline)
            {

                try
                {

                    AdView mAdView = View.FindViewById<AdView>(Resource.Id.adView);
                    mAdView.Visibility = ViewStates.Visible;
                    AdRequest adRequest = new AdRequest.Builder().Build();
                    mAdView.LoadAd(adRequest);

                }
                catch { }
            }


            // The cache file is chosen from WebURL. The checks run in order without else, so the
            // last matching marker wins, and a URL that matches none of them uses RSSOfflineDB.db.
            // For example, a topic URL ending in /telrivio/zbJq matches nothing here and is read
            // from RSSOfflineDB.db, while UpdateViewSwipe writes that same URL to
            // TempRSSOfflineDB.db.
            string Filename = "RSSOfflineDB.db";




            if (VariablenPublic.WebURL.Contains("blog.news-portal"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.news-portal"))
            {
                Filename = "MRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("presse.news-portal"))
            {
                Filename = "PRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("hilfe.news-portal"))
            {
                Filename = "HRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }



            // The topic spinner is used only for URLs on the feed host checked here, and its
            // handler is added on every run that reaches this line.
            if (VariablenPublic.WebURL.Contains("feeds.feedburner"))
            {
                try { topicSpinner.ItemSelected += topicSpinner_ItemSelected; } catch { }

                if (Context != null)
                {
                    // Spinner entries come from the tpc_array resource, and their order has to
                    // match the position cases in topicSpinner_ItemSelected.
                    var list = ArrayAdapter.CreateFromResource(Context, Resource.Array.tpc_array, Android.Resource.Layout.SimpleSpinnerItem);
                    list.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    topicSpinner.Adapter = list;
                    topicSpinner.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                // For other URLs the spinner is hidden and its handler removed. The status icon is
                // resized to 70 by 70 pixels with a left margin of 50 and a top margin of 10.
                topicSpinner.ItemSelected -= topicSpinner_ItemSelected;
                topicSpinner.Visibility = ViewStates.Invisible;
                var statusParams = new LinearLayout.LayoutParams
                    (LinearLayout.LayoutParams.WrapContent,
                    LinearLayout.LayoutParams.WrapContent);
                statusParams.SetMargins(50, 10, 0, 0);
                statusParams.Height = 70;
                statusParams.Width = 70;
                imageStatus.LayoutParameters = statusParams;
            }

            // The app's private data folder. The string join used for File.Exists and Path.Combine
            // build the same file path here.
            var path = FileSystem.AppDataDirectory;

            // A missing file is created with the RSSOfflineDB table. Passing true as the second
            // argument stores DateTime values as ticks; every connection in this class does the
            // same, so PubDate reads back as it was written.
            if (!File.Exists(path + "/" + Filename))
            {
                SQLiteConnection Artikeldb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                Artikeldb.CreateTable<RSSOfflineDB>();
                Artikeldb.Close();
            }

            // Probe step: counting rows throws when the file is not a readable database or the
            // table is missing. The file is then deleted and recreated empty, so any cached
            // articles in it are lost, and the download branch below runs if the device is online.
            try
            {
                SQLiteConnection Artikeldb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                Artikeldb.Table<RSSOfflineDB>().Count();
                Artikeldb.Close();
            }
            catch
            {
                File.Delete(path + "/" + Filename);
                SQLiteConnection Artikeldb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);
                Artikeldb.CreateTable<RSSOfflineDB>();
                Artikeldb.Close();
            }

            // With a non-empty cache, all rows are loaded and shown as they are, with no network
            // access. With an empty cache, a first download runs only when online; offline,
            // RSSOutputDB stays as it was.
            SQLiteConnection RSSdb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);

            if (RSSdb.Table<RSSOfflineDB>().Count() > 0)
            {
                RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");

            }
            else
            {
                // The dialog cannot be cancelled, so the user waits for the whole download,
                // including one image request per item.
                if (isOnline)
                {
                    progressbar.Visibility = ViewStates.Visible;
                    AlertDialog.Builder PdialogBuilder = new AlertDialog.Builder(Context);
                    PdialogBuilder.SetTitle("Bitte warten");
                    PdialogBuilder.SetMessage("lade aktuelle Nachrichten ...");
                    PdialogBuilder.SetCancelable(false);
                    dialog = PdialogBuilder.Create();
                    dialog.Show();

                    // The one-second await returns control to the UI loop so the dialog and
                    // progress bar can be drawn. The feed download and image downloads then run
                    // synchronously on this thread.
                    await Task.Delay(1000);

                    RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);

                    // Each item is stored with its picture as PNG bytes. Items whose Content
                    // contains either marker string are skipped; for example, with five items of
                    // which two carry a marker, three rows are inserted.
                    foreach (FeedItem item in RSSOutput)
                    {
                        bool insert = true;
                        // Content is matched case-sensitively against the marker with its h1 tags
                        // and against the mprestriction marker without an ids attribute;
                        // UpdateViewSwipe checks different variants of both.
                        if (item.Content.Contains("<h1>Artikel weiterlesen ... nur für Abonnementen ...</h1>") || item.Content.Contains("{mprestriction \"*\"}"))
                        {
                            insert = false;
                        }
                        else
                        {
                            insert = true;
                        }

                        Bitmap bit;

                        Bitmap bitmap = GetImageBitmapFromUrl(item.PictureLink);

                        // As in the refresh methods, Image is stored as null when the placeholder
                        // download fails too, and GridAdapterOff shows the app icon.
                        if (bitmap != null) { bit = bitmap; }
                        else
                        {
                            string PictureURL = "https://www.news-portal.example/images/NoPicture.png";
                            bit = GetImageBitmapFromUrl(PictureURL);
                        }

                        byte[] imageData = null;

                        if (bit != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                // PNG is lossless, so the quality argument of 0 is ignored and the
                                // bytes hold the full image.
                                bit.Compress(Bitmap.CompressFormat.Png, 0, ms);
                                imageData = ms.ToArray();
                            }
                        }

                        RSSOfflineDB offlineItem = new RSSOfflineDB
                        {
                            Title = item.Title,
                            Link = item.Link,
                            PictureLink = item.PictureLink,
                            Image = imageData,
                            PubDate = item.PubDate,
                            Creator = item.Creator,
                            Category = item.Category,
                            Description = item.Description,
                            Content = item.Content
                        };

                        if (insert)
                        {
                            RSSdb.Insert(offlineItem);
                        }

                    }

                    // Read back from the table so that RSSOutputDB carries the Id values assigned
                    // on insert. There is no ORDER BY, so the order is the one SQLite returns.
                    RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");

                    if (RSSOutputDB != null)
                    {
                        if (RSSOutputDB.Count > 0)
                        {
                            gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                        }
                    }

                    RSSdb.Close();

                    progressbar.Visibility = ViewStates.Invisible;
                    dialog.Dismiss();

                }
            }
            RSSdb.Close();


            // Binds the grid for the result of the steps above. With rows present, the cached view
            // is shown. With an empty list, for example when every downloaded item carried a
            // marker, the feed is fetched live when online and shown through GridAdapter,
            // including those items. When RSSOutputDB is null, as when offline with an empty cache
            // on a fresh instance, no adapter is set.
            if (RSSOutputDB != null)
            {
                if (RSSOutputDB.Count > 0)
                {
                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);


                }
                else
                {
                    if (isOnline)
                    {
                        // The live result goes through GridAdapter while RSSOutputDB stays empty,
                        // so taps read RSSOutput.
                        RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                        if (RSSOutput != null)
                        {
                            if (RSSOutput.Count > 0)
                            {
                                gridview.Adapter = new GridAdapter(Context, RSSOutput);


                            }
                        }
                    }
                }
            }

            // Auto-update gate. On an instance's first run firstload is false, so the right side
            // holds whenever the file name contains RSSOffline. That is true for RSSOfflineDB.db
            // and the BRSS, MRSS, PRSS and HRSS files, but not for UNBSOfflineDB.db. On later runs
            // the left side needs UpdateLock false and MainActivity.InitializeApp true.
            if ((UpdateLock == false && MainActivity.InitializeApp && firstload) || (firstload == false && Filename.Contains("RSSOffline")))
            {
                // A missing AutoUpdate setting skips the rest of the block and leaves the status
                // icon as it was.
                string autoUpdate = await _utility.Vretrieveset("AutoUpdate");

                imageStatus.Visibility = ViewStates.Visible;

                if (autoUpdate != null)
                {
                    // The icon shows pending when auto-update is on and back was not pressed;
                    // otherwise it shows paused and swipe refresh is turned off.
                    if (autoUpdate.Contains("1") && OnBackPressed == false)
                    {
                        imageStatus.SetImageResource(Resource.Drawable.pending);
                    }

                    else
                    {
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                        swipeContainer.Refreshing = false;
                        swipeContainer.Enabled = false;

                    }

                    // A refresh runs for an AutoUpdate value of "1" or a pending SpinnerUpdate,
                    // but never while OnBackPressed is set.
                    if (autoUpdate.Contains("1") || SpinnerUpdate == true)
                    {

                        if (OnBackPressed == false)
                        {
                            // Posting sets the refresh indicator from the view's message queue,
                            // and the 500 ms await gives it time to appear before the download
                            // starts.
                            swipeContainer.Post(() => { swipeContainer.Refreshing = true; });
                            await Task.Delay(500);



                            imageStatus.SetImageResource(Resource.Drawable.active);
                            // UpdateViewSwipe touches only the database and fields, so it can run
                            // on a worker thread; the grid is rebound after the await, back on the
                            // UI thread. UpdateLock is checked again inside, so a refresh started
                            // in the meantime is not run twice.
                            await Task.Run(async () => { if (UpdateLock == false) { await UpdateViewSwipe(); } });

                            // Rebinding uses whatever RSSOutputDB now holds. If the fetch returned
                            // nothing, that is the previous list.
                            if (RSSOutputDB != null)
                            {
                                if (RSSOutputDB.Count > 0)
                                {
                                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                                }
                            }
                            imageStatus.SetImageResource(Resource.Drawable.pending);
                            await Task.Delay(500);
                            // Clearing SpinnerUpdate makes the refresh request one-shot.
                            SpinnerUpdate = false;
                            swipeContainer.Refreshing = false;
                            swipeContainer.Enabled = false;
                        }
                    }

                }
            }

            // Marks the first setup as done, which switches the auto-update gate to its later-run
            // form.
            firstload = true;

            // The grid handlers are added on each setup run of this instance.
            gridview.ItemClick += gridview_click;
            gridview.Scroll += gridview_scroll;
            gridview.ScrollStateChanged += gridview_scrollStateChanged;

            // Headlines are spoken only when both speech flags are on. The three-second wait lets
            // the intro phrase finish before the first title.
            if (SpeachOn == true && MainSpeachOn == true)
            {
                if (RSSOutput != null || RSSOutputDB != null)
                {
                    TextToSpeechImplementation speech = new TextToSpeechImplementation();

                    if (RSSOutput != null)
                    {
                        if (RSSOutput.Count > 0)
                        {
                            speech.Speak(Context, "Unsere neusten Artikel");
                            await Task.Delay(3000);
                            int i = 0;
                            int j;
                            string announcement;
                            // At most two headlines are read aloud, titles 0 and 1, announced as
                            // "Artikel 1" and "Artikel 2" five seconds apart. Only RSSOutput is
                            // read, so a screen filled from the cache announces nothing here.
                            do
                            {
                                j = i + 1;
                                announcement = "Artikel " + j.ToString() + " : ";
                                speech.Speak(Context, announcement + RSSOutput[i].Title);
                                await Task.Delay(5000);
                                i = i + 1;
                            }
                            while (i < 2 && i < RSSOutput.Count);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Handler for the swipe gesture. It runs the same refresh steps as the startup path but
        /// has no OnBackPressed check of its own; UpdateViewSwipe makes that check by returning
        /// false.
        /// </summary>
        private async void SwipeContainer_Refresh(object sender, System.EventArgs e)
        {
            await Task.Delay(500);

            imageStatus.SetImageResource(Resource.Drawable.active);
            await Task.Run(async () => { if (UpdateLock == false) { await UpdateViewSwipe(); } });

            // The grid is rebound from RSSOutputDB even when UpdateLock was held and no download
            // ran, in which case the current rows are shown again.
            if (RSSOutputDB != null)
            {
                if (RSSOutputDB.Count > 0)
                {

                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                }
            }

            // The status icon returns to pending, then a half-second pause runs before the
            // indicator stops.
            imageStatus.SetImageResource(Resource.Drawable.pending);
            await Task.Delay(500);

            (sender as SwipeRefreshLayout).Refreshing = false;
            // The swipe gesture is disabled after every refresh. The only place that turns it back
            // on is gridview_scrollStateChanged, after a scroll comes to rest.
            swipeContainer.Enabled = false;
        }


        /// <summary>
        /// The OK button only closes the offline notice; no other work is attached to it.
        /// </summary>
        private async void OfflineDialog_OK(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Any scroll callback marks the grid as scrolled, which stops the next idle state from
        /// counting as a refresh trigger.
        /// </summary>
        private void gridview_scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            GridViewScroll = true;
        }

        /// <summary>
        /// Refresh on idle: the grid must settle into Idle with no Scroll event since the previous
        /// idle state, the device must be online and no update may be running. Swipe refresh is
        /// then enabled, the indicator shown and UpdateViewSwipe run, after which swipe is turned
        /// off again.
        /// </summary>
        private async void gridview_scrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs args)
        {

            // The scroll state is compared by its name, so only the Idle state matches.
            var StateNow = args.ScrollState.ToString();

            if (StateNow.Contains("Idle"))
            {
                if (GridViewScroll == false)
                {

                    // GridViewSCount starts at 0 and is set back to 0 after each pass, so here it
                    // goes from 0 to 1 and the check below passes.
                    GridViewSCount++;
                    if (GridViewSCount > 0)
                    {
                        if (UpdateLock == false && isOnline == true)
                        {
                            swipeContainer.Enabled = true;

                            swipeContainer.Post(() => { swipeContainer.Refreshing = true; });
                            await Task.Delay(500);

                            imageStatus.SetImageResource(Resource.Drawable.active);
                            await Task.Run(async () => { if (UpdateLock == false) { await UpdateViewSwipe(); } });

                            if (RSSOutputDB != null)
                            {
                                if (RSSOutputDB.Count > 0)
                                {
                                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                                }
                            }
                            imageStatus.SetImageResource(Resource.Drawable.pending);
                            await Task.Delay(500);
                            SpinnerUpdate = false;
                            swipeContainer.Refreshing = false;
                            swipeContainer.Enabled = false;
                        }
                        GridViewSCount = 0;
                    }

                }
            }
            // Reaching Idle always clears GridViewScroll, so the next idle state is judged only on
            // new scroll events.
            if (StateNow.Contains("Idle"))
            {
                GridViewScroll = false;
            }

        }

        /// <summary>
        /// Replaces the cached rows for the current WebURL with a fresh download and reloads
        /// RSSOutputDB. It touches no views, which lets callers run it through Task.Run. It returns
        /// false only when OnBackPressed is set, and true otherwise.
        /// </summary>
        public async Task<bool> UpdateViewSwipe()
        {
            if (OnBackPressed == true) { return false; }

            // Set before any work, so triggers that check it during the download do not start
            // another one.
            UpdateLock = true;
            await Task.Delay(1);
            // The file choice here differs from OnActivityCreated and UpdateView. Unmatched URLs
            // go to TempRSSOfflineDB.db, a URL containing "/TelriVio/tpxS" goes to RSSOfflineDB.db,
            // and "/TelriVio/VHWB" goes to KRSSOfflineDB.db. The Contains checks are case-sensitive,
            // so "/TelriVio/" and "/telrivio/" are different markers.
            string Filename = "TempRSSOfflineDB.db";

            if (VariablenPublic.WebURL.Contains("/TelriVio/tpxS"))
            {
                Filename = "RSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("/TelriVio/VHWB"))
            {
                Filename = "KRSSOfflineDB.db";
            }

            if (VariablenPublic.WebURL.Contains("blog.news-portal"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.news-portal"))
            {
                Filename = "MRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("presse.news-portal"))
            {
                Filename = "PRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("hilfe.news-portal"))
            {
                Filename = "HRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }

            // A table is created only for a new file; an existing file is opened as it is.
            var path = FileSystem.AppDataDirectory;

            var fileExist = System.IO.File.Exists(path + "/" + Filename);


            SQLiteConnection RSSdb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);

            if (!fileExist)
            {
                RSSdb.CreateTable<RSSOfflineDB>();
            }

            // Only a non-empty fetch changes the cache. A null or empty result leaves the old rows
            // and the old RSSOutputDB in place, so a failed download keeps the offline view.
            List<FeedItem> RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
            if (RSSOutput != null)
            {
                if (RSSOutput.Count > 0)
                {
                    // All rows are deleted before the new items are inserted, so the cache holds
                    // only the latest fetch, minus any skipped items.
                    RSSdb.DeleteAll<RSSOfflineDB>();

                    foreach (FeedItem item in RSSOutput)
                    {
                        bool insert = true;
                        // This variant matches the marker text without its h1 tags, so it also
                        // finds the phrase inside other markup. It also matches the mprestriction
                        // marker that carries ids="*".
                        if (item.Content.Contains("Artikel weiterlesen ... nur für Abonnementen ...") || item.Content.Contains("{mprestriction ids=\"*\"}"))
                        {
                            insert = false;
                        }
                        else
                        {
                            insert = true;
                        }

                        Bitmap bitmap = GetImageBitmapFromUrl(item.PictureLink);


                        byte[] imageAsBytes;

                        // Same fallback as the first download: the placeholder image first, then
                        // null bytes.
                        if (bitmap == null)
                        {
                            string PictureURL = "https://www.news-portal.example/images/NoPicture.png";
                            bitmap = GetImageBitmapFromUrl(PictureURL);
                        }

                        if (bitmap != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                bitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
                                imageAsBytes = ms.ToArray();
                            }

                        }
                        else
                        {
                            imageAsBytes = null;

                        }

                        RSSOfflineDB offlineItem = new RSSOfflineDB
                        {
                            Title = item.Title,
                            Link = item.Link,
                            PictureLink = item.PictureLink,
                            Image = imageAsBytes,
                            PubDate = item.PubDate,
                            Creator = item.Creator,
                            Category = item.Category,
                            Description = item.Description,
                            Content = item.Content,
                        };

                        if (insert)
                        {
                            RSSdb.Insert(offlineItem);
                        }
                    }

                    // When called through Task.Run, this assignment happens on a worker thread;
                    // callers read RSSOutputDB only after awaiting this method.
                    RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");



                }

            }

            RSSdb.Close();

            UpdateLock = false;

            return true;


        }

        /// <summary>
        /// UI-thread variant of UpdateViewSwipe. It sets the status icon, progress bar and grid
        /// adapter itself, so it must run on the UI thread.
        /// </summary>
        public async Task<bool> UpdateView()
        {
            imageStatus.SetImageResource(Resource.Drawable.active);

            UpdateLock = true;

            progressbar.Visibility = ViewStates.Visible;
            await Task.Delay(1);
            // The file choice matches OnActivityCreated: unmatched URLs use RSSOfflineDB.db.
            string Filename = "RSSOfflineDB.db";

            if (VariablenPublic.WebURL.Contains("blog.news-portal"))
            {
                Filename = "BRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("medien.news-portal"))
            {
                Filename = "MRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("presse.news-portal"))
            {
                Filename = "PRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("hilfe.news-portal"))
            {
                Filename = "HRSSOfflineDB.db";
            }
            if (VariablenPublic.WebURL.Contains("/telrivio/vnZt"))
            {
                Filename = "UNBSOfflineDB.db";
            }

            var path = FileSystem.AppDataDirectory;

            var fileExist = System.IO.File.Exists(path + "/" + Filename);

            SQLiteConnection RSSdb = new SQLiteConnection(System.IO.Path.Combine(path, Filename), true);

            // As in UpdateViewSwipe, a null or empty fetch leaves the cache and the grid
            // unchanged.
            List<FeedItem> RSSOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
            if (RSSOutput != null)
            {
                if (RSSOutput.Count > 0)
                {
                    RSSdb.DeleteAll<RSSOfflineDB>();

                    foreach (FeedItem item in RSSOutput)
                    {
                        bool insert = true;
                        // Uses the same marker strings as the first download in OnActivityCreated.
                        if (item.Content.Contains("<h1>Artikel weiterlesen ... nur für Abonnementen ...</h1>") || item.Content.Contains("{mprestriction \"*\"}"))
                        {
                            insert = false;
                        }
                        else
                        {
                            insert = true;
                        }


                        Bitmap bitmap = GetImageBitmapFromUrl(item.PictureLink);


                        byte[] imageAsBytes;

                        if (bitmap == null)
                        {
                            string PictureURL = "https://www.news-portal.example/images/NoPicture.png";
                            bitmap = GetImageBitmapFromUrl(PictureURL);
                        }

                        if (bitmap != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                bitmap.Compress(Bitmap.CompressFormat.Png, 0, ms);
                                imageAsBytes = ms.ToArray();
                            }

                        }
                        else
                        {
                            imageAsBytes = null;
                        }

                        RSSOfflineDB offlineItem = new RSSOfflineDB
                        {
                            Title = item.Title,
                            Link = item.Link,
                            PictureLink = item.PictureLink,
                            Image = imageAsBytes,
                            PubDate = item.PubDate,
                            Creator = item.Creator,
                            Category = item.Category,
                            Description = item.Description,
                            Content = item.Content,
                        };

                        if (insert)
                        {
                            RSSdb.Insert(offlineItem);
                        }

                    }

                    RSSOutputDB = RSSdb.Query<RSSOfflineDB>("select * from RSSOfflineDB");

                    if (RSSOutputDB != null)
                    {
                        if (RSSOutputDB.Count > 0)
                        {
                            // Unlike UpdateViewSwipe, this method binds the cached adapter itself.
                            gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                        }
                    }
                    progressbar.Visibility = ViewStates.Invisible;

                }

            }

            RSSdb.Close();

            UpdateLock = false;

            imageStatus.SetImageResource(Resource.Drawable.pending);

            return true;
        }

        /// <summary>
        /// Spinner handler: each position maps to one feed URL in VariablenPublic.WebURL. Positions
        /// 1 to 11 always reload, while position 0 reloads only when SpinnerChange shows that
        /// another topic was chosen before. A position outside 0 to 11 leaves the URL unchanged and
        /// does not reload.
        /// </summary>
        private async void topicSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

            // A null argument resets to the position-0 feed without loading anything.
            if (e == null)
            {

                VariablenPublic.WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";
                imageStatus.Visibility = ViewStates.Visible;
                return;
            }

            bool selector = false;

            switch (e.Position)
            {
                // Choosing position 0 after another topic finds SpinnerChange true, so it is
                // cleared and selector is set. Choosing it again with no topic in between finds
                // SpinnerChange false, and only the display step at the end runs.
                case 0:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";

                    // With speech on, the topic name is spoken and SpinnerUpdate is set for the
                    // refresh checks; without speech, SpinnerUpdate is not touched.
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Aktuelles");
                        SpinnerUpdate = true;
                        imageStatus.Visibility = ViewStates.Visible;
                    }
                    if (SpinnerChange == true)
                    {
                        SpinnerChange = false;
                        selector = true;
                    }
                    break;
                // Positions 1 to 11 share one pattern. Each sets the URL, marks SpinnerChange so a
                // later return to position 0 reloads, speaks the topic when speech is on, and
                // requests a reload.
                case 1:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/zbJq";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Allgemeines");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;
                    break;
                case 2:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/Qshd";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Politik");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 3:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/LMQf";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Recht");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 4:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/fYLH";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Steuern");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 5:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/zdBf";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Rente");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 6:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/Droc";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Pflege");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 7:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/ocje";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Pflegesachleistung");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;

                    break;
                case 8:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/Schwerbehinderung";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Schwerbehinderung");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;
                    break;
                case 9:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/gGig";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Ihre Geschichte");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;
                    break;
                case 10:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/VHWB";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: Kurznachrichten");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;
                    break;
                case 11:
                    VariablenPublic.WebURL = "https://feeds.feedburner.com/telrivio/vnZt";
                    SpinnerChange = true;
                    if (SpeachOn)
                    {
                        TextToSpeechImplementation textToSpeech = new TextToSpeechImplementation();
                        textToSpeech.Speak(Context, "Themenauswahl: UN-Behindertenrechtkonvention");
                        SpinnerUpdate = true;
                        imageStatus.SetImageResource(Resource.Drawable.paused);
                    }
                    selector = true;
                    break;

            }

            // Reload: a cancellable dialog and the progress bar stay up while the feed is fetched.
            // The one-second wait lets them draw first.
            if (selector == true)
            {


                imageStatus.SetImageResource(Resource.Drawable.active);
                progressbar.Visibility = ViewStates.Visible;
                AlertDialog.Builder PdialogBuilder = new AlertDialog.Builder(Context);
                PdialogBuilder.SetTitle("Bitte warten");
                PdialogBuilder.SetMessage("Rufe Inhalte ab ...");
                PdialogBuilder.SetCancelable(true);
                ProcessD = PdialogBuilder.Create();
                ProcessD.Show();


                await Task.Delay(1000);

                    // Only a non-empty result replaces RSSOutput and the adapter; otherwise the
                    // grid keeps its previous list.
                    List<FeedItem> FetchedOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                    if (FetchedOutput != null)
                    {
                        if (FetchedOutput.Count > 0)
                        {
                            RSSOutput = FetchedOutput;
                            gridview.Adapter = new GridAdapter(Context, RSSOutput);
                            // Emptying the cached list here makes gridview_click take its RSSOutput
                            // branch, because that branch is chosen by RSSOutputDB.Count being zero.
                            // Clearing the list only together with setting GridAdapter keeps tap
                            // positions aligned with what the grid shows.
                            RSSOutputDB?.Clear();
                        }
                    }



                ProcessD.Dismiss();
                progressbar.Visibility = ViewStates.Invisible;
                imageStatus.SetImageResource(Resource.Drawable.pending);

            }
            else
            {
                // Without a reload, any pending SpinnerUpdate is dropped.
                SpinnerUpdate = false;
            }

            // Display step. With selector false and cached rows present, the cache is shown; with
            // an empty cache, the feed is fetched live. With selector true the condition fails, so
            // the else branch fetches the feed again and rebinds GridAdapter. The same happens
            // when RSSOutputDB is null.
            if (RSSOutputDB != null && selector == false)
            {
                if (RSSOutputDB.Count > 0)
                {
                    gridview.Adapter = new GridAdapterOff(Context, RSSOutputDB);
                }
                else
                {

                    List<FeedItem> FetchedOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                    if (FetchedOutput != null)
                    {
                        if (FetchedOutput.Count > 0)
                        {
                            RSSOutput = FetchedOutput;
                            gridview.Adapter = new GridAdapter(Context, RSSOutput);
                        }
                    }
                }
            }
            else
            {
                List<FeedItem> FetchedOutput = FeedService.GetFeedItems(VariablenPublic.WebURL);
                if (FetchedOutput != null)
                {
                    if (FetchedOutput.Count > 0)
                    {
                        RSSOutput = FetchedOutput;
                        gridview.Adapter = new GridAdapter(Context, RSSOutput);
                    }
                }
            }

        }


        /// <summary>
        /// Opens the tapped article. If RSSOutputDB has rows, the cached list is used; if it is
        /// empty or null, RSSOutput is used. args.Position indexes that list directly, so its order
        /// must match what the adapter shows.
        /// </summary>
        void gridview_click(object sender, AdapterView.ItemClickEventArgs args)
        {

            Joomla joomla = new Joomla();

            if (RSSOutputDB != null)
            {
                if (RSSOutputDB.Count == 0)
                {

                    // The HTML content goes through the helper's cleanup call before it is stored
                    // for the viewer.
                    string htmlContent = RSSOutput[args.Position].Content;

                    webPageToast = new WebPageToastExpress();

                    VariablenPublic.ArtLink = RSSOutput[args.Position].Link;

                    var purgedHTML = joomla.RemoveJoomlaExtensions(htmlContent);

                    VariablenPublic.ArtImageURL = RSSOutput[args.Position].PictureLink;

                    VariablenPublic.ArtHeader = RSSOutput[args.Position].Title;

                    // If reading Creator fails, the author is set to an empty string and the tap
                    // still opens the article.
                    try
                    {
                        VariablenPublic.ArtAuthor = RSSOutput[args.Position].Creator;
                    }
                    catch(Exception ex)
                    {
                        VariablenPublic.ArtAuthor = "";
                    }
                    VariablenPublic.HttpContent = purgedHTML;
                }
                else
                {
                    string htmlContent = RSSOutputDB[args.Position].Content;

                    webPageToast = new WebPageToastExpress();

                    VariablenPublic.ArtLink = RSSOutputDB[args.Position].Link;

                    var purgedHTML = joomla.RemoveJoomlaExtensions(htmlContent);

                    VariablenPublic.ArtImageURL = RSSOutputDB[args.Position].PictureLink;

                    VariablenPublic.ArtHeader = RSSOutputDB[args.Position].Title;

                    try
                    {
                        VariablenPublic.ArtAuthor = RSSOutputDB[args.Position].Creator;
                    }
                    catch (Exception ex)
                    {
                        VariablenPublic.ArtAuthor = "";
                    }

                    VariablenPublic.HttpContent = purgedHTML;
                }
            }
            else
            {
                string htmlContent = RSSOutput[args.Position].Content;

                webPageToast = new WebPageToastExpress();

                VariablenPublic.ArtLink = RSSOutput[args.Position].Link;

                var purgedHTML = joomla.RemoveJoomlaExtensions(htmlContent);

                VariablenPublic.ArtImageURL = RSSOutput[args.Position].PictureLink;

                VariablenPublic.ArtHeader = RSSOutput[args.Position].Title;

                try
                {
                    VariablenPublic.ArtAuthor = RSSOutput[args.Position].Creator;
                }
                catch (Exception ex)
                {
                    VariablenPublic.ArtAuthor = "";
                }

                VariablenPublic.HttpContent = purgedHTML;
            }


            // The article travels through the static VariablenPublic fields set above. The intent
            // carries no extras, so those fields must be set before StartActivity.
            VariablenPublic.ArtShare = true;

            var intent = new Intent(Context, typeof(HTMLContentViewActivity));
            StartActivity(intent);



        }

        /// <summary>
        /// Hides the grid; OnResume shows it again.
        /// </summary>
        public void FromClick()
        {

            gridview.Visibility = ViewStates.Invisible;


        }

        /// <summary>
        /// Adapter for live FeedItem lists. GetItem and GetItemId return placeholder values, so
        /// click handling relies on args.Position alone.
        /// </summary>
        public class GridAdapter : BaseAdapter
        {

            Context context;

            List<FeedItem> rSSOutput;

            List<GridAdapter> rsscontent = new List<GridAdapter>();

            RSSView rSSView;

            /// <summary>
            /// Static, so it is fetched once from the context of whichever GridAdapter first draws
            /// a cell and then reused by every instance.
            /// </summary>
            private static LayoutInflater inflater = null;

            private static readonly object _syncLock = new object();

            bool SpeachOn;

            public GridAdapter(Context c, List<FeedItem> rSSOutput)
            {
                this.rSSOutput = rSSOutput;
                context = c;

            }


            /// <summary>
            /// Reads the list it was given, so changes made to that list after construction change
            /// what the grid reports.
            /// </summary>
            public override int Count
            {
                get
                {
                    return rSSOutput.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {

                return null;
            }

            public override long GetItemId(int position)
            {

                return 0;
            }

            /// <summary>
            /// Reuses convertView when the grid recycles a cell. The picture is downloaded again on
            /// each call, with nothing cached between calls, and the app icon is shown when the
            /// download fails.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {

                if (inflater == null)
                    inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                if (convertView == null)
                    convertView = inflater.Inflate(Resource.Layout.RSSViewElement, parent, false);

                TextView ArticleText = convertView.FindViewById<TextView>(Resource.Id.ArticlerSS);
                ImageView ArticleView = convertView.FindViewById<ImageView>(Resource.Id.RSSArticleImage);
                ArticleText.Text = rSSOutput[position].Title;

                Bitmap bitmap = GetImageBitmapFromUrl(rSSOutput[position].PictureLink);

                if (bitmap != null)
                {
                    ArticleView.SetImageBitmap(bitmap);
                }
                else
                {
                    ArticleView.SetImageResource(Resource.Drawable.App);
                }

                return convertView;
            }

            /// <summary>
            /// Same download helper as the fragment's. It returns null for an empty response, for
            /// bytes that do not decode as an image, or for any exception.
            /// </summary>
            private Bitmap GetImageBitmapFromUrl(string url)
            {
                Bitmap? bitmap = null;
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        byte[] imageBytes = webClient.DownloadData(url);
                        if (imageBytes != null && imageBytes.Length > 0)
                        {
                            bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        }
                    }
                }
                catch
                {

                }
                return bitmap;
            }

        }

        /// <summary>
        /// Adapter for cached RSSOfflineDB rows. Images come from the stored bytes, so it needs no
        /// network.
        /// </summary>
        public class GridAdapterOff : BaseAdapter
        {

            Context context;

            List<RSSOfflineDB> rSSOutput;

            List<GridAdapterOff> rsscontent = new List<GridAdapterOff>();

            RSSView rSSView;

            /// <summary>
            /// Static, and shared by all GridAdapterOff instances in the same way as in
            /// GridAdapter.
            /// </summary>
            private static LayoutInflater inflater = null;

            private static readonly object _syncLock = new object();

            bool SpeachOn;

            public GridAdapterOff(Context c, List<RSSOfflineDB> rSSOutput)
            {
                this.rSSOutput = rSSOutput;
                context = c;

            }


            public override int Count
            {
                get
                {
                    return rSSOutput.Count;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {

                return null;
            }

            public override long GetItemId(int position)
            {

                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {

                if (inflater == null)
                    inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                if (convertView == null)
                    convertView = inflater.Inflate(Resource.Layout.RSSViewElement, parent, false);

                TextView ArticleText = convertView.FindViewById<TextView>(Resource.Id.ArticlerSS);
                ImageView ArticleView = convertView.FindViewById<ImageView>(Resource.Id.RSSArticleImage);
                ArticleText.Text = rSSOutput[position].Title;

                // Null bytes and bytes that do not decode to an image both fall back to the app
                // icon.
                byte[] imageBytes = rSSOutput[position].Image;

                if (imageBytes != null)
                {
                    var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    if (bitmap != null)
                    {
                        ArticleView.SetImageBitmap(bitmap);
                    }

                    else
                    {
                        ArticleView.SetImageResource(Resource.Drawable.App);
                    }
                    
                }
                else
                {
                    ArticleView.SetImageResource(Resource.Drawable.App);
                }
                

                return convertView;
            }

           

        }

        /// <summary>
        /// Downloads url with WebClient and decodes the result. An empty response gives null,
        /// DecodeByteArray gives null for data that is not an image, and any exception, such as a
        /// null url or a network error, is swallowed and gives null. Callers treat null as a sign
        /// to use a fallback.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap? bitmap = null;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    byte[] imageBytes = webClient.DownloadData(url);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                }
            }
            catch
            {

            }
            return bitmap;
        }

        /// <summary>
        /// Runs on every connectivity change and rewrites the shared isOnline flag, which the
        /// scroll refresh checks; only Internet access counts as online.
        /// </summary>
        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var current = Connectivity.NetworkAccess;
            isOnline = false;
            if (current == Xamarin.Essentials.NetworkAccess.Internet)
            {
                isOnline = true;
            }
        }

        /// <summary>
        /// Opens a stream to ToastPictureURL on a worker thread and decodes it; any failure returns
        /// null. The 100 ms delay runs after the decode has finished.
        /// </summary>
        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
        {
            Bitmap picture = null;

            try
            {

                await Task.Run(async () => { using (Stream stream = new Java.Net.URL(ToastPictureURL).OpenConnection().InputStream) { picture = BitmapFactory.DecodeStream(stream); } });
                await Task.Delay(100);

            }
            catch { }



            return picture;
        }



        /// <summary>
        /// SQLite row type for the cache files. sqlite-net names the table after the class, and the
        /// raw queries "select * from RSSOfflineDB" depend on that name.
        /// </summary>
        public class RSSOfflineDB
        {
            /// <summary>
            /// Assigned by SQLite on insert and read back by the queries after each download.
            /// </summary>
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id { get; set; }

            public string Title { get; set; }
            public string Link { get; set; }

            public string PictureLink { get; set; }

            /// <summary>
            /// PNG bytes of the article picture, or null when no picture could be downloaded.
            /// </summary>
            public byte[] Image { get; set; }
            /// <summary>
            /// Stored as ticks, because every connection here is opened with true as its second
            /// argument.
            /// </summary>
            public DateTime PubDate { get; set; }
            public string Creator { get; set; }
            public string Category { get; set; }
            public string Description { get; set; }
            public string Content { get; set; }

            /// <summary>
            /// sqlite-net needs a public parameterless constructor to create objects when reading
            /// rows.
            /// </summary>
            public RSSOfflineDB()
            {
             
            }


        }

        /// <summary>
        /// Has the same columns as RSSOfflineDB; sqlite-net would store it in a table named
        /// RSSOfflineDBList.
        /// </summary>
        public class RSSOfflineDBList
        {
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id { get; set; }

            public string Title { get; set; }
            public string Link { get; set; }

            public string PictureLink { get; set; }

            public byte[] Image { get; set; }
            public DateTime PubDate { get; set; }
            public string Creator { get; set; }
            public string Category { get; set; }
            public string Description { get; set; }
            public string Content { get; set; }
        }

    }
}
