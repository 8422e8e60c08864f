using Android.App;
using Application = Android.App.Application;
using Android.App.Job;
using Android.Content;
using AlvaVel.Services;
using Xunit;

namespace AlvaVel.Tests
{
    /// <summary>Starts and stops the app's services as the system does, and the time values the services compare.</summary>
    static class Services
    {
        public static void Start(Type service)
        {
            // Started as a foreground service; Idle(30) lets its start work finish before the
            // caller checks.
            Device.RunOnMain(() => Application.Context.StartForegroundService(new Intent(Application.Context, service)));
            Device.Idle(30);
        }

        public static void Stop(Type service)
        {
            Device.RunOnMain(() => Application.Context.StopService(new Intent(Application.Context, service)));
            Device.Idle(30);
        }

        /// <summary>
        /// The UTC tick count, as the services store their time stamps, e.g. MinutesAgo(5) is now
        /// less 5 minutes in ticks.
        /// </summary>
        public static string MinutesAgo(int minutes) => DateTime.UtcNow.AddMinutes(-minutes).Ticks.ToString();

        /// <summary>
        /// Counts exact "started X" lines, so a restart shows as 2.
        /// </summary>
        public static int Started(string service, string[] printed) => printed.Count(l => l == "started " + service);

        /// <summary>
        /// Null when no job with that ID is pending.
        /// </summary>
        public static JobInfo PendingJob(int id) =>
            ((JobScheduler)Application.Context.GetSystemService(Context.JobSchedulerService)).GetPendingJob(id);
    }

    public class BackgroundServiceTests : DeviceTest
    {
        [Theory]
        [InlineData("1", 2)]
        [InlineData("0", 1)]   // the background services switched off: a stop stands
        public void KeepAliveServiceGoesToTheForegroundAndStartsItselfAgainWhenDestroyed(string locationEnabled, int started)
        {
            // With SetLocationEnabled "1" the destroyed keep-alive starts itself again.
            Store(("SetLocationEnabled", locationEnabled));
            Services.Start(typeof(SimpleUpdateService));
            Assert.Contains("10 | AlvaVel | Hintergrunddienst gestartet. | ", Printed("notification"));

            Services.Stop(typeof(SimpleUpdateService));

            Assert.Equal(started, Services.Started("SimpleUpdateService", Printed("service")));
        }

        [Fact]
        public void WatchdogSchedulesItsJobAndTheJobStartsTheWatchdogWhenItIsGone()
        {
            Services.Start(typeof(ServiceBinderListner));
            Assert.Contains("10 | AlvaVel | Service Binder Service | ", Printed("notification"));
            Assert.NotNull(Stored("SBSTick"));
            // The watchdog's job must be pending once it has started.
            Assert.NotNull(Services.PendingJob(376768));

            Services.Stop(typeof(ServiceBinderListner));
            // Runs the pending job as the system would, after the watchdog is gone.
            Device.RunJobs();
            Device.Idle(30);

            // The job's work and the restart may finish only after Idle returns, so both are
            // polled.
            Assert.True(WaitFor(() => Stored("SJTick") != null, 10));
            Assert.True(WaitFor(() => Services.Started("ServiceBinderListner", Printed("service")) == 2, 10));
        }

        [Theory]
        [InlineData(180, 20, null, true, true)]   // push registration older than two hours, job not run for 15 minutes
        [InlineData(60, 5, null, false, false)]   // both recent
        [InlineData(180, 20, "0", false, false)]  // "SBS" = "0" switches the restarts off
        public void WatchdogRenewsThePushRegistrationAndSchedulesItsJobOnlyWhenDue(int pushMinutesAgo, int jobMinutesAgo, string sbs, bool registers, bool schedules)
        {
            Store(("FireBaseFlag", Services.MinutesAgo(pushMinutesAgo)), ("SJTick", Services.MinutesAgo(jobMinutesAgo)), ("SBS", sbs));

            Services.Start(typeof(ServiceBinderListner));

            Assert.Equal(registers, Printed("service").Contains("started MyRegistrationService"));
            // A renewal rewrites FireBaseFlag with the current ticks, newer than one minute ago.
            Assert.Equal(registers, long.Parse(Stored("FireBaseFlag")) > DateTime.UtcNow.AddMinutes(-1).Ticks);
            Assert.Equal(schedules, Services.PendingJob(376768) != null);
        }
    }
}
