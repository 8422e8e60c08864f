using Android.App;
using AndroidX.Core.App;
using AlvaVel.Helpers;

namespace AlvaVel.Common
{
    public class UserNotice
    {
        /// <summary>
        /// Explains once why precise location is needed. OK asks for ACCESS_FINE_LOCATION and
        /// stores "Show_LocationNotice" as "1", so the notice is not shown again.
        /// </summary>
        public async void DialogMessageLocation(Activity activity)
        {
            utilitys _util = new utilitys();
            string shown = await _util.Vretrieveset("Show_LocationNotice");
            // A missing value means the notice has not been shown yet.
            if (shown != null && shown.Contains("1"))
            {
                return;
            }
            string message = "Diese App benötigt Ihren genauen Standort, damit sie im Notfall Ihre Position mit der Alarm-SMS senden, die Search & Rescue Funktion 'Mich finden' ausführen und den Geofence-Status anzeigen kann. " +
                "Ihre Position wird nur für diese Funktionen verwendet. Wenn Sie mit OK bestätigen, wird die Berechtigung für den genauen Standort angefragt.";
            // Not cancelable, so only OK closes it; if the app ends before OK, the notice shows
            // again on the next call.
            new AlertDialog.Builder(activity).SetCancelable(false).SetPositiveButton("OK", async (s, e) =>
            {
                // 44 is the request code for this permission request.
                ActivityCompat.RequestPermissions(activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, 44);
                await _util.Vsaveset("Show_LocationNotice", "1");
            }).SetMessage(message).SetTitle("Hinweis zum Standort").Show();
            if (MainActivity.SpeachOn == true)
            {
                // Read aloud while the dialog stays open.
                new TextToSpeechImplementation().Speak(activity, message);
            }
        }
    }
}
