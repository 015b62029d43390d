/*
 * Drives the app through service-log and task forms and their attachments, then checks what the
 * in-process portal stored. Some tests create a record on the phone; others first plant a row with
 * AddRow so the phone lists it as if another device had sent it, then edit or delete it. The
 * portal is read with PortalRow after the using block has disposed the phone. Portal data lasts
 * across phones in the process, so every test tags its text with Unique() and looks rows up by it.
 * FieldUnder and AddFile are shared form steps, and NewTask builds the planted task row.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// Service logs and tasks opened through the list router (create, edit, submit, delete) and
    /// their attachments (add a file, open, download, remove), with what the portal stored.
    /// </summary>
    public class ServiceLogAndTaskTests
    {
        /// <summary>
        /// The user IDs expected in BodyUserValue and assignedToUserID for the two users picked on
        /// the forms.
        /// </summary>
        const long SamUserID = 42;
        const long AlexUserID = 43;
        /// <summary>
        /// Planted rows get IDs counted up from here, e.g. the first AddRow gives 9100001 and the
        /// next 9100002. Being static, the counter keeps counting across the tests of this class in
        /// one process.
        /// </summary>
        static long nextRowID = 9100000;

        [Fact]
        public void ServiceLogShowsTheSectionsOfItsTypeAndIsSubmittedThroughTheOutbox()
        {
            var position = "Rear right " + Unique();
            using (var phone = new Phone())
            {
                phone.SignIn();
                // The equipment whose logs these tests use; the portal rows carry equipmentID 729.
                phone.Tap("729: Toyota Caldina Car [ENZ625] | Car");
                phone.Tap("row: Maintenance log | Maintenance");
                phone.Tap("\"Edit\"");
                Assert.Contains("=== Create task ===", phone.Screen);
                // Before a sub-type is chosen, the form shows the sections of the log type it
                // opened with.
                Assert.Contains("Sub-type:", phone.Screen);
                Assert.Contains("Hour meter", phone.Screen);
                Assert.Contains("Next due", phone.Screen);
                Assert.Contains("Work done:", phone.Screen);

                // Choosing the sub-type swaps the sections: sub-type and hour meter go, and a
                // fitting date appears.
                phone.Type("1) Maintenance log", "Tyre change");
                Assert.Contains("Picker : \"Tyre change\"", phone.Screen);
                Assert.DoesNotContain("Sub-type:", phone.Screen);
                Assert.DoesNotContain("Hour meter", phone.Screen);
                Assert.Contains("Date fitted:", phone.Screen);

                // Type finds the user picker by its line and sends its number with the name to
                // choose.
                phone.Type("1) Test User", "Sam Tech");
                phone.Do(FieldUnder(phone, "Date fitted:") + " 2026-12-01");
                phone.Do(FieldUnder(phone, "Tread depth (mm):") + " 6.5");
                phone.Do(FieldUnder(phone, "Position:") + " " + position);
                phone.Do(FieldUnder(phone, "Odometer") + " 130500");
                phone.Tap("\"Submit\"");
                Assert.Contains("--- alert: Submit service log? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("Service log submission was successful.", phone.Screen);
                phone.Do("1");
                // The new log's list row shows its date and type, then the position and the chosen
                // user.
                Assert.Contains("row: 2026-12-01 - Tyre change | " + position + ", Sam Tech", phone.Screen);
            }
            // The unique position text is what identifies this test's log in the portal.
            var log = PortalRow("serviceLogs", "StringValue", position);
            Assert.Equal(2, (long)log["serviceLogTypeID"]);
            Assert.Equal(729, (long)log["equipmentID"]);
            Assert.Equal(SamUserID, (long)log["BodyUserValue"]);
            Assert.Equal(6.5, (double)log["NumericValue"]);
            Assert.StartsWith("2026-12-01", (string)log["DateValueISO"]);
            // Single asserts that exactly one reading was stored, the odometer typed on the form.
            var reading = log["allReadings"].AsArray().Single();
            Assert.Equal("Odometer", (string)reading["ReadingType"]);
            Assert.Equal(130500, (double)reading["ReadingValue"]);
        }

        [Fact]
        public void SavedServiceLogIsEditedAndSaved()
        {
            var position = "Front right " + Unique();
            // A planted log with NumericValue 5.0, which the read-only view shows as "5".
            var id = AddRow("serviceLogs", new JsonObject
            {
                ["customerID"] = 3, ["equipmentID"] = 729, ["serviceLogTypeID"] = 2, ["EnteredDateTimeString"] = "2026-11-01 09:00:00",
                ["ServiceLogAddedByString"] = "Sam Tech", ["DateValueISO"] = "2026-11-01", ["BodyUserValue"] = SamUserID, ["BodyUserName"] = "Sam Tech",
                ["NumericValue"] = 5.0, ["StringValue"] = position, ["isHushed"] = 0, ["allReadings"] = new JsonArray(), ["allFiles"] = new JsonArray()
            });
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("729: Toyota Caldina Car [ENZ625] | Car");
                phone.Tap(position);
                Assert.Contains("DecimalEntry: \"5\" (disabled)", phone.Screen);
                phone.Tap("\"Edit\"");
                Assert.Contains("=== Edit task ===", phone.Screen);
                // Even in edit mode the log-type picker's line is marked disabled.
                Assert.Contains("(disabled)", phone.Screen.Split('\n').First(l => l.Contains("1) Maintenance log")));
                phone.Do(FieldUnder(phone, "Tread depth (mm):") + " 3.25");
                phone.Tap("\"Save\"");
                Assert.Contains("--- alert: Save service log? ---", phone.Screen);
                phone.Do("1");
                // The success text carries the row's ID as "(Ref: ...)". Carriage returns are
                // stripped so the expected "\n" matches either line ending.
                Assert.Contains("Service log save was successful.\n     (Ref: " + id + ")", phone.Screen.Replace("\r", ""));
                phone.Do("1");
            }
            var log = PortalRow("serviceLogs", "StringValue", position);
            // The ID is unchanged, so the log was saved in place rather than added again.
            Assert.Equal(id, (long)log["ID"]);
            Assert.Equal(3.25, (double)log["NumericValue"]);
        }

        [Fact]
        public void ServiceLogIsDeleted()
        {
            var position = "Spare " + Unique();
            // The returned ID is not needed, because the row is found again by its position text.
            AddRow("serviceLogs", new JsonObject
            {
                ["customerID"] = 3, ["equipmentID"] = 729, ["serviceLogTypeID"] = 2, ["EnteredDateTimeString"] = "2026-11-03 09:00:00",
                ["ServiceLogAddedByString"] = "Sam Tech", ["DateValueISO"] = "2026-11-03", ["StringValue"] = position, ["isHushed"] = 0,
                ["allReadings"] = new JsonArray(), ["allFiles"] = new JsonArray()
            });
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("729: Toyota Caldina Car [ENZ625] | Car");
                phone.Tap(position);
                phone.Tap("\"Delete\"");
                Assert.Contains("--- alert: Delete saved form? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("--- alert: Form delete successful ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("=== 729: Toyota Caldina Car [ENZ625] ===", phone.Screen);
                Assert.DoesNotContain(position, phone.Screen);
            }
            // required: false lets PortalRow return null without failing, so the test can assert
            // the row is gone.
            Assert.Null(PortalRow("serviceLogs", "StringValue", position, required: false));
        }

        [Fact]
        public void NewTaskNeedsATitleAndATypeAndIsSubmitted()
        {
            var title = "Fit towbar " + Unique();
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("row: New task");
                phone.Tap("\"Edit\"");
                Assert.Contains("=== Create task ===", phone.Screen);
                // Submitting the empty form checks the title first; the type check only appears
                // once a title is entered.
                phone.Tap("\"Submit\"");
                Assert.Contains("--- alert: Task not completed ---\n     No task title provided", phone.Screen.Replace("\r", ""));
                phone.Do("1");
                phone.Do(FieldUnder(phone, "Title") + " " + title);
                phone.Tap("\"Submit\"");
                Assert.Contains("No task type provided", phone.Screen);
                phone.Do("1");

                phone.Type("1) Repair", "Repair");
                phone.Do(FieldUnder(phone, "Brief summary") + " Customer wants a towbar");
                phone.Type("Slider:", "2");
                phone.Type("1) Test User", "Alex Manager");
                phone.Tap("\"Submit\"");
                Assert.Contains("--- alert: Submit task? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("Task submission was successful.", phone.Screen);
                phone.Do("1");
                // The home list then shows the new task's row, its title followed by "Added".
                Assert.Contains(title + " | Added ", phone.Screen);
            }
            var task = PortalRow("tasks", "Title", title);
            Assert.Equal(1, (long)task["taskTypeID"]);
            // The slider runs from Low (priority 5) to High (priority 1).
            Assert.Equal(4, (long)task["Priority"]);
            Assert.Equal(AlexUserID, (long)task["assignedToUserID"]);
            Assert.Equal("Customer wants a towbar", (string)task["Particulars"]);
            Assert.Equal(0, (long)task["isClosed"]);
        }

        [Fact]
        public void TaskIsClosedOnlyWithAResultAndSaved()
        {
            var title = "Loose mirror " + Unique();
            // The planted task is open and of type 1, with no result, assignee or closing time.
            var id = AddRow("tasks", NewTask(title));
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap(title);
                Assert.Contains("Entry: \"" + title + "\" (disabled)", phone.Screen);
                phone.Tap("\"Edit\"");
                Assert.Contains("=== Edit task ===", phone.Screen);
                // Sending the number of the item under "This task is closed" ticks it, and a "Date
                // Closed" field appears.
                phone.Do(FieldUnder(phone, "This task is closed").ToString());
                Assert.Contains("Date Closed", phone.Screen);
                // Saving before a result is chosen must be refused with the "Task not completed"
                // alert.
                phone.Tap("\"Save\"");
                Assert.Contains("--- alert: Task not completed ---", phone.Screen);
                Assert.Contains("Task is marked closed with no", phone.Screen);
                phone.Do("1");
                phone.Do(FieldUnder(phone, "Date Closed") + " 2026-12-02");
                phone.Type("1) Fixed", "Fixed");
                phone.Tap("\"Save\"");
                Assert.Contains("--- alert: Save task? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("Task save was successful.", phone.Screen);
                phone.Do("1");
            }
            var task = PortalRow("tasks", "Title", title);
            Assert.Equal(id, (long)task["ID"]);
            Assert.Equal(1, (long)task["isClosed"]);
            // The result picked as "Fixed" is stored as taskResultID 1.
            Assert.Equal(1, (long)task["taskResultID"]);
            Assert.StartsWith("2026-12-02", (string)task["ClosedDateTimeString"]);
        }

        [Fact]
        public void TaskIsDeleted()
        {
            var title = "Duplicate task " + Unique();
            AddRow("tasks", NewTask(title));
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap(title);
                phone.Tap("\"Delete\"");
                Assert.Contains("--- alert: Delete saved form? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("--- alert: Form delete successful ---", phone.Screen);
                phone.Do("1");
                // The task was opened from the home list, so deleting it returns there.
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.DoesNotContain(title, phone.Screen);
            }
            Assert.Null(PortalRow("tasks", "Title", title, required: false));
        }

        [Fact]
        public void AttachedFilesAreOpenedRemovedAndTheKeptOneIsUploaded()
        {
            var title = "Quote " + Unique();
            // Each test gets its own temp folder, so names like quote.txt cannot clash between
            // runs.
            var folder = Path.Combine(Path.GetTempPath(), "pelnotra-tests", Unique());
            Directory.CreateDirectory(folder);
            var kept = Path.Combine(folder, "quote.txt");
            var removed = Path.Combine(folder, "old-quote.txt");
            File.WriteAllText(kept, "Towbar quote " + title);
            File.WriteAllText(removed, "Old quote");
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("row: New task");
                phone.Tap("\"Edit\"");
                phone.Do(FieldUnder(phone, "Title") + " " + title);
                phone.Type("1) Repair", "Repair");
                AddFile(phone, kept);
                Assert.Contains("[tap] quote.txt | Tap to open file", phone.Screen);
                AddFile(phone, removed);
                Assert.Contains("[tap] old-quote.txt | Tap to open file", phone.Screen);
                using (var big = File.Create(Path.Combine(folder, "scan.pdf")))
                {
                    // SetLength sizes the file to 20 × 1024 × 1024 = 20,971,520 bytes without
                    // writing content. The using block closes it before the picker reads it.
                    big.SetLength(20 * 1024 * 1024);
                }
                AddFile(phone, Path.Combine(folder, "scan.pdf"));
                // The app answers this file with an error alert and does not list it.
                Assert.Contains("--- alert: Error -13", phone.Screen);
                phone.Do("1");
                Assert.DoesNotContain("scan.pdf", phone.Screen);

                phone.Tap("[tap] quote.txt");
                // Opening a local attachment shows its path in a folder named with hex digits and
                // hyphens, plus its text/plain type.
                Assert.Matches(new Regex(@"\[opens\] .*/Files/[0-9a-f-]+/quote\.txt \(text/plain\)"), phone.Screen);
                // As in the outbox, the remove action is the item numbered right after the file's
                // row.
                phone.Do((phone.Item("old-quote.txt") + 1).ToString());
                Assert.DoesNotContain("old-quote.txt", phone.Screen);
                Assert.Contains("[tap] quote.txt | Tap to open file", phone.Screen);

                phone.Tap("\"Submit\"");
                phone.Do("1");
                Assert.Contains("Task submission was successful.", phone.Screen);
                phone.Do("1");
            }
            // Single asserts that only the kept file reached the portal; the removed and refused
            // ones did not.
            var file = PortalRow("tasks", "Title", title)["allFiles"].AsArray().Single();
            Assert.Equal("quote.txt", (string)file["SourceFilename"]);
            // The portal holds FileSize as text, so the local length is compared as a string.
            Assert.Equal(new FileInfo(kept).Length.ToString(), (string)file["FileSize"]);
            var stored = PortalRow("files", "ID", (long)file["ID"]);
            // The files collection keeps the content in Base64; it is decoded as UTF-8 to compare
            // with what was written.
            Assert.Equal("Towbar quote " + title, Encoding.UTF8.GetString(Convert.FromBase64String((string)stored["Base64"])));
        }

        [Fact]
        public void CachableAttachmentIsDownloadedFirstThenOpenedFromTheCache()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // This row comes from the portal's own data, not from a row planted by the test.
                phone.Tap("row: Safe work procedure");
                phone.Tap("procedure.txt | 72 | Tap to download file");
                Assert.Contains("--- alert: Permission request ---", phone.Screen);
                // Allowing storage starts the download; the file is not opened yet.
                phone.Do("1");
                Assert.DoesNotContain("[opens]", phone.Screen);
                Assert.Contains("[tap] procedure.txt | 72 | Tap to open file", phone.Screen);
                phone.Tap("procedure.txt | 72 | Tap to open file");
                // The second tap opens the cached copy through a content URI. Group 1 captures the
                // local path after the authority, so the test can read the cached file itself.
                var opened = Regex.Match(phone.Screen, @"\[opens\] \S+ content://[^/]+(/.*/cache/files/\S+/procedure\.txt) \(text/plain\)");
                Assert.True(opened.Success, phone.Screen);
                Assert.StartsWith("Safe work procedure", File.ReadAllText(opened.Groups[1].Value));
            }
        }

        // Add → Add file, storage allowed once, and the file picker given the path.
        static void AddFile(Phone phone, string path)
        {
            phone.Tap("[Add]");
            phone.Tap("Add file");
            // The permission alert may or may not appear, e.g. on a second file added by the same
            // phone, so it is answered only when shown.
            if (phone.Shows("--- alert: Permission request ---"))
            {
                phone.Do("1");
            }
            Assert.Contains("--- prompt: Pick a file ---", phone.Screen);
            // The path is typed as the answer to the file prompt.
            phone.Do(path);
        }

        static JsonObject NewTask(string title)
        {
            // The null fields leave the task open with no result, assignee or closing time, so the
            // edit test can close it.
            return new JsonObject
            {
                ["customerID"] = 3, ["equipmentID"] = 729, ["Title"] = title, ["Particulars"] = "", ["Notes"] = "", ["Priority"] = 3, ["PriorityStr"] = "3",
                ["taskTypeID"] = 1, ["taskResultID"] = null, ["assignedToUserID"] = null, ["isClosed"] = 0, ["ClosedDateTimeString"] = null,
                ["AddedDateTimeString"] = "2026-11-02 08:00:00", ["TaskAddedByString"] = "Sam Tech", ["allFiles"] = new JsonArray()
            };
        }

        // A row of the test's own in the portal's data, as if another phone had sent it.
        static long AddRow(string collection, JsonObject row)
        {
            var id = ++nextRowID;
            // Overwrites any ID the row already has, so planted rows cannot collide with each
            // other.
            row["ID"] = id;
            // Appends to the portal's live data, so the next phone's requests see the row.
            Phone.Data.Data[collection].AsArray().Add(row);
            return id;
        }

        static JsonObject PortalRow(string collection, string key, object value, bool required = true)
        {
            // Matches by text form, so a long ID or a title both compare; rows without the key
            // give null and never match.
            var row = Phone.Data.Data[collection].AsArray().OfType<JsonObject>().FirstOrDefault(r => r[key]?.ToString() == value.ToString());
            Assert.True(row != null || !required, "the portal holds no " + collection + " row with " + key + " " + value);
            return row;
        }

        // The number of the first item after the label line text.
        static int FieldUnder(Phone phone, string label)
        {
            // Same lookup as in the outbox tests, e.g. a "  Odometer" line followed by "  14. ..."
            // yields 14.
            var match = Regex.Match(phone.Screen, "^\\s+" + Regex.Escape(label) + "\\r?\\n\\s*(\\d+)\\. ", RegexOptions.Multiline);
            Assert.True(match.Success, "no field under \"" + label + "\":\n" + phone.Screen);
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// Eight hex digits of a new GUID, enough to keep this test's rows apart from earlier ones
        /// in the shared portal.
        /// </summary>
        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
