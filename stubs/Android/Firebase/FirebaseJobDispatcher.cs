// Stand-in for Firebase.JobDispatcher: the dispatcher hands a job to its driver, which starts the job's service.
namespace Firebase.JobDispatcher
{
    public class FirebaseJobDispatcher
    {
        public const int ScheduleResultSuccess = 0;

        readonly IDriver driver;

        public FirebaseJobDispatcher(IDriver driver)
        {
            this.driver = driver;
        }

        public Job.Builder NewJobBuilder()
        {
            return new Job.Builder();
        }

        public int Schedule(Job job)
        {
            return driver.Schedule(job);
        }
    }
}
