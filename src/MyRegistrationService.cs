/*
 * Registers the device for push notifications by reading the Firebase token, subscribing to
 * topics, and creating or updating an Azure Notification Hubs registration for that token. The
 * registration ID and the token are kept in the "NEUSP" shared preferences. Register runs Init to
 * start the hub SDK and build the static client, then starts this IntentService, whose worker
 * thread runs HandleIntentAsync to completion. Unregister deletes registrations by the token saved
 * on the last run, and TokenRefreshed passes each new token to its subscribers.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Extensions;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Firebase;
using Firebase.Messaging;
using Microsoft.Azure.NotificationHubs;
using Microsoft.Maui.Networking;
using System;
using System.Net;
using System.Threading;
using WindowsAzure.Messaging;
using WindowsAzure.Messaging.NotificationHubs;
using AlvaVel.Common;
using Connectivity = Microsoft.Maui.Networking.Connectivity;

namespace AlvaVel
{
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.MyRegistrationService", Exported = true, Permission = Android.Manifest.Permission.BindJobService)]
    public class MyRegistrationService : IntentService
    {
        /// <summary>
        /// Static, so a single client is shared by every service instance and by the static
        /// Register and Unregister; Init creates it at most once.
        /// </summary>
        private static NotificationHubClient hub;
        private CancellationTokenSource _cts;

        public const string TAG = "AZURE-NOTIFICATION-HUBS";
        public const string GCM_SENDER_ID = "YOUR_GCM_SENDER_ID";
        public const string HUB_NAME = Constants.NotificationHubName;
        public const string HUB_LISTEN_SECRET = Constants.ListenConnectionString;

        public static event Action<string> TokenRefreshed;

        /// <summary>
        /// Log tag built from the type's full name.
        /// </summary>
        private static string Tag = typeof(MyRegistrationService) + ": ";
        private static int MY_JOB_ID = 301001;

        /// <summary>
        /// Starts the Notification Hubs SDK with MyFirebaseMessagingService as its listener and
        /// requests an installation update before the client is built. Exceptions from client
        /// creation are caught and discarded, which leaves hub null; HandleIntentAsync then skips
        /// the hub step, and Unregister does nothing.
        /// </summary>
        private static void Init(Context context)
        {
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.SetListener(new MyFirebaseMessagingService());
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.Start(MainActivity.MainContextApplication, HUB_NAME, HUB_LISTEN_SECRET);
            WindowsAzure.Messaging.NotificationHubs.NotificationHub.Instance.BeginInstanceInstallationUpdate();

            try
            {
                if (hub == null)
                {
                    WindowsAzure.Messaging.ConnectionString.CreateUsingSharedAccessKeyWithListenAccess(new Java.Net.URI("sb://notifications.example/"), HUB_LISTEN_SECRET);
                    hub = new NotificationHubClient(HUB_LISTEN_SECRET, HUB_NAME);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Initializes the hub, queues this service to do the registration on its worker thread,
        /// and stores the current UTC ticks under FireBaseFlag. Because the method is async void,
        /// callers cannot await it.
        /// </summary>
        public static async void Register(Context context)
        {
            Init(context);
            context.StartService(new Intent(context, typeof(MyRegistrationService)));
            BWutilitys utilitys = new BWutilitys();
            await utilitys.Vsaveset("FireBaseFlag", DateTime.UtcNow.Ticks.ToString());
        }

        /// <summary>
        /// Deletes the registrations of the token the last registration stored; when Init left hub
        /// null there is none to delete. Wait blocks the calling thread until deletion finishes.
        /// </summary>
        public static void Unregister(Context context)
        {
            Init(context);
            hub?.DeleteRegistrationsByChannelAsync(Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).GetString("FCM-Instance-Token", null)).Wait();
        }

        // Waits for the registration, so the service is not stopped before it is done.
        protected override void OnHandleIntent(Intent intent) => HandleIntentAsync(intent).Wait();

        /// <summary>
        /// Registers the current FCM token with the hub, reusing the stored registration ID when
        /// one exists and creating a new native registration otherwise.
        /// </summary>
        private async System.Threading.Tasks.Task HandleIntentAsync(Intent intent)
        {
            // The method stops early only when the check succeeds and reports no internet access;
            // if the check throws, the device is treated as connected and registration is still
            // tried.
            bool isConnected = false;
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    isConnected = true;
                }
            }
            catch
            {
                isConnected = true;
            }

            if (!isConnected)
            {
                return;
            }

            try
            {
                // Existing Firebase app instances are cleared, so the default app is initialized
                // afresh with this service as its context each time an intent is handled.
                FirebaseApp.ClearInstancesForTest();
                FirebaseApp.InitializeApp(this);

                int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                // A Play services error the user can resolve is only logged and registration goes
                // on; any other error ends the run as an unsupported device.
                if (resultCode != ConnectionResult.Success)
                {
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    {
                        string errorText = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                        Log.Info(Tag, errorText.ToString());
                    }
                    else
                    {
                        Log.Info(Tag, "NotificationServices: Device not supported");
                        return;
                    }
                }

                // Notification channels exist only from Android 8.0, so older versions skip this
                // step.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    NotificationChannel channel = new NotificationChannel("fcm_fallback_notification_channel", "FCM Notifications", NotificationImportance.Default)
                    {
                        Description = "Special Messages appear in this channel"
                    };
                    NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                    notificationManager.CreateNotificationChannel(channel);
                }

                // Every device joins the broker and news topics; the developer topic is joined
                // only when ADMLicense contains the character 1.
                FirebaseMessaging.Instance.SubscribeToTopic("broker");
                FirebaseMessaging.Instance.SubscribeToTopic("news");
                if (VariablenPublic.ADMLicense.Contains("1"))
                {
                    FirebaseMessaging.Instance.SubscribeToTopic("developer");
                }

                BWutilitys utilitys = new BWutilitys();
                Java.Lang.Object tokenObject = await FirebaseMessaging.Instance.GetToken();
                string token = tokenObject.ToString();

                string registrationId = await utilitys.Vretrieveset("ClientRegistrationID");
                // On the first run, when fcmState has never been stored, the stored registration
                // ID is reset to empty so that a new registration is created below.
                if (await utilitys.Vretrieveset("fcmState") == null)
                {
                    await utilitys.Vsaveset("fcmState", "1");
                    await utilitys.Vsaveset("ClientRegistrationID", "");
                    registrationId = "";
                }

                Services.BWSUSAzureServices azureServices = new Services.BWSUSAzureServices();
                // Without a hub client no registration is made or saved, but TokenRefreshed still
                // fires with the token.
                if (hub != null)
                {
                    bool hasRegistration = false;
                    string newRegistrationId = "";
                    if (registrationId != null && registrationId.Length > 0)
                    {
                        hasRegistration = true;
                    }

                    if (hasRegistration)
                    {
                        // The description pairs the current token with the stored ID, so
                        // CreateOrUpdate points that existing registration at this token.
                        RegistrationDescription registration = new FcmRegistrationDescription(token);
                        registration.RegistrationId = registrationId;

                        // Lists up to 100 registrations for this token; a registration matching
                        // both the token and the stored ID is only reported as a debug message.
                        ICollectionQueryResult<RegistrationDescription> registrations = await hub.GetRegistrationsByChannelAsync(token, 100);
                        if (registrations != null)
                        {
                            foreach (RegistrationDescription existing in registrations)
                            {
                                if (existing.PnsHandle == token && existing.RegistrationId == registrationId)
                                {
                                    await azureServices.CreateServiceBusMSG("Azure Registration: GeräteID und Token gefunden", "debug");
                                }
                            }
                        }

                        // Set to true when the catch path has already created a replacement, which
                        // skips the existence check below.
                        bool exists = false;
                        try
                        {
                            await hub.CreateOrUpdateRegistrationAsync(registration);
                        }
                        catch (Exception ex)
                        {
                            // When the hub refuses because of its device limit, every registration
                            // listed for this token is deleted; for any other error only the
                            // stored registration is deleted. In both cases a new FCM v1 native
                            // registration is created, and Result blocks until its ID is known.
                            if (ex.Message.Contains("The maximum number of devices"))
                            {
                                foreach (RegistrationDescription existing in registrations)
                                {
                                    await hub.DeleteRegistrationAsync(existing.RegistrationId);
                                }
                                await azureServices.CreateServiceBusMSG(ex.Message, "debug");
                            }
                            else
                            {
                                await hub.DeleteRegistrationAsync(registrationId);
                            }

                            string createdId = hub.CreateFcmV1NativeRegistrationAsync(token).Result.RegistrationId;
                            newRegistrationId = createdId.ToString();
                            exists = true;
                        }

                        // After a successful update, the hub is asked whether the stored ID still
                        // exists; if it does not, the stored ID is deleted and a new native
                        // registration replaces it.
                        if (!exists)
                        {
                            exists = await hub.RegistrationExistsAsync(registrationId);
                        }

                        if (!exists)
                        {
                            hub.DeleteRegistrationAsync(registrationId);
                            string createdId = hub.CreateFcmV1NativeRegistrationAsync(token).Result.RegistrationId;
                            newRegistrationId = createdId.ToString();
                        }
                    }
                    else
                    {
                        // With no stored ID, a new native registration is always created.
                        string createdId = hub.CreateFcmV1NativeRegistrationAsync(token).Result.RegistrationId;
                        newRegistrationId = createdId.ToString();
                    }

                    // AzureNotHub records, in UTC ticks, when the hub step last completed.
                    await utilitys.Vsaveset("AzureNotHub", DateTime.UtcNow.Ticks.ToString());

                    // An empty new ID means the stored registration was kept. For example, with
                    // "abc" stored and a successful update, newRegistrationId stays "" and becomes
                    // "abc", so "abc" is saved again.
                    if (newRegistrationId.Length == 0)
                    {
                        newRegistrationId = registrationId;
                    }

                    // These editors write directly rather than through Vsaveset. The next run
                    // reads ClientRegistrationID back, and Unregister reads FCM-Instance-Token.
                    ISharedPreferencesEditor registrationEditor = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    registrationEditor.PutString("ClientRegistrationID", newRegistrationId);
                    registrationEditor.Apply();
                    registrationEditor.Commit();
                    registrationEditor.Dispose();

                    ISharedPreferencesEditor tokenEditor = Application.Context.GetSharedPreferences("NEUSP", FileCreationMode.MultiProcess).Edit();
                    tokenEditor.PutString("FCM-Instance-Token", token);
                    tokenEditor.Apply();
                    tokenEditor.Commit();
                    tokenEditor.Dispose();

                    // The message reporting the registration ID is sent without being awaited.
                    Services.BWSUSAzureServices messageService = new Services.BWSUSAzureServices();
                    messageService.CreateServiceBusMSG("Notifiaction Hub ID: " + newRegistrationId, "debug");
                }

                TokenRefreshed?.Invoke(token);
                Log.Debug(TAG, "FCM OnTokenRefresh");
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends the run with only its message logged;
                // settings written before the exception stay as they are.
                Log.Info(Tag, ex.Message);
            }
        }
    }
}
