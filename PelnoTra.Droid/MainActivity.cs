/*
 * Starts the shared Forms App and, before loading it, subscribes the activity to
 * StartSyncTaskMessage. Each such message builds a new Firebase job dispatcher on the Google Play
 * driver and schedules an outbox-sync job that runs OutboxSyncJob.
 */
using Android.App;
using Android.OS;
using Firebase.JobDispatcher;
using Xamarin.Forms;

namespace PelnoTra.Droid
{
    [Activity(Label = "PelnoTra", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Init has to run before LoadApplication, which builds App on the initialized Forms.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            // OutboxManager's timer asks for a sync with this message; the job dispatcher runs
            // OutboxSyncJob in the background.
            MessagingCenter.Subscribe<StartSyncTaskMessage>(this, "StartSyncTaskMessage", message =>
            {
                var dispatcher = new FirebaseJobDispatcher(new GooglePlayDriver(this));
                var job = dispatcher.NewJobBuilder()
                    .SetService<OutboxSyncJob>("outbox-sync")
                    .Build();
                dispatcher.Schedule(job);
            });

            LoadApplication(new App());
        }
    }
}
