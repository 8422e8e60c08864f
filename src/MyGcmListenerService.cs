/*
 * Receives GCM push messages in a non-exported service, logs every key of the message data with
 * its string value, and then sends a debug message through BWSUSAzureServices.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlvaVel.Common;

namespace AlvaVel
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            if (data != null)
            {
                foreach (string key in data.KeySet())
                {
                    Log.Debug("AZURE-NOTIFICATION-HUBS", "Key: {0}, Value: {1}", key, data.GetString(key));
                }
            }

            // The debug message is sent even when data is null, and the call is not awaited.
            Services.BWSUSAzureServices azureServices = new Services.BWSUSAzureServices();
            azureServices.CreateServiceBusMSG("Push Notification empfangen.", "debug");
        }
    }
}
