// Stand-in for Firebase.JobDispatcher: a job service runs the work of a scheduled job and tells the
// dispatcher when that work has finished.
using System;

namespace Firebase.JobDispatcher
{
    public abstract class JobService
    {
        // Set by the driver that started the job.
        internal Action<IJobParameters, bool> Finished;

        public abstract bool OnStartJob(IJobParameters jobParameters);

        public abstract bool OnStopJob(IJobParameters jobParameters);

        public void JobFinished(IJobParameters job, bool needsReschedule)
        {
            Finished?.Invoke(job, needsReschedule);
        }
    }
}
