/*
 * Shows an article handed over through the VariablenPublic globals in a WebView and adds
 * read-aloud, favourite and share buttons. OnCreate copies the globals and fills in a default
 * author. It then builds the displayed HTML with image widths and an author line, and awaits the
 * favourites lookup before it sets the favourite icon, hides licence-restricted buttons and wires
 * the click handlers. Read-aloud goes through TextToSpeechImplementation, which keeps its engine
 * in the global VariablenPublic.TextToSpeak, so Play and Stop reach the same engine from different
 * instances. Favourites toggle on DBFound and are keyed by the article header.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Webkit;
using AlvaVel.Helpers;

namespace AlvaVel.Common
{
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false)]
    class HTMLContentViewActivity : Activity
    {
        /// <summary>
        /// Favourites store, queried by ArtHeader to choose the icon shown and whether a tap saves
        /// or deletes.
        /// </summary>
        DB_OfflineDB _OfflineDB;

        ImageButton Playbtn;
        ImageButton Stopntn;
        ImageButton Favbtn;
        ImageButton ShareButton;

        /// <summary>
        /// Whether the article is currently a favourite; set by the lookup in OnCreate and flipped
        /// by each favourite tap, so the next tap does the opposite.
        /// </summary>
        bool DBFound = false;

        bool SpeachOn = false;

        string HttpContent;
        string ArtImageURL;
        string ArtHeader;
        string ArtAuthor;
        bool Share = false;
        string Link;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The fields keep the unmodified values; the page shown further down gets the width and
            // author additions, so favourites save the article without them.
            HttpContent = VariablenPublic.HttpContent;
            ArtImageURL = VariablenPublic.ArtImageURL;
            ArtHeader = VariablenPublic.ArtHeader;
            ArtAuthor = VariablenPublic.ArtAuthor;


            // The share flag is consumed here, so the next article opened shows the share button
            // only if a caller sets ArtShare again.
            if (VariablenPublic.ArtShare)
            {
                VariablenPublic.ArtShare = false;
                Link = VariablenPublic.ArtLink;
                Share = true;
            }

            if (ArtAuthor != null)
            {
                // An author shorter than five characters, such as "AB", counts as missing and gets
                // the same fallback as null.
                if (ArtAuthor.Length < 5)
                {
                    ArtAuthor = "Redaktion / © TelriVio";
                }

            }
            else
            {
                ArtAuthor = "Redaktion / © TelriVio";
            }


            SetContentView(Resource.Layout.JoomlaContentPage);

            _OfflineDB = new DB_OfflineDB();

            WebView webView = FindViewById<WebView>(Resource.Id.contentWebview);
            Playbtn = FindViewById<ImageButton>(Resource.Id.btnPlayArt);
            Stopntn = FindViewById<ImageButton>(Resource.Id.btnStopArt);
            Favbtn = FindViewById<ImageButton>(Resource.Id.btnfavoritesArt);
            ShareButton = FindViewById<ImageButton>(Resource.Id.ShareButton); 


            // Stop stays disabled until read-aloud is started with Play.
            Stopntn.Enabled = false;


            if (!Share)
            {
                ShareButton.Visibility = Android.Views.ViewStates.Invisible;
            }

            webView.Settings.JavaScriptEnabled = true;
            webView.SetBackgroundColor(Color.Transparent);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);

            // Every occurrence of .jpg followed by a quote gets a width of 300 inserted after it.
            // For example, src="a.jpg" becomes src="a.jpg" width='300'.
            string jpgEnd = ".jpg\"";

            string replace = ".jpg" + "\"" + " width='300'";

            // The shared global stays as it was handed over, so an activity recreated or opened
            // again on the same content adds the width insert and the author line only once.
            string PageContent = HttpContent.Replace(jpgEnd, replace);

            // Appended after the body, so the author line appears below the article.
            string AddAuthor = "<p><span style='font - size: 7pt; '>Autor: " + ArtAuthor + "</span></p>";

            PageContent = PageContent + AddAuthor;


            webView.LoadData(PageContent, "text/html", "utf-8");

            // The click handlers below are attached only after this lookup completes, so taps on
            // any of the four buttons before then do nothing.
            DBFound = await _OfflineDB.ArtikelExist(ArtHeader);

            if (DBFound)
            {
                Favbtn.SetImageResource(Resource.Drawable.FavIconRot);
            }
            else
            {
                Favbtn.SetImageResource(Resource.Drawable.FavIcon);
            }

            webView.ScrollBarStyle = ScrollbarStyles.OutsideInset;
            webView.ScrollbarFadingEnabled = false; 


            // A licence status containing "0" anywhere hides favourites and read-aloud; the share
            // button depends only on the share flag.
            if (VariablenPublic.LizenzStatus.Contains("0"))
            {
                Favbtn.Visibility = Android.Views.ViewStates.Invisible;
                Playbtn.Visibility = Android.Views.ViewStates.Invisible;
                Stopntn.Visibility = Android.Views.ViewStates.Invisible;
            }

            // Each tap creates a new TextToSpeechImplementation whose speaker is null, so every
            // tap shuts down the previous engine, creates a fresh one and reads the whole text
            // again once it reports ready.
            Playbtn.Click += (b, c) =>
            {

                try
                {
                    

                    Joomla joomla = new Joomla();

                    // The text to speak comes from the page shown, so it includes the author line.
                    string text = joomla.RemoveJoomlaExtensionsVoice(PageContent);

                    var speech = new TextToSpeechImplementation();

                    // Checked again at tap time; a restricted licence replaces the article text
                    // with a spoken notice instead of skipping speech.
                    if (VariablenPublic.LizenzStatus.Contains("0"))
                    {
                        text = "Für die Vorlesefunktion haben sie leider keine Lizenz. Bitte verwenden Sie die Pro-Version";
                    }
                    if (speech != null)
                        speech.Speak(this, text);
                    Stopntn.Enabled = true;
                }
                catch
                {
                    // Catches exceptions thrown in this handler, such as from the text cleanup;
                    // Speak handles its own failures internally.
                    Toast.MakeText(this, "Die Funktion der Sprachausgabe steht auf ihrem Gerät leider nicht zur Verfügung.", ToastLength.Long).Show();
                    return;
                }

            };

            // Stopping goes through the shared global engine, so this fresh instance can stop
            // speech started by the instance created on Play.
            Stopntn.Click += (b, c) =>
            {

                var speech = new TextToSpeechImplementation();

                if (speech != null)
                {
                    try
                    {
                        speech.SpeakStop();
                    }
                    catch
                    {
                        Toast.MakeText(this, "Vorlesefunktion nicht gestartet (Play-Taste).", ToastLength.Long).Show();
                        return;
                    }

                }
            };


            Favbtn.Click += (b, c) =>
            {

                // The icon and DBFound change right after the store call, whatever that call does.
                if (DBFound)
                {
                    _OfflineDB.DeleteFromDB(ArtHeader);
                    Favbtn.SetImageResource(Resource.Drawable.FavIcon);
                    DBFound = false;
                    Toast.MakeText(this, "Von Favoriten entfernt.", ToastLength.Short).Show();
                }
                else
                {
                    // Keyed by ArtHeader, the same key used by the lookup in OnCreate and by
                    // deletion.
                    _OfflineDB.SaveToDB(ArtHeader, ArtImageURL, HttpContent);
                    Favbtn.SetImageResource(Resource.Drawable.FavIconRot);
                    DBFound = true;
                    Toast.MakeText(this, "Zu Favoriten hinzugefügt.", ToastLength.Short).Show();
                }


            };

            ShareButton.Click += ShareNetwor;
        }

        /// <summary>
        /// Sends a plain-text message through the system chooser; the message ends with
        /// VariablenPublic.ArtLink as it stands when the button is tapped.
        /// </summary>
        private void ShareNetwor(object sender, EventArgs e)
        {
            //initialize intent
            Intent intent = new Intent();
            //set action
            intent.SetAction(Intent.ActionSend);
            //set type of intent
            intent.SetType("text/plain");
            //add text
            string Text = "Dieser Artikel mit dem Titel " + ArtHeader + " von TelriVio ist interessant. " + VariablenPublic.ArtLink;

            string TitleAndroid = "Inhalt von EU- Schwerbehinderung teilen mit ...";

            intent.PutExtra(Intent.ExtraText, Text);
            //grant read permission
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            //start Activity

            StartActivity(Intent.CreateChooser(intent, TitleAndroid));
        }

    }



}
