/*
 * Drives the app through a Phone on the seeded check form of equipment 915, and checks both what
 * the open page's view model holds and what the portal stored. Each test starts from OpenForm,
 * which signs in, opens the truck's form row and taps Edit. Below and Above turn visible text into
 * the item number that Phone.Do expects, and Answer sends that number followed by a value. Data
 * reads an answer straight from the FormPageViewModel of the page in front. Stored and Row find
 * the saved response in the portal's JSON store by the reference number parsed from the success
 * alert.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using PelnoTra.Models;
using PelnoTra.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The check form jobs on the seed's "Equipment Pre-Start Check", which holds every element
    /// type: fill in and submit, save a draft, delete a draft, and the actions of a question.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// The text of the form's row on the truck's list, matched by Tap in OpenForm.
        /// </summary>
        const string FormRow = "Equipment Pre-Start Check | Every question type";

        [Fact]
        public void EveryAnswerKindReachesTheAnswerAndIsSubmitted()
        {
            // The numbers 1011 to 1038 are the form element IDs of the seeded form; Data and Row
            // look answers up by them.
            using (var phone = OpenForm())
            {
                // Nothing answered: the first required question stops the submit.
                phone.Tap("\"Submit\"");
                Assert.Contains("Missing response(s)", phone.Screen);
                // Item 1 answers the missing-response alert, so the form page is in front again
                // before answering starts.
                phone.Do("1");

                // Text, text area, number, decimal, date and time.
                Answer(phone, "Operator name", "Entry:", "Sam Tech");
                Answer(phone, "Notes for the next shift", "Editor:", "Oil is low");
                // The hour meter goes through a DecimalEntry but its whole number is read back
                // from NumericValue, while the fuel figure 12.5 is read from FloatValue.
                Answer(phone, "Hour meter reading", "DecimalEntry:", "1234");
                Answer(phone, "Fuel added (litres)", "DecimalEntry:", "12.5");
                Answer(phone, "Date of check", "Date:", "2026-12-01");
                Answer(phone, "Time of check", "ExtendedTimePicker:", "07:30");
                // Each answer is read back from the view model by element ID rather than from the
                // screen, so these checks hold even if the displayed text is formatted
                // differently.
                Assert.Equal("Sam Tech", Data(1011).StringValue);
                Assert.Equal("Oil is low", Data(1012).StringValue);
                Assert.Equal(1234, Data(1013).NumericValue);
                Assert.Equal(12.5, Data(1014).FloatValue);
                Assert.Equal(new DateTime(2026, 12, 1), Data(1015).DateValue?.Date);
                Assert.Equal(new TimeSpan(7, 30, 0), Data(1016).TimeValue);
                Assert.All(new long[] { 1011, 1012, 1013, 1014, 1015, 1016 }, id => Assert.True(Data(id).IsComplete));

                // A binary question opens its branch, whose required photo question then shows.
                Assert.False(phone.Shows("Photo of the damage"));
                // Before Yes is tapped, the photo question is off the screen and 1018 is
                // incomplete; BitValue 1 then both completes it and sets BranchIsTriggered.
                Assert.False(Data(1018).IsComplete);
                phone.Do(Below(phone, "Any damage found?", "[Yes]"));
                Assert.Equal(1, Data(1018).BitValue);
                Assert.True(Data(1018).IsComplete);
                Assert.True(Data(1018).BranchIsTriggered);
                Assert.True(phone.Shows("Photo of the damage"));
                Assert.False(Data(1020).IsComplete);
                phone.Do(Below(phone, "Photo of the damage", "[Add photo]"));
                GivePhoto(phone);
                // GivePhoto supplies a PNG, yet the listed file ends in .jpg, and the portal later
                // holds it as damage.jpg.
                Assert.Contains(".jpg) | Last edited", phone.Screen);
                Assert.True(Data(1020).IsComplete);
                Answer(phone, "Describe the damage", "Editor:", "Scratched door");

                // A triggered answer shows its message and comment prompt; a rejected one asks for a photo.
                phone.Do(Below(phone, "Fluid leaks under the machine?", "[Yes]"));
                Assert.Contains("Where is the leak? | Report leaks to the workshop before use.", phone.Screen);
                Answer(phone, "Fluid leaks under the machine?", "Editor:", "Rear axle");
                Assert.Equal("Rear axle", Data(1023).CommentValue);
                // Fail on Brakes marks 1024 rejected and asks for a photo; it stays rejected so
                // the later submit can be seen stopped by it.
                phone.Do(Below(phone, "Brakes", "[Fail]"));
                Assert.Contains("Photograph the fault", phone.Screen);
                Assert.True(Data(1024).IsRejected);

                // Slider (its lowest notch triggers a comment), select, radio select and checklist.
                Answer(phone, "Overall condition", "Slider:", "2");
                // Going from notch 2 to notch 1 shows the comment prompt for the lowest notch, and
                // notch 3 removes it; notch 3 stores both NumericValue 3 and the code GOOD.
                Answer(phone, "Overall condition", "Slider:", "1");
                Assert.Contains("Why is it poor?", phone.Screen);
                Answer(phone, "Overall condition", "Slider:", "3");
                Assert.DoesNotContain("Why is it poor?", phone.Screen);
                Assert.Equal(3, Data(1032).NumericValue);
                Assert.Equal("GOOD", Data(1032).StringValue);
                // The input text here is "Picker" with no colon, unlike the other inputs; choosing
                // Diesel stores NumericValue 1.
                Answer(phone, "Fuel type", "Picker", "Diesel");
                Assert.Equal(1, Data(1033).NumericValue);
                phone.Do(Below(phone, "Shift", "[Night]"));
                Assert.Equal(2, Data(1034).NumericValue);
                Assert.True(Data(1034).IsComplete);
                // The checklist starts complete with its default BKT; unticking Bucket leaves it
                // empty and incomplete, and ticking Hammer makes HAM its only value.
                Assert.Equal(new[] { "BKT" }, Data(1035).MultiValue.Select(v => v.StringValue));
                Assert.True(Data(1035).IsComplete);
                phone.Do(Below(phone, "Attachments fitted", "[Bucket]"));
                Assert.False(Data(1035).IsComplete);
                phone.Do(Below(phone, "Attachments fitted", "[Hammer]"));
                Assert.Equal(new[] { "HAM" }, Data(1035).MultiValue.Select(v => v.StringValue));
                Assert.True(Data(1035).IsComplete);

                // Terms and conditions, and the signature drawn on its pad.
                phone.Do(Below(phone, "Site rules", "[I agree]"));
                Assert.True(Data(1037).IsComplete);
                Assert.False(Data(1038).IsComplete);
                // The signature's [tap] item sits above the retention note's row, so Above
                // searches upward from that line.
                phone.Do(Above(phone, "Keep this record for 12 months.", "[tap]"));
                Assert.Contains("=== Signature ===", phone.Screen);
                phone.Tap("[tap]");
                Assert.Contains("--- prompt: Sign here ---", phone.Screen);
                // The x,y pairs are the stroke drawn on the pad; Confirm stores it as a signature_
                // file and completes 1038.
                phone.Do("10,10 40,30 80,10 120,40");
                phone.Tap("[Confirm]");
                Assert.Contains("signature_", phone.Screen);
                Assert.True(Data(1038).IsComplete);

                // The rejected answer stops the submit until it is changed.
                phone.Tap("\"Submit\"");
                Assert.Contains("Invalid response(s)", phone.Screen);
                phone.Do("1");
                // With nothing missing, the submit is stopped by the rejected Brakes answer alone;
                // switching it to Pass clears IsRejected.
                phone.Do(Below(phone, "Brakes", "[Pass]"));
                Assert.False(Data(1024).IsRejected);

                phone.Tap("\"Submit\"");
                Assert.Contains("--- alert: Submit form? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("Form submission was successful.", phone.Screen);
                // The reference number comes from the success alert text, e.g. "(Ref: 57)" gives
                // 57, and is the ID under which the portal stores the response.
                long id = long.Parse(Regex.Match(phone.Screen, @"\(Ref: (\d+)\)").Groups[1].Value);
                phone.Do("1");
                Assert.Contains("-- Submitted forms --", phone.Screen);

                // The stored response keeps the submitted status and equipment 915, with each
                // answer in the column for its kind.
                JsonObject response = Stored(id);
                Assert.Equal("submitted", (string)response["status"]);
                Assert.Equal(915, (long)response["equipmentID"]);
                Assert.Equal("Sam Tech", (string)Row(response, 1011)["StringValue"]);
                Assert.Equal("Oil is low", (string)Row(response, 1012)["StringValue"]);
                Assert.Equal(1234, (int)Row(response, 1013)["NumericValue"]);
                Assert.Equal(12.5, (double)Row(response, 1014)["FloatValue"]);
                Assert.StartsWith("2026-12-01", (string)Row(response, 1015)["DateValue"]);
                // The time has no column of its own and travels inside DateValue, so only "07:30"
                // is looked for.
                Assert.Contains("07:30", (string)Row(response, 1016)["DateValue"]);
                Assert.Equal(1, (int)Row(response, 1018)["BitValue"]);
                Assert.Equal("Scratched door", (string)Row(response, 1021)["StringValue"]);
                Assert.Equal("Rear axle", (string)Row(response, 1023)["CommentValue"]);
                // Pass on Brakes is stored as BitValue 1.
                Assert.Equal(1, (int)Row(response, 1024)["BitValue"]);
                Assert.Equal("GOOD", (string)Row(response, 1032)["StringValue"]);
                Assert.Equal(1, (int)Row(response, 1033)["NumericValue"]);
                Assert.Equal(2, (int)Row(response, 1034)["NumericValue"]);
                Assert.Equal("HAM", (string)Row(response, 1035)["MultiValue"].AsArray().Single()["StringValue"]);
                Assert.Equal(1, (int)Row(response, 1037)["BitValue"]);
                // The photos were uploaded after the answers.
                Assert.Contains(Row(response, 1020)["allPhotos"].AsArray(), p => ((string)p["SourceURL"]).EndsWith("damage.jpg") && (bool)p["Submitted"]);
                Assert.Contains(Row(response, 1038)["allPhotos"].AsArray(), p => ((string)p["SourceURL"]).Contains("signature_") && (bool)p["Submitted"]);

                // The submitted form opens again with its answers, for viewing only.
                phone.Tap("Submitted " + (string)response["savedAt"]);
                Assert.Contains("Entry: \"Sam Tech\" (disabled)", phone.Screen);
                Assert.DoesNotContain("\"Edit\"", phone.Screen);
                Assert.DoesNotContain("\"Save\"", phone.Screen);
                Assert.DoesNotContain("\"Submit\"", phone.Screen);
            }
        }

        [Fact]
        public void SavedDraftAppearsInTheListsAndOpensAgain()
        {
            using (var phone = OpenForm())
            {
                // Forks is ticked before the first save, so the checklist holds BKT and FRK.
                phone.Do(Below(phone, "Attachments fitted", "[Forks]"));
                // SaveDraft also types the operator name, which the stored row then carries.
                long id = SaveDraft(phone, "Draft Person");
                JsonObject response = Stored(id);
                Assert.Equal("saved", (string)response["status"]);
                Assert.Equal("Draft Person", (string)Row(response, 1011)["StringValue"]);

                Assert.Contains("-- Saved forms --", phone.Screen);
                // The saved draft is found in the list by "Saved " followed by its stored savedAt.
                phone.Tap("Saved " + (string)response["savedAt"]);
                Assert.Contains("Entry: \"Draft Person\"", phone.Screen);
                Assert.Contains("ActionButton: \"Delete\"", phone.Screen);

                // Saved again and again, the checklist keeps its default and the added answer once each.
                for (int i = 0; i < 2; i++)
                {
                    phone.Tap("\"Edit\"");
                    SaveDraft(phone, "Draft Person");
                    // savedAt is read fresh on each pass because the row is found again by the
                    // time of the latest save.
                    phone.Tap("Saved " + (string)Stored(id)["savedAt"]);
                }
                Assert.Equal(new[] { "BKT", "FRK" }, Row(Stored(id), 1035)["MultiValue"].AsArray().Select(v => (string)v["StringValue"]));

                // Saved offline, the draft waits in the outbox and opens there for reading only.
                phone.Tap("\"Edit\"");
                // Going offline before Save queues the draft in the outbox instead of storing it
                // on the portal.
                phone.Do("offline");
                phone.Tap("\"Save\"");
                phone.Do("1");
                Assert.Contains("*Form has been saved offline", phone.Screen);
                phone.Do("1");
                phone.Do("menu");
                phone.Tap("Outbox");
                phone.Tap("Waiting for a connection");
                Assert.Contains("Entry: \"Draft Person\" (disabled)", phone.Screen);
                Assert.DoesNotContain("\"Save\"", phone.Screen);
                Assert.DoesNotContain("\"Submit\"", phone.Screen);
                // The screen returned by back is the outbox list, and one waiting row there shows
                // the offline save was queued once.
                Assert.Single(Regex.Matches(phone.Do("back"), "Waiting for a connection"));
            }
        }

        [Fact]
        public void SavedDraftIsDeleted()
        {
            using (var phone = OpenForm())
            {
                // savedAt is read before deleting, because Stored returns null afterwards.
                long id = SaveDraft(phone, "Draft To Delete");
                string savedAt = (string)Stored(id)["savedAt"];
                phone.Tap("Saved " + savedAt);

                phone.Tap("\"Delete\"");
                Assert.Contains("--- alert: Delete saved form? ---", phone.Screen);
                phone.Do("1");
                Assert.Contains("--- alert: Form delete successful ---", phone.Screen);
                phone.Do("1");

                // The deletion is checked twice: the list row is gone and the portal holds no
                // response with that ID.
                Assert.DoesNotContain("Saved " + savedAt, phone.Screen);
                Assert.Null(Stored(id));
            }
        }

        [Fact]
        public void QuestionActionsAndViewsOfTheForm()
        {
            using (var phone = OpenForm())
            {
                // A photo taken for a question that allows one.
                phone.Do(Below(phone, "Tyre or track condition", "[⋮]"));
                phone.Do("Take photo");
                GivePhoto(phone);
                Assert.Contains(".jpg) | Last edited", phone.Screen);
                // Only media paths not marked for deletion are counted, and exactly one remains.
                Assert.Single(Data(1028).MediaFilePaths.Where(p => !p.Delete));

                // A comment added by hand, then removed.
                phone.Do(Below(phone, "Daily greasing", "[⋮]"));
                phone.Do("Add comment");
                Answer(phone, "Daily greasing", "Editor:", "Greased pins");
                Assert.Equal("Greased pins", Data(1026).CommentValue);
                // Remove comment sets CommentValue back to null and takes the text off the screen.
                phone.Do(Below(phone, "Daily greasing", "[⋮]"));
                phone.Do("Remove comment");
                Assert.Null(Data(1026).CommentValue);
                Assert.DoesNotContain("Greased pins", phone.Screen);

                // A date cleared again.
                Answer(phone, "Date of check", "Date:", "2026-12-01");
                Assert.True(Data(1015).IsComplete);
                // Clear value empties DateValue and makes the question incomplete again.
                phone.Do(Below(phone, "Date of check", "[⋮]"));
                phone.Do("Clear value");
                Assert.Null(Data(1015).DateValue);
                Assert.False(Data(1015).IsComplete);

                // The form's image, embedded file (downloaded on the first tap) and link.
                phone.Tap("[tap] (image " + Environment.GetEnvironmentVariable("PELNOTRA_API_URL") + "files/1/green.png)");
                AllowPermissions(phone);
                Assert.Contains("[opens]", phone.Screen);
                Assert.Contains("green.png", phone.Screen);
                phone.Tap("procedure.txt");
                // The second tap is the one whose result is checked, the [opens] line with a path
                // ending in procedure.txt.
                phone.Tap("procedure.txt");
                Assert.Matches(@"\[opens\] .*procedure\.txt", phone.Screen);
                phone.Tap("[tap] Safe work procedure");
                // The link is handed to the browser at the portal's files address instead of being
                // opened in the app.
                Assert.Contains("[browser] open " + Environment.GetEnvironmentVariable("PELNOTRA_API_URL") + "files/4/procedure.txt", phone.Screen);
            }
        }

        // Signs in and opens the form, for a truck that other tests leave alone, in editing mode.
        static Phone OpenForm()
        {
            var phone = new Phone();
            phone.SignIn();
            // Below limits the search to rows after the Vehicles header.
            phone.Do(Below(phone, "-- Vehicles --", "915T: Isuzu NPR Truck"));
            phone.Tap(FormRow);
            phone.Tap("\"Edit\"");
            return phone;
        }

        /// <summary>
        /// Types the operator name, saves through the confirm alert and returns the reference
        /// number from the success alert. The final Do dismisses that alert, after which the tests
        /// expect the list with the Saved forms group.
        /// </summary>
        static long SaveDraft(Phone phone, string name)
        {
            Answer(phone, "Operator name", "Entry:", name);
            phone.Tap("\"Save\"");
            Assert.Contains("--- alert: Save form? ---", phone.Screen);
            phone.Do("1");
            Assert.Contains("Form save successful.", phone.Screen);
            long id = long.Parse(Regex.Match(phone.Screen, @"\(Ref: (\d+)\)").Groups[1].Value);
            phone.Do("1");
            return id;
        }

        // Types the answer into the first item holding input below the question's row.
        static void Answer(Phone phone, string question, string input, string value)
        {
            // Example: if Below returns "14" and value is "Sam Tech", the phone receives "14 Sam
            // Tech".
            phone.Do(Below(phone, question, input) + " " + value);
        }

        // The number of the first item holding text below the line that holds question.
        static string Below(Phone phone, string question, string text)
        {
            var lines = phone.Screen.Split('\n').ToList();
            int start = lines.FindIndex(l => l.Contains(question));
            Assert.True(start >= 0, "no \"" + question + "\" on the screen:\n" + phone.Screen);
            // The search starts on the line after the question, so an item on the question's own
            // line is not picked. If the question is missing, start is -1 and the assert fails
            // with the whole screen in its message.
            return Number(lines.Skip(start + 1).FirstOrDefault(l => IsItem(l, text)), text, phone);
        }

        // The number of the last item holding text above the line that holds row.
        static string Above(Phone phone, string row, string text)
        {
            var lines = phone.Screen.Split('\n').ToList();
            int end = lines.FindIndex(l => l.Contains(row));
            Assert.True(end >= 0, "no \"" + row + "\" on the screen:\n" + phone.Screen);
            // Take(end) keeps only the lines before the row, and LastOrDefault picks the matching
            // item nearest above it.
            return Number(lines.Take(end).LastOrDefault(l => IsItem(l, text)), text, phone);
        }

        /// <summary>
        /// An item line starts with optional spaces, a number, a dot and a space, e.g. "  12.
        /// [Yes]".
        /// </summary>
        static bool IsItem(string line, string text) => Regex.IsMatch(line, @"^\s*\d+\. ") && line.Contains(text);

        static string Number(string line, string text, Phone phone)
        {
            Assert.True(line != null, "no item \"" + text + "\" on the screen:\n" + phone.Screen);
            // Group 1 holds only the digits, so "  12. [Yes]" yields "12"; a null line fails the
            // assert first.
            return Regex.Match(line, @"^\s*(\d+)\.").Groups[1].Value;
        }

        // Answers the permission requests, then gives the camera or library a small PNG.
        static void GivePhoto(Phone phone)
        {
            AllowPermissions(phone);
            Assert.Contains("Path of the photo", phone.Screen);
            // An 8 by 8 red bitmap is encoded as PNG at quality 100 in the phone's data folder,
            // and its path answers the photo prompt.
            string path = Path.Combine(phone.DataFolder, "damage.png");
            using (var bitmap = new SkiaSharp.SKBitmap(8, 8))
            {
                bitmap.Erase(SkiaSharp.SKColors.Red);
                using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            phone.Do(path);
        }

        static void AllowPermissions(Phone phone)
        {
            // This loops because several permission alerts can follow one another, and each one is
            // answered with item 1.
            while (phone.Shows("--- alert: Permission request ---"))
            {
                phone.Do("1");
            }
        }

        // The answer to the element on the form page in front, as the app holds it.
        static FormResponseData Data(long elementID)
        {
            // The casts need the detail to be a NavigationPage whose current page is bound to a
            // FormPageViewModel, or they throw; Single throws if no answer, or more than one, has
            // the element ID.
            var page = ((NavigationPage)App.MasterDetailPage.Detail).CurrentPage;
            var viewModel = (FormPageViewModel)page.BindingContext;
            return viewModel.EditableModel.ResponseData.Single(d => d.FormElement.ID == elementID);
        }

        // The form response the portal stored under id.
        static JsonObject Stored(long id)
        {
            // FirstOrDefault gives null once the response is gone, which SavedDraftIsDeleted
            // relies on.
            return Phone.Data.Data["formResponses"].AsArray().OfType<JsonObject>().FirstOrDefault(r => (long)r["ID"] == id);
        }

        static JsonObject Row(JsonObject response, long elementID)
        {
            // Single requires each stored response to hold exactly one row per element ID.
            return response["body"]["responseData"].AsArray().OfType<JsonObject>().Single(d => (long)d["formElementID"] == elementID);
        }
    }
}
