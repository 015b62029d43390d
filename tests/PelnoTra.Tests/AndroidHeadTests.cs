using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// What the Android head joins to the app: the outbox sync job it schedules when the app asks
    /// for a sync, and the renderers it registers for the app's controls.
    /// </summary>
    public class AndroidHeadTests
    {
        [Fact]
        public void StartSyncTaskMessageSchedulesTheJobThatSendsTheOutbox()
        {
            var title = "Job task " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var phone = new Phone())
            {
                phone.SignIn();
                OutboxTests.SubmitTaskOffline(phone, title);
                phone.Do("1");
                phone.Do("online");

                // What OutboxManager's timer sends while the outbox holds items.
                MessagingCenter.Send(new StartSyncTaskMessage(), "StartSyncTaskMessage");
                var waited = Stopwatch.StartNew();
                while (OutboxTests.PortalTask(title) == null && waited.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(200);
                }
                Assert.NotNull(OutboxTests.PortalTask(title));
                // The job tells the dispatcher that it has finished.
                while (Firebase.JobDispatcher.GooglePlayDriver.Running > 0 && waited.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(200);
                }
                Assert.Equal(0, Firebase.JobDispatcher.GooglePlayDriver.Running);

                phone.Do("menu");
                phone.Tap("Outbox");
                Assert.Matches(new Regex("-- Sent --\\s+\\d+\\. row: " + title + " \\| Task \\| Sent"), phone.Screen);
            }
        }

        [Fact]
        public void RegisteredRenderersSetTheirControls()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("729: Toyota Caldina Car [ENZ625] | Car");
                phone.Tap("Equipment Pre-Start Check | Every question type");

                // ActionButton is a ZeroPaddingButton: no capitals, no padding.
                Assert.Matches(new Regex("^\\s+\\d+\\. ActionButton: \"Edit\"$", RegexOptions.Multiline), phone.Screen);
                // The time picker starts with no text and the picker's hint.
                Assert.Contains("ExtendedTimePicker: \"\" [ ] (disabled)", phone.Screen);

                phone.Tap("ActionButton: \"Edit\"");
                // The numeric entry's key listener takes digits, a sign and a decimal point only.
                phone.Type("DecimalEntry", "-3.x5");
                Assert.Contains("DecimalEntry: \"-3.5\"", phone.Screen);
                phone.Type("ExtendedTimePicker", "07:30");
                Assert.Contains("ExtendedTimePicker: \"" + DateTime.MinValue.Add(new TimeSpan(7, 30, 0)).ToShortTimeString() + "\" [ ]", phone.Screen);
            }
        }
    }
}
