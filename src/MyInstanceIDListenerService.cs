/*
 * Answers each instance-ID token refresh by calling MyRegistrationService.Register, which
 * registers the device with the notification hub again.
 */
using Android.App;
using Android.Content;
using Android.Gms.Iid;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AlvaVel
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    public class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            MyRegistrationService.Register(this);
        }
    }
}
