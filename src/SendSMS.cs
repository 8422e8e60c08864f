using System;
using Android.App;
using Android.OS;
using Android.Telephony;
using Android.Widget;

namespace AlvaVel
{
    /// <summary>
    /// The SMS screen of the start page: number and text are prefilled from the stored alarm
    /// settings and can be changed before sending.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme", MainLauncher = false)]
    public class SendSMS : Activity
    {
        EditText SMSNumber;
        EditText SMSText;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SendSMS);
            SMSNumber = FindViewById<EditText>(Resource.Id.SMSNumber);
            SMSText = FindViewById<EditText>(Resource.Id.SMSText);
            FindViewById<Button>(Resource.Id.btnSendSMSNow).Click += Send_Click;

            BWutilitys _util = new BWutilitys();
            // A missing setting leaves the field empty.
            SMSNumber.Text = await _util.Vretrieveset("AlertSMS1") ?? "";
            SMSText.Text = await _util.Vretrieveset("AlertSMSText") ?? "";
        }

        private void Send_Click(object sender, EventArgs e)
        {
            // Only checks that a "+" appears somewhere in the number.
            if (!SMSNumber.Text.Contains("+"))
            {
                Toast.MakeText(Android.App.Application.Context, "ACHTUNG Rufnummer muss mit + gefolgt von Länder und Ortskennung, eingegeben werden.", ToastLength.Long).Show();
                return;
            }
            try
            {
                // Sent in parts, as StartPage.SendSMS does, so long text is not cut off.
                var smsManager = SmsManager.Default;
                var parts = smsManager.DivideMessage(SMSText.Text);
                // No sent or delivery intents are passed, so the toast below means the SMS was
                // handed over, not that it was delivered.
                smsManager.SendMultipartTextMessage(SMSNumber.Text, null, parts, null, null);
                Toast.MakeText(this, "SMS wurde gesendet.", ToastLength.Long).Show();
                // The screen closes only on success; after an exception it stays open so the user
                // can retry.
                Finish();
            }
            catch (Exception)
            {
                Toast.MakeText(this, "Status fehlerhaft - SMS Versand nicht sichergestellt", ToastLength.Long).Show();
            }
        }

        protected override void OnDestroy()
        {
            // Cleared however the screen ends, whether or not an SMS was sent.
            MainActivity.SenderSMSUser = false;
            base.OnDestroy();
        }
    }
}
