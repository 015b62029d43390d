/*
 * Checks the outbox end to end with the Phone driver. Each test signs in, makes an item while the
 * phone is set offline, and inspects it on the Outbox page. It then goes online, syncs, and reads
 * the in-process portal's data to see what arrived. SubmitTaskOffline drives the new-task form
 * from the home list, FieldUnder finds an input by the label line above it, and PortalTask looks a
 * task up by title. Texts carry eight hex characters of a new GUID, so rows left in the shared
 * portal by earlier tests in the process never match this test's.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The outbox (menu → Outbox): what is made offline waits there, opens read-only, can be
    /// deleted, and is sent by a sync once the phone is online again.
    /// </summary>
    public class OutboxTests
    {
        [Fact]
        public void TaskSubmittedOfflineWaitsOpensReadOnlyAndIsSentBySyncWhenOnline()
        {
            // The "N" format gives 32 hex digits with no hyphens; the first 8 are kept, e.g.
            // "Outbox task 3f2a9c1b".
            var title = "Outbox task " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Seen while nothing waits: the one-minute check of an earlier phone in this process may sync what does.
                phone.Do("menu");
                phone.Tap("Outbox");
                Assert.Contains("No sync occured", phone.Screen);
                // Back to Home, because SubmitTaskOffline starts from the home list's "New task"
                // row.
                phone.Do("menu");
                phone.Tap("row: Home");

                SubmitTaskOffline(phone, title);
                Assert.Contains("*Task has been submitted offline and will be sent when data service is restored", phone.Screen);
                // Dismisses the offline notice so the next command reaches the page underneath.
                phone.Do("1");

                phone.Do("menu");
                phone.Tap("Outbox");
                Assert.Contains("row: " + title + " | Task | Waiting for a connection", phone.Screen);

                phone.Tap(title);
                Assert.Contains("=== Task ===", phone.Screen);
                Assert.Contains("Entry: \"" + title + "\" (disabled)", phone.Screen);
                // The read-only view shows no action button.
                Assert.DoesNotContain("ActionButton", phone.Screen);
                phone.Do("back");
                // The portal has no task with this title yet, so the submission stayed on the
                // phone.
                Assert.Null(PortalTask(title));

                phone.Do("online");
                phone.Tap("[toolbar] Sync");
                Assert.Contains("Last Synced:", phone.Screen);
                // After the sync, only the up-to-date row is left under Outgoing; \s+ allows the
                // line break between the heading and the numbered row.
                Assert.Matches(new Regex("-- Outgoing --\\s+\\d+\\. row: Outbox is up-to-date"), phone.Screen);
                Assert.Matches(new Regex("-- Sent --\\s+\\d+\\. row: " + title + " \\| Task \\| Sent"), phone.Screen);
                var task = PortalTask(title);
                Assert.NotNull(task);
                Assert.Equal(2, (long)task["taskTypeID"]);
            }
        }

        [Fact]
        public void DeletedOutboxItemIsNeverSent()
        {
            var notes = "Outbox note " + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("77: Isuzu FVZ Truck [HXT301] | Truck");
                phone.Tap("row: Note");
                phone.Tap("\"Edit\"");
                phone.Type("Editor:", notes);
                // The phone goes offline only after the note is typed, just before Submit.
                phone.Do("offline");
                phone.Tap("\"Submit\"");
                // The first "1" confirms the submit alert; the second one below dismisses the
                // offline notice.
                phone.Do("1");
                Assert.Contains("*Note has been submitted offline", phone.Screen);
                phone.Do("1");

                phone.Do("menu");
                phone.Tap("Outbox");
                // Item returns the number of the last screen line holding the row text. The row's
                // Delete action is numbered right after it, e.g. row 6 gives "7. [action] Delete".
                var row = phone.Item("77: Isuzu FVZ Truck [HXT301] | Equipment note | Waiting for a connection");
                Assert.Contains((row + 1) + ". [action] Delete", phone.Screen);
                phone.Do((row + 1).ToString());
                Assert.DoesNotContain("Equipment note", phone.Screen);
                Assert.Matches(new Regex("-- Outgoing --\\s+\\d+\\. row: Outbox is up-to-date"), phone.Screen);

                phone.Do("online");
                phone.Tap("[toolbar] Sync");
                Assert.Contains("row: No items sent", phone.Screen);
                // The portal's equipmentNotes must hold no note with this unique text.
                Assert.DoesNotContain(Phone.Data.Data["equipmentNotes"].AsArray().OfType<JsonObject>(), n => (string)n["Notes"] == notes);
            }
        }

        // From the home list: a new task with a title and a type, submitted while the phone is
        // offline; the screen then shows the app's answer.
        internal static void SubmitTaskOffline(Phone phone, string title)
        {
            phone.Tap("row: New task");
            phone.Tap("\"Edit\"");
            Assert.Contains("=== Create task ===", phone.Screen);
            // The title entry has no text of its own to tap, so its number is taken from the line
            // under the "Title" label.
            phone.Do(FieldUnder(phone, "Title") + " " + title);
            phone.Type("Order parts", "Inspection");
            phone.Do("offline");
            phone.Tap("\"Submit\"");
            Assert.Contains("--- alert: Submit task? ---", phone.Screen);
            // Confirms the submit alert; the app's answer stays on Screen for the caller to check.
            phone.Do("1");
        }

        // The number of the first item after the label line text.
        static int FieldUnder(Phone phone, string label)
        {
            // Multiline lets ^ match at each line start. For example, "  Title\r\n  12. Entry:
            // ..." yields 12, and \r? covers both line endings.
            var match = Regex.Match(phone.Screen, "^\\s+" + Regex.Escape(label) + "\\r?\\n\\s*(\\d+)\\. ", RegexOptions.Multiline);
            Assert.True(match.Success, "no field under \"" + label + "\":\n" + phone.Screen);
            return int.Parse(match.Groups[1].Value);
        }

        internal static JsonObject PortalTask(string title)
        {
            // Returns the first portal task whose Title equals title exactly, or null when there
            // is none.
            return Phone.Data.Data["tasks"].AsArray().OfType<JsonObject>().FirstOrDefault(t => (string)t["Title"] == title);
        }
    }
}
