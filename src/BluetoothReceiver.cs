using System.Linq;
using Android.App;
using Android.Content;

namespace AlvaVel
{
    /// <summary>
    /// Registered by ServiceBinderListner. On each broadcast it reopens MainActivity, as
    /// ServiceBinderListner.StartMainA does, when "BTF" and "AutoRestart" contain "1" and
    /// MainActivity is not running.
    /// </summary>
    public class BluetoothReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            BWutilitys utils = new BWutilitys();
            string btf = await utils.Vretrieveset("BTF");
            string autoRestart = await utils.Vretrieveset("AutoRestart");
            // A missing value counts as off, and both settings must contain "1".
            if (btf == null || !btf.Contains("1") || autoRestart == null || !autoRestart.Contains("1"))
            {
                return;
            }
            var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            // Looks at up to 100 tasks and matches the class name set in MainActivity's Activity
            // attribute.
            if (activityManager.GetRunningTasks(100).Any(task => task.BaseActivity.ClassName.Contains("com.wNachrichtenSchwerbehinderungCo_5660707.MainActivity")))
            {
                return;
            }
            var mainActivityIntent = new Intent(context, typeof(MainActivity));
            // NewTask is needed because a receiver's context is not an activity.
            mainActivityIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.FromBackground);
            context.StartActivity(mainActivityIntent);
        }
    }
}
