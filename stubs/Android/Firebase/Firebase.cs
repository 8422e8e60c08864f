// Stand-in for the host: Firebase (app instance, messaging topics and the token made on the device); not part of the app.
using Android.Content;
using Android.Stub;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp instance = new FirebaseApp();
        public static FirebaseApp Instance => instance ?? throw new Java.Lang.IllegalStateException("Default FirebaseApp is not initialized in this process. Make sure to call FirebaseApp.initializeApp(Context) first.");

        public static FirebaseApp InitializeApp(Context context) => instance ??= new FirebaseApp();
        public static void ClearInstancesForTest() => instance = null;
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance
        {
            get
            {
                _ = FirebaseApp.Instance;
                return instance;
            }
        }
        static readonly FirebaseMessaging instance = new FirebaseMessaging();

        public Android.Gms.Tasks.Task GetToken() =>
            new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run(() => (Java.Lang.Object)new Java.Lang.String(Device.PushToken)));

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            // Any topic name is kept here; Firebase rejects names outside its allowed characters
            // with IllegalArgumentException.
            lock (Device.PushTopics) Device.PushTopics.Add(topic);
            return Android.Gms.Tasks.Task.FromResult(null);
        }
    }
}
