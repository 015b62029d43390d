// Stand-in for Firebase.JobDispatcher: a job service runs the work of a scheduled job.
namespace Firebase.JobDispatcher
{
    public abstract class JobService
    {
        public abstract bool OnStartJob(IJobParameters jobParameters);

        public abstract bool OnStopJob(IJobParameters jobParameters);
    }
}
