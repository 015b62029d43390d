// Stand-in for Firebase.JobDispatcher: the driver starts the job's service on a background task at once,
// as the phone does for a job with no trigger or constraints. A job counts as running until its service
// calls JobFinished; one that asks to be rescheduled starts again after the dispatcher's first back-off.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Firebase.JobDispatcher
{
    public interface IDriver
    {
        int Schedule(Job job);
    }

    public class GooglePlayDriver : IDriver
    {
        static readonly TimeSpan backoff = TimeSpan.FromSeconds(30);
        static int running;

        public GooglePlayDriver(Context context)
        {
        }

        // The jobs started and not yet finished.
        public static int Running => Volatile.Read(ref running);

        public int Schedule(Job job)
        {
            Interlocked.Increment(ref running);
            Task.Run(() =>
            {
                var service = (JobService)Activator.CreateInstance(job.ServiceType);
                service.Finished = (finished, needsReschedule) =>
                {
                    Interlocked.Decrement(ref running);
                    if (needsReschedule)
                        Task.Delay(backoff).ContinueWith(_ => Schedule(job));
                };
                service.OnStartJob(job);
            });
            return FirebaseJobDispatcher.ScheduleResultSuccess;
        }
    }
}
