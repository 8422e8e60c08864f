using Android.App;
using Android.Content;

namespace AlvaVel
{
    /// <summary>
    /// Registered by LocationUpdateService for screen off, screen on and user present. When the
    /// alarm button is wanted on screen ("ButtonGUI" contains "1"), it opens MainActivity as soon
    /// as the screen comes on or the user unlocks.
    /// </summary>
    public class StartAlertActivityS : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != Intent.ActionScreenOn && intent.Action != Intent.ActionUserPresent)
            {
                return;
            }
            string buttonGUI = await new BWutilitys().Vretrieveset("ButtonGUI");
            if (buttonGUI != null && buttonGUI.Contains("1"))
            {
                var mainActivityIntent = new Intent(context, typeof(MainActivity));
                mainActivityIntent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(mainActivityIntent);
            }
        }
    }
}
