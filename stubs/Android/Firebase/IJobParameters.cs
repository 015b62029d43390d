// Stand-in for Firebase.JobDispatcher: what a job service is told about the job it runs.
namespace Firebase.JobDispatcher
{
    public interface IJobParameters
    {
        string Tag { get; }

        string Service { get; }
    }
}
