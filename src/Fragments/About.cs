/*
 * Shows an about screen with the app version, the device and client IDs, a derived auth token, a
 * privacy link, a help button and a button that links or unlinks an Alexa skill registration. The
 * owner must set the static UserCall before the fragment's activity is created: only then does
 * OnActivityCreated fill the views and wire both buttons, and it clears the flag as it does so.
 * The help button adds an RSSView to fragmentContainerBus, and the next OnHiddenChanged removes it
 * again. Linking runs from LinkDialog_OK through an external sign-in activity and OnActivityResult
 * to CompletedAuth, which reads the profile email, encrypts it and the device ID with Encrypt and
 * posts them to a server. Unlinking posts the same encrypted pair with a delete operation, and the
 * stored "aws" ("1" linked, "0" not) and "awsemail" settings carry the link state between these
 * steps.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using AndroidX.Fragment.App;
using AlvaVel.Common;
using AlvaVel.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;




namespace AlvaVel.Fragments
{

  public class About : Fragment
  {
    /// <summary>
    /// Help fragment created by Help_Click and removed in OnHiddenChanged; it stays null until the
    /// help button is pressed.
    /// </summary>
    RSSView HelpPage;
    private TextView dsr;
    private TextView ver;
    private TextView dID;
    private TextView cID;
    private Button BHelp;
    private TextView tID;
    /// <summary>
    /// Static, so the async handlers below update whichever button the most recently initialised
    /// instance assigned through aws.
    /// </summary>
    private static Button v_aws;
    /// <summary>
    /// Set by Help_Click so that the next hidden-state change removes the help page exactly once.
    /// </summary>
    bool HelpStart = false;
    private static bool v_UserCall;
    /// <summary>
    /// Prefix that Encrypt joins with the email to form the password it derives a key from.
    /// </summary>
    private string CryptoKey = "YOUR_CRYPTO_KEY";
    public static new Button aws
    {
      get
      {
        return v_aws;
      }
      set
      {
        v_aws = value;
      }
    }
    public static new bool UserCall
    {
      get
      {
        return v_UserCall;
      }
      set
      {
        v_UserCall = value;
      }
    }

    /// <summary>
    /// Runs on both hide and show. When a help page is pending, it restores the shared WebURL and
    /// detaches and hides HelpPage. If Commit throws, CommitAllowingStateLoss is tried, and a
    /// failure there is ignored.
    /// </summary>
    public override void OnHiddenChanged(bool hidden)
    {
      base.OnHiddenChanged(hidden);
      if (HelpStart)
      {
        HelpStart = false;
        // Puts back the feed address that Help_Click replaced, so views reading the shared WebURL
        // get it again.
        VariablenPublic.WebURL = "https://feeds.feedburner.com/TelriVio/tpxS";
        FragmentTransaction HelpTransaction = FragmentManager.BeginTransaction();
        HelpTransaction.Detach(HelpPage);
        HelpTransaction.Hide(HelpPage);
        try
        {
          HelpTransaction.Commit();
        }
        catch
        {
          try
          {
            HelpTransaction.CommitAllowingStateLoss();
          }
          catch
          {
          }
        }
      }
    }
    /// <summary>
    /// Written by OnActivityResult and read by CompletedAuth to decide whether the sign-in result
    /// is used.
    /// </summary>
    static bool isAuthenticated;

    public override void OnCreate(Bundle? savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
    }

    public override void OnSaveInstanceState(Bundle outState)
    {
      base.OnSaveInstanceState(outState);
    }

    public static About NewInstance()
    {
      // The empty Bundle gives Arguments a non-null value from the start.
      return new About { Arguments = new Bundle() };
    }

    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater? inflater, Android.Views.ViewGroup? container, Bundle? savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      // Use this to return your custom view for this Fragment
      return inflater.Inflate(Resource.Layout.fragment_about, null);
    }
    /// <summary>
    /// async void, so callers cannot await it. When UserCall is false it returns at once and leaves
    /// the views unbound and the buttons unwired.
    /// </summary>
    public override async void OnActivityCreated(Bundle? savedInstancesState)
    {
      base.OnActivityCreated(savedInstancesState);
      if (!UserCall)
        return;
      // Cleared before any await, so a repeated call that arrives during the awaits below returns
      // early instead of wiring the handlers a second time.
      UserCall = false;
      dsr = View.FindViewById<TextView>(Resource.Id.txt_dsr);
      ver = View.FindViewById<TextView>(Resource.Id.txt_version);
      dID = View.FindViewById<TextView>(Resource.Id.txt_DeviceID);
      cID = View.FindViewById<TextView>(Resource.Id.txt_ClientID);
      tID = View.FindViewById<TextView>(Resource.Id.txt_AuthID);
      BHelp = View.FindViewById<Button>(Resource.Id.button_AboutHelpPoint);
      aws = View.FindViewById<Button>(Resource.Id.button_aws);
      utilitys _utils = new utilitys();

      // The hardware ID is shown unless a "DeviceID" setting is stored; a null result from
      // Vretrieveset means the setting is absent.
      string ShownDeviceID = VariablenPublic.DeviceHardwareID;
      string FileID = "";
      var retrieve = await _utils.Vretrieveset("ClientRegistrationID");
      if (retrieve != null)
        VariablenPublic.ClientRegistrationID = retrieve;

      retrieve = await _utils.Vretrieveset("DeviceID");
      if (retrieve != null)
        ShownDeviceID = retrieve;

      retrieve = await _utils.Vretrieveset("FileMessageID");
      if (retrieve != null)
        FileID = retrieve;
      ver.Text = "App Version: " + VariablenPublic.AppVersion;
      dID.Text = "Geräte ID  : " + ShownDeviceID;
      // Shows the registration ID and the stored FileMessageID joined by "--"; FileID stays empty
      // when nothing is stored.
      cID.Text = "Client ID  : " + VariablenPublic.ClientRegistrationID + "--" + FileID;
      string TokenSource = "";
      // For IDs longer than 8 characters, the token uses the first three characters plus the three
      // that start five from the end. For "ABCDEFGHIJ" (length 10) that gives "ABC" +
      // Substring(5,3) "FGH" = "ABCFGH", which Base64 turns into "QUJDRkdI". Shorter IDs are used
      // whole.
      if (VariablenPublic.DeviceHardwareID.Length > 8)
      {
        TokenSource = VariablenPublic.DeviceHardwareID.Substring(0, 3);
        TokenSource = TokenSource + VariablenPublic.DeviceHardwareID.Substring((VariablenPublic.DeviceHardwareID.Length) - 5, 3);
      }
      else
        TokenSource = VariablenPublic.DeviceHardwareID;
      string AuthID = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(TokenSource));
      tID.Text = "Auth-Token : " + AuthID;

      // The FromHtml overload with options exists from API 24 (N); older devices fall back to the
      // single-argument form.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
      {
        dsr.TextFormatted = Html.FromHtml("<a href=\"http://privacy.app-vendor.example/\">Datenschutzrichtlinie</a>", FromHtmlOptions.ModeLegacy);
      }
      else
      {
        dsr.TextFormatted = Html.FromHtml("<a href=\"http://privacy.app-vendor.example/\">Datenschutzrichtlinie</a>");
      }
      // Without LinkMovementMethod the anchor would render but not respond to taps.
      dsr.MovementMethod = LinkMovementMethod.Instance;


      BHelp.Click += Help_Click;
      aws.Click += AmazonDB;

      SetToggle();
    }
    /// <summary>
    /// Speaks a wait notice when speech is on, then points the shared WebURL at the help feed
    /// before creating the RSSView that reads it. Setting RSSView.UserCall lets that fragment's own
    /// setup run.
    /// </summary>
    private void Help_Click(object sender, EventArgs e)
    {
      if (MainActivity.SpeachOn)
      {
        TextToSpeechImplementation tts = new TextToSpeechImplementation();
        tts.Speak(Context, "Bitte warten, die Hilfeseite wird aufgerufen");
      }
      VariablenPublic.WebURL = "https://hilfe.news-portal.example/feeds/posts/default?alt=rss";
      HelpPage = new RSSView();
      RSSView.UserCall = true;
      HelpStart = true;
      FragmentTransaction HelpTransaction = FragmentManager.BeginTransaction();
      // Added hidden and then shown in the same transaction, which is committed once.
      HelpTransaction.Add(Resource.Id.fragmentContainerBus, HelpPage).Hide(HelpPage);
      HelpTransaction.Show(HelpPage).Commit();
    }
    /// <summary>
    /// Derives the link button's text from the "aws" setting, where any value containing "1" counts
    /// as linked. When the premium app is installed, it overrides that text and disables the
    /// button.
    /// </summary>
    public async void SetToggle()
    {
      utilitys _utils = new utilitys();
      bool AlexaLinked = false;
      var retrieve = await _utils.Vretrieveset("aws");
      if (retrieve != null && retrieve.Contains("1"))
        AlexaLinked = true;

      if (AlexaLinked)
      {
        aws.Text = "Alexa Skill deaktivieren";
      }
      else
        aws.Text = "Alexa Skill aktivieren";
      if (MainActivity.PremiumInstalled)
      {
        aws.Enabled = false;
        aws.Text = "Alexa Skill use Premium App";
      }
      else
        aws.Enabled = true;
    }

    /// <summary>
    /// Chooses a dialog from the stored link state: an explanation with OK and cancel when
    /// unlinked, and OK, other and cancel when linked. Both dialogs can only be closed with their
    /// buttons.
    /// </summary>
    private async void AmazonDB(object sender, EventArgs e)
    {
      bool AlexaLinked = false;
      utilitys _utils = new utilitys();
      var retrieve = await _utils.Vretrieveset("aws");
      if (retrieve != null && retrieve.Contains("1"))
        AlexaLinked = true;
      string Hinweis = "";
      string title = "";
      string button1 = "";
      string button2 = "";
      if (!AlexaLinked)
      {
        // Any DeviceLanguage without "DE" or "de" gets English texts.
        if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
        {
          title = "Alexa Skill Registrierung (beta)";
          Hinweis = "Bei der Registrierung dieser App für den Alexa Skill, wird ihre Amazon- Email mit ihrer Geräte ID verschlüsselt gespeichert. Zur Validierung ist daher die einmalige Anmeldung mit dem Amazon- Kono erforderlich. \n" +
          "Zusätzlich müssen sie dem Skill die Berechtigung 'E-Mail' erteilen, damit der Skill erkennen kann, welches Android- Gerät zugeordnet ist. Der Alexa Skill kann immer nur mit einem Gerät zusammen registriert werden. \n \n" +
          "Hinweis: Mit dieser App kannst Du keinen Notruf an Polizei, Feuerwehr oder Rettungsleitstellen senden. \n \n" +
          "Sobald sie für den Beta- Test freigeschaltet sind, erhalten sie eine E-Mail.";
          button1 = "abbrechen";
        }
        else
        {
          title = "Alexa Skill registration (beta)";
          Hinweis = "When registering this app for the Alexa Skill, your Amazon email is stored encrypted with their device ID. Validation requires a one-time registration with the Amazon Kono. In addition, they need to give the skill the 'Email' permission to let the skill know which Android device is associated with it. The Alexa skill can only be registered with one device at a time. \n \n" +
          "Note: With this app, you can not send an emergency call to police, fire or rescue centers. \n \n" +
          "As soon as they are activated for the beta test, they will receive an e-mail.";
          button1 = "cancel";
        }
        AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
        // OK starts the sign-in flow; the negative button does nothing.
        alert.SetPositiveButton("OK", LinkDialog_OK);
        alert.SetNegativeButton(button1, LinkDialog_Cancel);
        alert.SetMessage(Hinweis);
        alert.SetTitle(title);
        alert.SetCancelable(false);
        alert.Show();
      }
      else
      {
        if (MainActivity.DeviceLanguage.Contains("DE") || MainActivity.DeviceLanguage.Contains("de"))
        {
          title = "Alexa Skill Registrierung (beta)";
          Hinweis = "Sie können ihre Registrierung für den Alexa Skill löschen oder eine weitere Alexa registrieren. Beachten Sie, dass beim löschen immer nur die zuletzt registrierte Alexa gelöscht werden kann.";
          button1 = "andere";
          button2 = "abbrechen";
        }
        else
        {
          title = "Alexa Skill registering (beta)";
          Hinweis = "You can cancel your Alexa skill registration or register another Alexa. Note that only the last registered Alexa can be deleted when deleting.";
          button1 = "other";
          button2 = "cancel";
        }

        retrieve = await _utils.Vretrieveset("awsemail");
        if (retrieve != null)
          retrieve.ToString();



        // OK deletes the registration on the server; the neutral button only forgets it locally;
        // the negative button does nothing.
        AlertDialog.Builder unlinkDialog = new AlertDialog.Builder(Activity);
        unlinkDialog.SetPositiveButton("OK", UnlinkDialog_OK);
        unlinkDialog.SetNegativeButton(button2, UnlinkDialog_Cancel);
        unlinkDialog.SetNeutralButton(button1, UnlinkDialog_Other);
        unlinkDialog.SetMessage(Hinweis);
        unlinkDialog.SetTitle(title);
        unlinkDialog.SetCancelable(false);
        unlinkDialog.Show();
      }
    }
    /// <summary>
    /// Opens WebPageToastExpress with the sign-in URI. Its result comes back to OnActivityResult
    /// under AmazonAuthRequest.
    /// </summary>
    private async void LinkDialog_OK(object sender, DialogClickEventArgs e)
    {
      Uri AmazonAuthUri = new Uri("https://www.amazon.com/ap/oa?client_id=YOUR_AMAZON_CLIENT_ID&scope=profile&response_type=code&redirect_uri=https:%2F%2Fwww.app-vendor.example%2F");
      Intent AuthIntent = new Intent(Android.App.Application.Context, typeof(WebPageToastExpress));
      AuthIntent.AddFlags(ActivityFlags.ClearTop);
      // The sign-in URI is passed to WebPageToastExpress together with the "AmazonAuth" flag.
      AuthIntent.PutExtra("ToastURL", AmazonAuthUri.ToString());
      AuthIntent.PutExtra("AmazonAuth", "true");
      StartActivityForResult(AuthIntent, AmazonAuthRequest);
    }
    /// <summary>
    /// Request code that lets OnActivityResult pick out the sign-in result from other activity
    /// results.
    /// </summary>
    const int AmazonAuthRequest = 7001;

    /// <summary>
    /// WebPageToastExpress finishes OK with the account text once the sign-in redirect's code is
    /// exchanged for a token, and cancelled otherwise.
    /// </summary>
    public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
      // Results for other request codes are passed to the base class only.
      if (requestCode != AmazonAuthRequest) return;
      // Any result other than Ok sets the flag to false, and CompletedAuth then does nothing.
      isAuthenticated = resultCode == Result.Ok;
      CompletedAuth(data?.GetStringExtra("Account"));
    }
    private void LinkDialog_Cancel(object sender, DialogClickEventArgs e)
    {
    }

    /// <summary>
    /// Reads the stored device ID and email, using empty strings when a setting is absent. It
    /// encrypts both with the email as the password, the same way CompletedAuth does at
    /// registration, so that the server receives the same values.
    /// </summary>
    private async void UnlinkDialog_OK(object sender, DialogClickEventArgs e)
    {
      utilitys _utils = new utilitys();

      string DeviceID = "";
      var retrieve = await _utils.Vretrieveset("DeviceID");
      if (retrieve != null)
        DeviceID = retrieve;
      string AmazonEMail = "";
      retrieve = await _utils.Vretrieveset("awsemail");
      if (retrieve != null)
        AmazonEMail = retrieve;
      // The email is encrypted with itself as the password.
      string CryptAWS = await Encrypt(AmazonEMail, AmazonEMail);
      string CryptDID = await Encrypt(DeviceID, AmazonEMail);

      try
      {
        string serverUri = "https://www.app-vendor.example/AppSender/AmazonWrite.aspx";
        // Escaped so that any characters reserved in a query string survive in the encrypted
        // values; the operation is chosen by OPS=Del.
        serverUri = serverUri + "?AWSID=" + Uri.EscapeDataString(CryptAWS) + "&DeviceID=" + Uri.EscapeDataString(CryptDID) + "&OPS=Del";

        using HttpClient client = new HttpClient();
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        var authToken = string.Format("{0}:{1}", "YOUR_API_USER", "YOUR_API_PASSWORD");
        var authHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(authToken));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeader);
        // The body is a fixed string, and the data travels in the query.
        var PostContent = new StringContent("WebPush", Encoding.UTF8);
        var PostResponse = await client.PostAsync(serverUri, PostContent);
        // EnsureSuccessStatusCode throws HttpRequestException for a non-success status, so that
        // case lands in the catch below, which keeps the link marked as active.
        var SuccessResponse = PostResponse.EnsureSuccessStatusCode();
        // A match on the response's text form clears both settings; otherwise the link is kept as
        // active.
        if (SuccessResponse.ToString().Contains("Ok") || SuccessResponse.ToString().Contains("OK"))
        {
          await _utils.Vsaveset("aws", "0");
          await _utils.Vsaveset("awsemail", "");
          aws.Text = "Alexa Skill aktivieren";
        }
        else
        { await _utils.Vsaveset("aws", "1"); aws.Text = "Alexa Skill deaktivieren"; }
      }
      catch (HttpRequestException ex)
      {
        // A failed delete leaves the device marked as linked.
        await _utils.Vsaveset("aws", "1");
        aws.Text = "Alexa Skill deaktivieren";
      }
      catch
      {
      }

    }
    private void UnlinkDialog_Cancel(object sender, DialogClickEventArgs e)
    {
    }
    /// <summary>
    /// Resets only the local settings and sends nothing to the server, so the next OK in the unlink
    /// dialog starts a fresh registration.
    /// </summary>
    private async void UnlinkDialog_Other(object sender, DialogClickEventArgs e)
    {
      utilitys _utils = new utilitys();
      await _utils.Vsaveset("aws", "0");
      await _utils.Vsaveset("awsemail", "");
      aws.Text = "Alexa Skill aktivieren";
    }
    /// <summary>
    /// Expects Account to be "&amp;"-separated key=value pairs, with the access token as the value
    /// of the second pair. With fewer than six pairs, or a null Account, the indexing throws, the
    /// outer catch swallows the error and nothing is stored.
    /// </summary>
    private async void CompletedAuth(string Account)
    {
      try
      {
        if (isAuthenticated)
        {
          // Account's property "email" is useless... so let's do a non-standard authenticated request to 
          // https://api.amazon.com/user/profile?access_token=<access_token>

          string[] AccountArray = Account.ToString().Split('&');
          string[] AccountItem;

          // For "a=1&access_token=XYZ&…", AccountArray[1] is "access_token=XYZ", and splitting it
          // on "=" yields "XYZ" at index 1.
          AccountItem = AccountArray[0].Split('=');
          AccountItem[1].ToString();
          AccountItem = AccountArray[1].Split('=');
          string access_token = AccountItem[1];
          AccountItem = AccountArray[2].Split('=');
          AccountItem[1].ToString();
          AccountItem = AccountArray[3].Split('=');
          AccountItem[1].ToString();
          AccountItem = AccountArray[4].Split('=');
          AccountItem[1].ToString();
          AccountItem = AccountArray[5].Split('=');
          AccountItem[1].ToString();
          // requete
          string url = "https://api.amazon.com/auth/o2/tokeninfo?access_token=" + access_token;

          // WebRequest here is synchronous, so the calling thread blocks until each response
          // arrives.
          var response = WebRequest.Create(url).GetResponse();

          var datastream = response.GetResponseStream();
          string[] TokenInfoFields = new StreamReader(datastream).ReadToEnd().Split(',');
          response.Close();
          // The second comma-separated field of the token-info reply is split on ":" and quotes;
          // the value is discarded, but a reply shaped differently throws into the outer catch.
          AccountItem = TokenInfoFields[1].Split(':');
          _ = AccountItem[1].Split('"')[1];
          url = "https://api.amazon.com/user/profile?access_token=" + access_token;
          var request = WebRequest.Create(url);
          request.Headers.Add(HttpRequestHeader.Authorization,
                      string.Format(CultureInfo.InvariantCulture, "Bearer {0}", access_token));
          request.PreAuthenticate = true;
          response = request.GetResponse();
          datastream = response.GetResponseStream();
          var ProfileFields = new StreamReader(datastream).ReadToEnd().Split(',');

          // Every field is scanned, so when more than one contains "email", the last one wins.
          bool isEmail = false;
          int EmailIndex = 0;
          int FieldIndex = 0;
          foreach (var Field in ProfileFields)
          {
            if (Field.Contains("email"))
            {
              isEmail = true;
              EmailIndex = FieldIndex;
            }
            FieldIndex++;
          }

          if (isEmail)
          {
            string[] EmailPair = ProfileFields[EmailIndex].Split(':');
            string AmazonEMail = EmailPair[1];
            AmazonEMail = AmazonEMail.Replace('"', ' ');
            AmazonEMail = AmazonEMail.Replace("}", "");
            AmazonEMail = AmazonEMail.Replace(" ", "");

            // Encrypt
            utilitys _utils = new utilitys();

            string DeviceID = "";
            var retrieve = await _utils.Vretrieveset("DeviceID");
            if (retrieve != null)
              DeviceID = retrieve;
            string CryptAWS = await Encrypt(AmazonEMail, AmazonEMail);
            string CryptDID = await Encrypt(DeviceID, AmazonEMail);
            // Set to 1 only on an HttpRequestException, so that the link is recorded as "0" after
            // the try block.
            int ExceptionErr = 0;
            try
            {
              string serverUri = "https://www.app-vendor.example/AppSender/AmazonWrite.aspx";
              // Unlike the delete call, this also sends the plain email as BetaID with OPS=Add.
              serverUri = serverUri + "?AWSID=" + Uri.EscapeDataString(CryptAWS) + "&DeviceID=" + Uri.EscapeDataString(CryptDID) + "&OPS=Add&BetaID=" + Uri.EscapeDataString(AmazonEMail);

              using HttpClient client = new HttpClient();
              client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
              var authToken = string.Format("{0}:{1}", "YOUR_API_USER", "YOUR_API_PASSWORD");
              var authHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(authToken));
              client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeader);
              var PostContent = new StringContent("WebPush", Encoding.UTF8);
              var PostResponse = await client.PostAsync(serverUri, PostContent);
              var SuccessResponse = PostResponse.EnsureSuccessStatusCode();
              // On a match, both settings are stored; UnlinkDialog_OK later reads awsemail to
              // rebuild the same encrypted values.
              if (SuccessResponse.ToString().Contains("Ok") || SuccessResponse.ToString().Contains("OK"))
              {
                await _utils.Vsaveset("aws", "1");
                await _utils.Vsaveset("awsemail", AmazonEMail);
                aws.Text = "Alexa Skill deaktivieren";
              }
              else
              { await _utils.Vsaveset("aws", "0"); aws.Text = "Alexa Skill aktivieren"; }
            }
            catch (HttpRequestException ex)
            {
              ExceptionErr = 1;
            }
            catch
            {
            }
            if (ExceptionErr == 1)
            {
              await _utils.Vsaveset("aws", "0");
            }
          }
        }
      }
      catch
      {

      }
    }
    /// <summary>
    /// Builds a key by encrypting CryptoKey plus the password with that same string, then encrypts
    /// the message twice with the key. All the work is synchronous, and Task.Delay only makes the
    /// method awaitable.
    /// </summary>
    public async Task<string> Encrypt(string Message, string EMPassword)
    {
      string CryptPassword = CryptoKey + EMPassword;
      string DerivedKey = Crypto.Encrypt(CryptPassword, CryptPassword);
      string EncryptMSG = Crypto.Encrypt(Message, DerivedKey);
      EncryptMSG = Crypto.Encrypt(EncryptMSG, DerivedKey);
      await Task.Delay(1);
      return EncryptMSG;
    }
  }
}
