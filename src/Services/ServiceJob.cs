using System;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;

namespace AlvaVel.Services
{
    /// <summary>
    /// Job 376768, scheduled by ServiceBinderListner.StartServiceJob. It stores "SJTick", which the
    /// settings' status light reads, and restarts ServiceBinderListner when it is not running.
    /// </summary>
    [Service(Name = "com.wNachrichtenSchwerbehinderungCo_5660707.Services.ServiceJob", Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    public class ServiceJob : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            // The work runs off the main thread. Returning true keeps the job open until
            // JobFinished is called.
            Task.Run(async () =>
            {
                // UTC ticks, so the status light can work out how long ago the job last ran.
                await new BWSButilitys().Vsaveset("SJTick", DateTime.UtcNow.Ticks.ToString());
                bool running = false;
                var activityManager = (ActivityManager)GetSystemService(ActivityService);
                foreach (var service in activityManager.GetRunningServices(int.MaxValue))
                {
                    // The full type name, namespace included, is searched for the short class name
                    // that the system reports. Any reported name that occurs inside it counts as
                    // running.
                    if (typeof(ServiceBinderListner).ToString().Contains(service.Service.ShortClassName))
                    {
                        running = true;
                    }
                }
                if (!running)
                {
                    StartForegroundService(new Intent(this, typeof(ServiceBinderListner)));
                }
                // False asks for no retry of this run.
                JobFinished(jobParams, false);
            });
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            // True asks the system to reschedule the job when it is stopped before JobFinished.
            return true;
        }
    }
}
