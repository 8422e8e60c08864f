/*
 * Three Android intent services answer notification actions by sending a raw push message through
 * BWSUSAzureServices and then posting a local confirmation. Each one first reads the stored
 * DeviceID and ReceiverID through BW0utilitys.Vretrieveset, substituting "NO" for a missing value,
 * and builds a colon-separated payload from them. Only when the awaited send reports success does
 * it post a notification, creating the "Push_Channel_01" channel on Android 8.0 and later.
 * DirectReplyIntent forwards typed or spoken reply text, while PregTrue and PregFalse send a fixed
 * SUCCESS or DENY answer. OnHandleIntent blocks on the async work, so the work finishes on the
 * service's worker thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Java.Lang;
using static Android.OS.Build;
using Exception = Java.Lang.Exception;

namespace AlvaVel
{
    /// <summary>
    /// Handles a reply typed or spoken into a notification. It forwards the reply through the push
    /// hub, then shows a local "sent" notice once the hub has taken it.
    /// </summary>
    [Service(Exported = false, Name = ("com.wNachrichtenSchwerbehinderungCo_5660707.DirectReplyIntent"))]
    public class DirectReplyIntent : IntentService
    {
        /// <summary>
        /// Holds the same text as the literal key the handler reads from the RemoteInput results,
        /// so a reply action built with this key delivers text that this service sees.
        /// </summary>
        public static string KEY_TEXT_REPLY = "key_text_reply";
        public static string KEY_NOTIFY_ID = "key_notify_id";
        private string remoteInputResultKey;
        /// <summary>
        /// Waits for the reply's work, so the service is not stopped before it is sent and noticed; an
        /// error it throws is logged instead of crashing the app.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                HandleIntentAsync(intent).Wait();
            }
            catch (System.Exception ex)
            {
                Log.Info("DirectReplyIntent", ex.Message);
            }
        }
        private async System.Threading.Tasks.Task HandleIntentAsync(Intent intent)
        {
            // When present, the MessageID extra becomes the notification ID, so the "sent" notice
            // replaces the notification posted with that ID. Non-numeric text makes
            // Convert.ToInt32 throw, and OnHandleIntent logs the error.
            string ? messageID = intent.GetStringExtra("MessageID");
            BW0utilitys _Utils = new BW0utilitys();
            // The fallback ID 2 is also used by PregTrue and PregFalse, so their notices replace
            // one another.
            int notifyID = 2;
            // "NO" goes into the payload whenever Vretrieveset returns null for a setting.
            string DeviceID = "NO";
            string ReceiverID = "NO";
            // With no remote input in the intent, the bundle is null, and the ?. and ?? operators
            // turn both texts into empty strings, so neither branch below sends anything.
            Bundle remoteInput = RemoteInput.GetResultsFromIntent(intent);
            string Result = remoteInput?.GetCharSequence("key_text_reply") ?? string.Empty;
            string VResult = remoteInput?.GetCharSequence("extra_voice_reply") ?? string.Empty;
            string? VDeviceID = await _Utils.Vretrieveset("DeviceID");
            if (VDeviceID != null)
            {
                DeviceID = VDeviceID;
            }
            string? VReceiverID = await _Utils.Vretrieveset("ReceiverID");
            if (VReceiverID != null)
            {
                ReceiverID = VReceiverID;
            }
            if (messageID != null)
            {
                notifyID = System.Convert.ToInt32(messageID);
            }
            string channelName = "BrokerChannel";
            const string CHANNEL_ID = "Push_Channel_01";
            ICharSequence name = new String(channelName);
            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();

            if ((Result != null) && (Result.Length > 0))
            {
                // The payload is colon-separated, e.g. receiver "R1", device "D9" and text "ok"
                // give "DIRECTMSG:R1:D9:ok". A reply that itself contains ':' adds extra fields.
                // A send that fails (e.g. offline) shows no notice.
                if (!await _Azure.SendRawNotificationAsync("DIRECTMSG:" + ReceiverID + ":"+DeviceID+":" +Result)) return;
                // From here on, the code runs only after the hub has accepted the typed reply.
                NotificationManager notificationManager = NotificationManager.FromContext(this);
                // Android 8.0 and later need a channel before Notify. Creating a channel that
                // already exists is allowed, so doing it on every reply is harmless.
                if (VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var mChannel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.High);
                    mChannel.EnableLights(true);
                    mChannel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(mChannel);
                    Notification notification = new Notification.Builder(this, CHANNEL_ID)
                        .SetContentTitle("Gesendet!")
                        .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetColorized(true)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .SetChannelId(CHANNEL_ID)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }
                else
                {
                    // Older versions take the builder without a channel. SetColorized is left out
                    // because it needs API 26.
                    Notification notification = new Notification.Builder(this)
                        .SetContentTitle("Gesendet!")
                        .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }

            }

            // The voice reply is handled on its own. If both texts are present, two messages are
            // sent, and the second notice replaces the first because they share notifyID. A failed
            // typed send returns early, so the voice text is not sent at all.
            if ((VResult != null) && (VResult.Length > 0))
            {
                // This uses the same payload layout as the typed reply. Only the notice title
                // differs, to mark the wearable route.
                if (!await _Azure.SendRawNotificationAsync("DIRECTMSG:" + ReceiverID + ":" + DeviceID + ":" +VResult)) return;
                NotificationManager notificationManager = NotificationManager.FromContext(this);
                if (VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var mChannel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.High);
                    mChannel.EnableLights(true);
                    mChannel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(mChannel);
                    Notification notification = new Notification.Builder(this, CHANNEL_ID)
                        .SetContentTitle("Gesendet über Wearable!")
                        .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetColorized(true)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .SetChannelId(CHANNEL_ID)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }
                else
                {
                    Notification notification = new Notification.Builder(this)
                        .SetContentTitle("Gesendet über Wearable!")
                        .SetContentText("Ihre Nachricht an den Absender wurde gesendet.")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }

            }

        }
    }

    /// <summary>
    /// Sends an approval answer for a pending registration request and confirms it locally. It
    /// reads nothing from the intent.
    /// </summary>
    [Service(Exported = false, Name = ("com.wNachrichtenSchwerbehinderungCo_5660707.PregTrue"))]
    public class PregTrue : IntentService
    {
        // Waits for the work, so the service is not stopped before the answer is sent.
        protected override void OnHandleIntent(Intent intent) => HandleIntentAsync(intent).Wait();
        /// <summary>
        /// Unlike DirectReplyIntent, OnHandleIntent here has no catch, so an exception thrown by
        /// these awaits comes out of Wait as an AggregateException.
        /// </summary>
        private async System.Threading.Tasks.Task HandleIntentAsync(Intent intent)
        {
            BW0utilitys _Utils = new BW0utilitys();
            string DeviceID = "NO";
            string ReceiverID = "NO";
            // Missing settings fall back to "NO", just as in DirectReplyIntent.
            string? VDeviceID = await _Utils.Vretrieveset("DeviceID");
            if (VDeviceID != null)
            {
                DeviceID = VDeviceID;
            }
            string? VReceiverID = await _Utils.Vretrieveset("ReceiverID");
            if (VReceiverID != null)
            {
                ReceiverID = VReceiverID;
            }
            // The ID is fixed, so each approval notice replaces the previous one and any notice
            // from the sibling services with ID 2.
            int notifyID = 2;
            string channelName = "BrokerChannel";
            const string CHANNEL_ID = "Push_Channel_01";
            ICharSequence name = new String(channelName);
            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
            // Sends, for example, "PARTNERDEV:R1:D9:SUCCESS". The notice is shown only after this
            // await completes, and only when the send succeeded.
            if (!await _Azure.SendRawNotificationPremiumAsync("PARTNERDEV:"+ReceiverID+":"+DeviceID+":SUCCESS")) return;
            NotificationManager notificationManager = NotificationManager.FromContext(this);
                // The version split matches DirectReplyIntent: a channel is created on Android 8.0
                // and later, and the plain builder is used below that.
                if (VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var mChannel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.High);
                    mChannel.EnableLights(true);
                    mChannel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(mChannel);
                    Notification notification = new Notification.Builder(this, CHANNEL_ID)
                        .SetContentTitle("Gesendet!")
                        .SetContentText("Die Registrierungsanforderung wurde genehmigt")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetColorized(true)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .SetChannelId(CHANNEL_ID)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }
                else
                {
                    Notification notification = new Notification.Builder(this)
                        .SetContentTitle("Gesendet!")
                        .SetContentText("Die Registrierungsanforderung wurde genehmigt")
                        .SetCategory(Notification.CategoryAlarm)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.mooviefilm)
                        .Build();
                    notificationManager.Notify(notifyID, notification);
                }


        }
    }

    /// <summary>
    /// Sends a denial answer for a pending registration request and confirms it locally. Apart from
    /// the DENY field and the notice text, it matches PregTrue.
    /// </summary>
    [Service(Exported = false, Name = ("com.wNachrichtenSchwerbehinderungCo_5660707.PregFalse"))]
    public class PregFalse : IntentService
    {
        // Waits for the work, so the service is not stopped before the answer is sent.
        protected override void OnHandleIntent(Intent intent) => HandleIntentAsync(intent).Wait();
        private async System.Threading.Tasks.Task HandleIntentAsync(Intent intent)
        {
            BW0utilitys _Utils = new BW0utilitys();
            string DeviceID = "NO";
            string ReceiverID = "NO";
            string? VDeviceID = await _Utils.Vretrieveset("DeviceID");
            if (VDeviceID != null)
            {
                DeviceID = VDeviceID;
            }
            string? VReceiverID = await _Utils.Vretrieveset("ReceiverID");
            if (VReceiverID != null)
            {
                ReceiverID = VReceiverID;
            }
            int notifyID = 2;
            string channelName = "BrokerChannel";
            const string CHANNEL_ID = "Push_Channel_01";
            ICharSequence name = new String(channelName);
            Services.BWSUSAzureServices _Azure = new Services.BWSUSAzureServices();
            // For example, this sends "PARTNERDEV:R1:D9:DENY" through the premium send. A failed
            // send returns before any notice is shown.
            if (!await _Azure.SendRawNotificationPremiumAsync("PARTNERDEV:" + ReceiverID + ":" + DeviceID + ":DENY")) return;
            NotificationManager notificationManager = NotificationManager.FromContext(this);
            // Android 8.0 and later need the channel before Notify. Older versions build the
            // notice without a channel or colorization.
            if (VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var mChannel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.High);
                mChannel.EnableLights(true);
                mChannel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(mChannel);
                Notification notification = new Notification.Builder(this, CHANNEL_ID)
                    .SetContentTitle("Gesendet!")
                    .SetContentText("Die Registrierungsanforderung wurde abgelehnt!")
                    .SetCategory(Notification.CategoryAlarm)
                    .SetColorized(true)
                    .SetAutoCancel(true)
                    .SetSmallIcon(Resource.Drawable.mooviefilm)
                    .SetChannelId(CHANNEL_ID)
                    .Build();
                notificationManager.Notify(notifyID, notification);
            }
            else
            {
                Notification notification = new Notification.Builder(this)
                    .SetContentTitle("Gesendet!")
                    .SetContentText("Die Registrierungsanforderung wurde abgelehnt!")
                    .SetCategory(Notification.CategoryAlarm)
                    .SetAutoCancel(true)
                    .SetSmallIcon(Resource.Drawable.mooviefilm)
                    .Build();
                notificationManager.Notify(notifyID, notification);
            }

        }
    }
}
