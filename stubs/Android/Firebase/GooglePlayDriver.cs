// Stand-in for Firebase.JobDispatcher: the driver starts the job's service on a background task at once,
// as the phone does for a job with no trigger or constraints.
using System;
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
        public GooglePlayDriver(Context context)
        {
        }

        public int Schedule(Job job)
        {
            Task.Run(() =>
            {
                var service = (JobService)Activator.CreateInstance(job.ServiceType);
                service.OnStartJob(job);
            });
            return FirebaseJobDispatcher.ScheduleResultSuccess;
        }
    }
}
