// Stand-in for the host: Android.Provider.Telephony (reading an incoming SMS broadcast); not part of the app.
using System.Linq;
using Android.Content;

namespace Android.Provider
{
    public static class Telephony
    {
        public static class Sms
        {
            public static class Intents
            {
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                /// <summary>The messages of an SMS_RECEIVED broadcast, read from its "pdus" and "format" extras.</summary>
                public static global::Android.Telephony.SmsMessage[] GetMessagesFromIntent(Intent intent)
                {
                    var extras = intent?.Extras;
                    if (!(extras?.Get("pdus") is Java.Lang.Object[] pdus)) return null;
                    string format = extras.GetString("format") ?? global::Android.Telephony.SmsMessage.Format3gpp;
                    return pdus.Select(p => global::Android.Telephony.SmsMessage.CreateFromPdu(((global::Android.Telephony.SmsMessage.Pdu)p).Bytes, format)).ToArray();
                }
            }
        }
    }
}
