using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using AlvaVel.Common;

namespace AlvaVel
{
    /// <summary>
    /// Registered for android.provider.Telephony.SMS_RECEIVED. Only an SMS with the alarm's
    /// position lines, as StartPage.SendAlert writes them, raises a notification; other SMS are
    /// left alone.
    /// </summary>
    public class SMSBroadcastReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            // A long SMS arrives in several parts, which are joined in order below.
            var messages = Android.Provider.Telephony.Sms.Intents.GetMessagesFromIntent(intent);
            if (messages == null || messages.Length == 0)
            {
                return;
            }
            // The sender is taken from the first part.
            string sender = messages[0].OriginatingAddress;
            string body = string.Concat(messages.Select(m => m.MessageBody));
            // Both labels must appear exactly as spelled in the patterns. \S+ takes the value up
            // to the next white space.
            Match lat = Regex.Match(body, @"Lalitude : (\S+)");
            Match lon = Regex.Match(body, @"Longitude : (\S+)");
            // Any other SMS returns here, before a notification or speech.
            if (!lat.Success || !lon.Success)
            {
                return;
            }

            string title = "Alarm SMS von " + sender;
            string text = "Position: Breitengrad " + lat.Groups[1].Value + ", Längengrad " + lon.Groups[1].Value;
            const string CHANNEL_ID = "Geo_channel_01";
            NotificationManager notificationManager = NotificationManager.FromContext(context);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(CHANNEL_ID, new Java.Lang.String("GeoBrokerChannel"), NotificationImportance.High);
                channel.EnableLights(true);
                channel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(channel);
            }
            var builder = Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(context, CHANNEL_ID) : new Notification.Builder(context);
            Notification notification = builder
                .SetContentTitle(title)
                .SetContentText(text)
                .SetCategory(Notification.CategoryAlarm)
                .SetPriority((int)NotificationPriority.High)
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.monkeygeo_b)
                .Build();
            // The id is fixed, so a new alarm SMS replaces the previous notification.
            notificationManager.Notify(3, notification);

            // Read from storage, not MainActivity.SpeachOn, because the receiver can run without
            // the activity.
            string speach = await new BWutilitys().Vretrieveset("SpeachOn");
            if (speach != null && speach.Contains("1"))
            {
                new TextToSpeechImplementation().Speak(context, title + ". " + text);
            }
        }
    }
}
