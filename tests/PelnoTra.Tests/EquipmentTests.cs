/*
 * Drives the equipment, tag, note and resource screens through a Phone session, then reads the
 * portal's rows to check what was stored. Tests that write wrap their body in Keeping. Keeping
 * deep-clones one collection of the shared Phone.Data.Data first and puts the clone back in a
 * finally block, so the seed rows return even after a failure. Tests that only read skip Keeping.
 * Row finds a row by ID or by Name.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The equipment jobs: a tag's comment and location, pairing a tag, a note, the details, the
    /// assignment, the specifications, and a resource. They change seed rows of the one portal of
    /// the run, so each test puts its collection back as it found it.
    /// </summary>
    public class EquipmentTests
    {
        [Fact]
        public void EditingATagStoresItsCommentAndTheCurrentLocation()
        {
            Keeping("equipmentTags", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("PT-0002");
                    phone.Tap("\"Edit\"");
                    phone.Type("Editor:", "Under the counterweight cover");
                    // The location that the current-location tap should fill in is supplied
                    // through this variable. It is cleared in finally so later tests see none,
                    // even if the tap fails.
                    Environment.SetEnvironmentVariable("PELNOTRA_LOCATION", "-36.8501,174.7702");
                    try
                    {
                        phone.Tap("[Current location]");
                        // The tap must first ask for location permission, and "1" grants it before
                        // the coordinates fill in.
                        Assert.Contains("Allow the app to use location?", phone.Screen);
                        phone.Do("1");
                    }
                    finally
                    {
                        Environment.SetEnvironmentVariable("PELNOTRA_LOCATION", null);
                    }
                    Assert.Contains("DecimalEntry: \"-36.8501\"", phone.Screen);
                    Assert.Contains("DecimalEntry: \"174.7702\"", phone.Screen);
                    phone.Tap("\"Save\"");
                    // The first "1" answers the prompt after Save and brings up the success alert.
                    // The second dismisses it and returns to the home list.
                    Assert.Contains("Tag save was successful.", phone.Do("1"));
                    // The home row shows the tag, its paired equipment and the new comment
                    // together.
                    Assert.Contains("PT-0002 | 1304: Kobelco 7150 150T Crawler Crane | Under the counterweight cover", phone.Do("1"));
                }

                // 402 is this tag's row ID. Both coordinates must be stored as numbers, and a
                // position time must be recorded as well.
                var tag = Row("equipmentTags", 402);
                Assert.Equal("Under the counterweight cover", tag["Comment"].ToString());
                Assert.Equal(-36.8501, tag["PositionLatitude"].GetValue<double>());
                Assert.Equal(174.7702, tag["PositionLongitude"].GetValue<double>());
                Assert.False(string.IsNullOrEmpty(tag["PositionDateTimeString"]?.ToString()));
            });
        }

        [Fact]
        public void TagLocationShowsOnTheMapOnlyWithBothCoordinatesAndClears()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("PT-0001");
                // The map button is offered because this tag starts with both coordinates set.
                Assert.Contains("[Show on map]", phone.Tap("\"Edit\""));
                // The map opens at latitude then longitude, labelled with the paired equipment.
                Assert.Contains("[map] open -36.8485,174.7633 729: Toyota Caldina Car [ENZ625]", phone.Tap("[Show on map]"));
                Assert.Contains("Inside the driver door pillar", phone.Screen);

                // Clear must remove both coordinates and, with them, the map button.
                phone.Tap("[Clear]");
                Assert.DoesNotContain("[Show on map]", phone.Screen);
                Assert.DoesNotContain("-36.8485", phone.Screen);

                // One coordinate alone is not a place on the map.
                phone.Type("DecimalEntry", "174.7633");
                Assert.DoesNotContain("[Show on map]", phone.Screen);
            }
        }

        [Fact]
        public void PairingAnUnpairedTagStoresItsEquipment()
        {
            Keeping("equipmentTags", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    Assert.Contains("PT-0003 | Not paired", phone.Screen);
                    phone.Tap("PT-0003");
                    phone.Tap("\"Edit\"");
                    // Change pairing opens a pairing page for this tag. Tapping an equipment row
                    // returns to the edit page with that equipment picked.
                    Assert.Contains("=== Pairing tag PT-0003 ===", phone.Tap("[Change pairing]"));
                    Assert.Contains("512: Toyota Hilux SR5 Ute [LKP512]", phone.Tap("512: Toyota Hilux"));
                    Assert.Contains("=== Edit tag ===", phone.Screen);
                    phone.Tap("\"Save\"");
                    Assert.Contains("Tag save was successful.", phone.Do("1"));
                    Assert.Contains("PT-0003 | 512: Toyota Hilux SR5 Ute [LKP512]", phone.Do("1"));

                    // A save that leaves the home list as it was still leaves the list's customer to the pages opened from it.
                    phone.Tap("PT-0001");
                    phone.Tap("\"Edit\"");
                    phone.Tap("\"Save\"");
                    phone.Do("1");
                    phone.Do("1");
                    phone.Tap("PT-0002");
                    phone.Tap("\"Edit\"");
                    // The second tag's pairing list must still offer the customer's equipment
                    // after the save that changed nothing.
                    Assert.Contains("915T: Isuzu NPR Truck [TRL915]", phone.Tap("[Change pairing]"));
                }

                // The pairing is stored as equipment 512 on tag row 403.
                Assert.Equal("512", Row("equipmentTags", 403)["equipmentID"].ToString());
            });
        }

        [Fact]
        public void PairingSearchPicksTheFirstMatchSaysWhenNoneMatchesAndClears()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("PT-0001");
                phone.Tap("\"Edit\"");
                phone.Tap("[Change pairing]");

                // A search with no match raises an alert and a message, and "1" dismisses the
                // alert.
                Assert.Contains("--- alert: No match found ---", phone.Type("[Search]", "bulldozer"));
                Assert.Contains("No entry was found matching the search criteria", phone.Screen);
                phone.Do("1");

                // "kobelco" matches the crane and the excavator; the crane comes first.
                phone.Type("[Search]", "kobelco");
                // A matching search returns to the edit page at once, with the first match picked.
                Assert.Contains("=== Edit tag ===", phone.Screen);
                Assert.Contains("1304: Kobelco 7150 150T Crawler Crane", phone.Screen);

                phone.Tap("[Change pairing]");
                // Clear in the pairing list unpairs the tag, so the edit page shows N/A.
                phone.Tap("Clear");
                Assert.Contains("=== Edit tag ===", phone.Screen);
                Assert.Contains("N/A", phone.Screen);
            }
        }

        [Fact]
        public void EquipmentNoteIsSubmitted()
        {
            Keeping("equipmentNotes", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("77: Isuzu FVZ");
                    phone.Tap("Note");
                    phone.Tap("\"Edit\"");
                    phone.Type("Editor:", "Gearbox noisy in third");
                    phone.Tap("\"Submit\"");
                    Assert.Contains("Note submission was successful.", phone.Do("1"));
                    Assert.Contains("Note | Gearbox noisy in third", phone.Do("1"));
                }

                // The note is found by its equipmentID. Single fails unless exactly one note
                // exists for equipment 77.
                var note = Phone.Data.Data["equipmentNotes"].AsArray().OfType<JsonObject>().Single(n => n["equipmentID"]?.ToString() == "77");
                Assert.Equal("Gearbox noisy in third", note["Notes"].ToString());
            });
        }

        [Fact]
        public void EquipmentDetailsAreSaved()
        {
            Keeping("equipment", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("729: Toyota Caldina Car [ENZ625] | Car");
                    phone.Tap("Details");
                    phone.Tap("\"Edit\"");
                    phone.Type("\"Pool car\"", "Pool car, booked weekly");
                    phone.Type("\"ENZ625\"", "ENZ626");
                    phone.Tap("\"Save\"");
                    // Save asks for confirmation first, and "1" confirms it.
                    Assert.Contains("--- alert: Save equipment? ---", phone.Screen);
                    Assert.Contains("Equipment save was successful.", phone.Do("1"));
                    // The success screen shows the equipment's ID as its reference.
                    Assert.Contains("(Ref: 729)", phone.Screen);
                    Assert.Contains("Details | Car, Main yard | Pool car, booked weekly", phone.Do("1"));
                }

                var equipment = Row("equipment", 729);
                Assert.Equal("Pool car, booked weekly", equipment["Annotation"].ToString());
                Assert.Equal("ENZ626", equipment["Rego"].ToString());
            });
        }

        [Fact]
        public void EquipmentAssignmentIsSaved()
        {
            Keeping("equipment", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("880: Kobelco SK200");
                    phone.Tap("Assignment");
                    phone.Tap("\"Edit\"");
                    phone.Type("\"Stood down\"", "In service");
                    phone.Type("\"Harbour site\"", "Main yard");
                    // Typing a user's name into the operator picker selects that user.
                    phone.Type("Picker : \"\" {1) Test User", "Sam Tech");
                    phone.Tap("\"Save\"");
                    Assert.Contains("Equipment assignment save was successful.", phone.Do("1"));
                    Assert.Contains("Assignment | Main yard | In service", phone.Do("1"));
                }

                var equipment = Row("equipment", 880);
                // The picked state and site are stored by ID, and each is 1 here.
                Assert.Equal("1", equipment["equipmentStateID"].ToString());
                Assert.Equal("1", equipment["equipmentSiteID"].ToString());
                // The stored operator ID must equal the ID of the user row with that name.
                Assert.Equal(Row("users", "Sam Tech")["ID"].ToString(), equipment["equipmentOperatorID"].ToString());
            });
        }

        [Fact]
        public void EquipmentSpecificationsAreSavedWithAnEditedAndAnAddedRow()
        {
            Keeping("equipment", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("1304: Kobelco 7150 150T Crawler Crane | Crawler crane");
                    phone.Tap("Specifications");
                    // The existing boom length is edited in place, and Add appends a blank row
                    // whose type and value are then typed.
                    phone.Type("\"76 m\"", "80 m");
                    phone.Tap("Add");
                    phone.Type("[Type]", "Jib length");
                    phone.Type("\"\" [Value]", "20 m");
                    phone.Tap("\"Save\"");
                    Assert.Contains("Equipment specifications save was successful.", phone.Do("1"));
                    Assert.Contains("Specifications | Capacity: 150 t, Boom length: 80 m, Jib length: 20 m", phone.Do("1"));
                }

                var specifications = Row("equipment", 1304)["allEquipmentSpecifications"].AsArray().OfType<JsonObject>()
                    .Select(s => s["SpecificationType"] + "=" + s["StringValue"]);
                // The stored rows keep their order: the two existing specifications come first and
                // the added row comes last.
                Assert.Equal(new[] { "Capacity=150 t", "Boom length=80 m", "Jib length=20 m" }, specifications);
            });
        }

        [Fact]
        public void NewResourceIsSubmitted()
        {
            Keeping("resources", () =>
            {
                using (var phone = new Phone())
                {
                    phone.SignIn();
                    phone.Tap("New resource");
                    phone.Tap("\"Edit\"");
                    // Title, resource type and description are the page's first three items.
                    phone.Do("1 Forklift licence (Sam Tech)");
                    phone.Do("2 Licence");
                    phone.Do("3 Counterbalance forklift");
                    // Submit asks for confirmation first, and "1" confirms it.
                    phone.Tap("\"Submit\"");
                    Assert.Contains("--- alert: Submit resource? ---", phone.Screen);
                    Assert.Contains("Resource submission was successful.", phone.Do("1"));
                    Assert.Contains("Forklift licence (Sam Tech) | Licence | Counterbalance forklift", phone.Do("1"));
                }

                var resource = Phone.Data.Data["resources"].AsArray().OfType<JsonObject>().Single(r => r["Title"]?.ToString() == "Forklift licence (Sam Tech)");
                Assert.Equal("Licence", resource["ResourceType"].ToString());
                Assert.Equal("Counterbalance forklift", resource["Description"].ToString());
                // No field on the page sets the customer, yet the stored row must carry customerID
                // 3.
                Assert.Equal("3", resource["customerID"].ToString());
            });
        }

        static JsonObject Row(string collection, long id)
        {
            // IDs are compared as strings, so a row matches whether its ID node holds a number or
            // a string. Single throws unless exactly one row matches.
            return Phone.Data.Data[collection].AsArray().OfType<JsonObject>().Single(row => row["ID"].ToString() == id.ToString());
        }

        static JsonObject Row(string collection, string name)
        {
            // The null-conditional skips rows that have no Name. Single throws unless exactly one
            // row has this name.
            return Phone.Data.Data[collection].AsArray().OfType<JsonObject>().Single(row => row["Name"]?.ToString() == name);
        }

        // The portal serves the whole run: what a test stores in seed rows is put back for the tests after it.
        static void Keeping(string collection, Action test)
        {
            // DeepClone gives a copy that the test's changes to the live nodes cannot reach.
            var seed = Phone.Data.Data[collection].DeepClone();
            try
            {
                test();
            }
            finally
            {
                // The whole collection is replaced, so rows the test added, removed or edited are
                // all undone.
                Phone.Data.Data[collection] = seed;
            }
        }
    }
}
