using Firebase.JobDispatcher;
using PelnoTra.Managers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelnoTra.Droid
{
    /// <summary>
    /// Exported with the network-task bind permission so the job dispatcher can bind to it and
    /// deliver the execute action.
    /// </summary>
    [Android.App.Service(Name = "com.BriveDex.PelnoTra.OutboxSyncJob", Exported = true, Permission = "com.google.android.gms.permission.BIND_NETWORK_TASK_SERVICE")]
    [Android.App.IntentFilter(new[] { "com.firebase.jobdispatcher.ACTION_EXECUTE" })]

    public class OutboxSyncJob : JobService
    {
        private CancellationTokenSource _cts;
        public override bool OnStartJob(IJobParameters jobParameters)
        {
            _cts = new CancellationTokenSource();

            Task.Run(() =>
            {
                try
                {
                    OutboxManager.RunOutboxSync(_cts.Token).Wait();
                    JobFinished(jobParameters, false);
                }
                catch (Exception)
                {
                    // A failed run asks the dispatcher to run the job again later.
                    JobFinished(jobParameters, true);
                }
            });
            // True means the work is still running on another thread after this method returns;
            // JobFinished tells the dispatcher when it has ended.
            return true;
        }

        public override bool OnStopJob(IJobParameters jobParameters)
        {
            if (_cts != null) _cts.Cancel();
            // False asks the dispatcher not to reschedule the stopped job.
            return false;
        }

    }
}
