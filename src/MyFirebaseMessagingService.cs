using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using WindowsAzure.Messaging.NotificationHubs;

namespace AlvaVel
{
    /// <summary>
    /// The listener the notification hub calls for each push. The app's own messages name their
    /// sender: "NOTIFY:GeoMSGID:text:distance:sender", "DIRECTMSG:receiver:sender:text" and
    /// "PARTNERDEV:receiver:sender:status". DIRECTMSG and PARTNERDEV are shown only on the device
    /// they name as receiver. The sender is stored as "ReceiverID", so a reply goes back to it.
    /// </summary>
    public class MyFirebaseMessagingService : Java.Lang.Object, INotificationListener
    {
        const string CHANNEL_ID = "Push_Channel_01";
        /// <summary>
        /// Process-wide counter; the first push gets 1001, so notifications do not replace each
        /// other.
        /// </summary>
        static int lastNotifyID = 1000;

        public async void OnPushNotificationReceived(Context context, INotificationMessage message)
        {
            string text = message?.Body ?? "";
            string title = message?.Title ?? "Nachricht";
            string sender = null;
            bool partnerRequest = false;
            BW0utilitys _Utils = new BW0utilitys();
            // "NOTIFY:7:Hilfe:3 km:dev42" gives five fields: the text "Hilfe (Entfernung: 3 km)"
            // and the sender "dev42".
            string[] fields = text.Split(':');

            if (fields[0] == "NOTIFY" && fields.Length >= 5)
            {
                sender = fields[^1];
                title = "Alarm von " + sender;
                // Fields between the GeoMSGID and the distance are joined again, so colons inside
                // the text survive. The GeoMSGID is dropped.
                text = string.Join(":", fields[2..^2]) + " (Entfernung: " + fields[^2] + ")";
            }
            else if ((fields[0] == "DIRECTMSG" || fields[0] == "PARTNERDEV") && fields.Length >= 4)
            {
                // When no DeviceID is stored, the comparison fails and the push is dropped.
                if (fields[1] != await _Utils.Vretrieveset("DeviceID"))
                {
                    return;
                }
                sender = fields[2];
                // Rejoined, so a message containing colons is kept whole.
                text = string.Join(":", fields[3..]);
                if (fields[0] == "DIRECTMSG")
                {
                    title = "Nachricht von " + sender;
                }
                else
                {
                    title = "Partnergerät " + sender;
                    // Any status other than SUCCESS or DENY is treated as a new registration
                    // request.
                    partnerRequest = text != "SUCCESS" && text != "DENY";
                    text = text == "SUCCESS" ? "Die Registrierungsanforderung wurde genehmigt" : text == "DENY" ? "Die Registrierungsanforderung wurde abgelehnt!" : "Das Gerät bittet um Registrierung als Partnergerät.";
                }
            }
            // Other pushes keep their own title and body and leave "ReceiverID" as it was.
            if (sender != null)
            {
                await _Utils.Vsaveset("ReceiverID", sender);
            }

            // Interlocked keeps the ids distinct even if two pushes are handled at once.
            int notifyID = Interlocked.Increment(ref lastNotifyID);
            NotificationManager notificationManager = NotificationManager.FromContext(context);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Creating a channel that already exists keeps its user-set importance and
                // vibration.
                var mChannel = new NotificationChannel(CHANNEL_ID, new Java.Lang.String("BrokerChannel"), NotificationImportance.High);
                mChannel.EnableLights(true);
                mChannel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(mChannel);
            }
            var builder = Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(context, CHANNEL_ID) : new Notification.Builder(context);
            builder.SetContentTitle(title)
                .SetContentText(text)
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.mooviefilm)
                .AddAction(NewAction(context, typeof(DirectReplyIntent), notifyID, "Antworten",
                    new RemoteInput.Builder(DirectReplyIntent.KEY_TEXT_REPLY).SetLabel("Ihre Antwort").Build()));
            if (partnerRequest)
            {
                // Approve and decline appear only on a partner request, next to the reply action.
                builder.AddAction(NewAction(context, typeof(PregTrue), notifyID, "Genehmigen", null))
                    .AddAction(NewAction(context, typeof(PregFalse), notifyID, "Ablehnen", null));
            }
            notificationManager.Notify(notifyID, builder.Build());
        }

        // Each action starts its intent service with the notification id as "MessageID". Mutable,
        // because the system adds the typed reply to the intent.
        static Notification.Action NewAction(Context context, Type service, int notifyID, string title, RemoteInput remoteInput)
        {
            Intent intent = new Intent(context, service);
            intent.PutExtra("MessageID", notifyID.ToString());
            // The notification id is the request code, so each notification's intents are
            // distinct. The three actions share a code but name different services.
            PendingIntent pendingIntent = PendingIntent.GetService(context, notifyID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
            var action = new Notification.Action.Builder(Resource.Drawable.mooviefilm, title, pendingIntent);
            if (remoteInput != null)
            {
                action.AddRemoteInput(remoteInput);
            }
            return action.Build();
        }
    }
}
