// Stand-in for the host: Android.App.Job (the job scheduler runs a JobService when its job is due); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Stub;

namespace Android.App.Job
{
    public enum BackoffPolicy { Linear = 0, Exponential = 1 }

    public class JobInfo : Java.Lang.Object
    {
        public const long DefaultInitialBackoffMillis = 30000;
        internal int Id;
        internal ComponentName Service;
        internal long MinLatencyMillis;

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo job = new JobInfo();
            public Builder(int jobId, ComponentName jobService) { job.Id = jobId; job.Service = jobService; }
            public Builder SetPersisted(bool value) => this;
            public Builder SetBackoffCriteria(long initialBackoffMillis, BackoffPolicy policy) => this;
            public Builder SetMinimumLatency(long ms) { job.MinLatencyMillis = ms; return this; }
            /// <summary>
            /// The deadline, persistence and backoff are ignored in this stub: the job runs only
            /// once its minimum latency has passed.
            /// </summary>
            public Builder SetOverrideDeadline(long ms) => this;
            public JobInfo Build() => job;
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId) { JobId = jobId; }
        public int JobId { get; }
    }

    public abstract class JobService : Service
    {
        internal Action Finished;
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// wantsReschedule is ignored in this stub, unlike Android, which schedules the job again
        /// with its backoff when it is true.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) => Finished?.Invoke();
    }

    /// <summary>A scheduled job runs once its minimum latency has passed (or at once through Device.RunJobs).</summary>
    public class JobScheduler : Java.Lang.Object
    {
        internal static readonly Dictionary<int, (JobInfo Job, Timer Timer)> Jobs = new Dictionary<int, (JobInfo, Timer)>();

        public int Schedule(JobInfo job)
        {
            if (job.Service.Type == null || !typeof(JobService).IsAssignableFrom(job.Service.Type))
                throw new Java.Lang.IllegalArgumentException("No such service " + job.Service);
            lock (Jobs)
            {
                if (Jobs.TryGetValue(job.Id, out var old)) old.Timer.Dispose();
                Jobs[job.Id] = (job, new Timer(_ => Due(job.Id), null, job.MinLatencyMillis, Timeout.Infinite));
            }
            return 1;
        }

        public JobInfo GetPendingJob(int jobId) { lock (Jobs) return Jobs.TryGetValue(jobId, out var j) ? j.Job : null; }

        internal static void CancelAll() { lock (Jobs) { foreach (var j in Jobs.Values) j.Timer.Dispose(); Jobs.Clear(); } }

        internal static void RunAll()
        {
            int[] ids;
            lock (Jobs) ids = Jobs.Keys.ToArray();
            foreach (var id in ids) Due(id);
        }

        /// <summary>The job leaves the pending list; its service is created on the main loop and OnStartJob runs; it ends with JobFinished (or at once when OnStartJob answers false).</summary>
        static void Due(int id)
        {
            JobInfo job;
            lock (Jobs)
            {
                if (!Jobs.Remove(id, out var j)) return;
                j.Timer.Dispose();
                job = j.Job;
            }
            Device.BeginWork();
            Device.Post(() =>
            {
                var service = (JobService)Activator.CreateInstance(job.Service.Type, true);
                int done = 0;
                void Finish() { if (Interlocked.Exchange(ref done, 1) == 0) { Device.Post(service.OnDestroy); Device.EndWork(); } }
                service.Finished = Finish;
                try
                {
                    service.OnCreate();
                    if (!service.OnStartJob(new JobParameters(job.Id))) Finish();
                }
                catch (Exception) { Finish(); throw; }
            });
        }
    }
}
