using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// Opening the portal's URLs from the server-driven lists: each reply opens the page of what it
    /// holds, a redirect is followed to the page it leads to, and an error reply is shown.
    /// </summary>
    public class ListNavigationTests
    {
        static void Opens(Phone phone, string row, params string[] shown)
        {
            phone.Tap(row);
            foreach (var text in shown)
            {
                Assert.True(phone.Shows(text), "\"" + text + "\" not shown after opening \"" + row + "\":\n" + phone.Screen);
            }
            phone.Do("back");
        }

        [Fact]
        public void UrlOpensThePageOfWhatItsReplyHolds()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("tester@demo.example", "CorrectPassword123");
                // A list (allPageEntities) opens another list page.
                phone.Tap("729: Toyota Caldina Car [ENZ625] | Car, Main yard");
                Assert.Contains("=== 729: Toyota Caldina Car [ENZ625] ===", phone.Screen);
                Assert.Contains("-- Service logs --", phone.Screen);

                Opens(phone, "Equipment Pre-Start Check | Every question type", "=== Equipment Pre-Start Check ===");
                Opens(phone, "2026-10-02 - Tyre change", "Log type", "Tread depth (mm):");
                Opens(phone, "Replace exhaust", "Task Type", "Exhaust blowing at the manifold joint");
                Opens(phone, "Details", "Car number", "Model Extension");
                Opens(phone, "Assignment", "Parent equipment", "Association genus");
                Opens(phone, "Specifications", "Cylinders", "Engine size");
                Opens(phone, "Note", "Notes:");
                Opens(phone, "Tag", "Tag value:", "PT-0001");

                phone.Do("back");
                Opens(phone, "Safe work procedure", "Resource Type:", "Before working on any machine");

                // Without a user the portal redirects the home list to the signed-in user's; the
                // list it leads to is pushed over the root one.
                phone.Do("push getCheckPageEntities.php");
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.Contains("729: Toyota Caldina Car", phone.Screen);
                phone.Do("back");
                Assert.Contains("=== Home ===", phone.Screen);

                // An error reply is shown, and nothing opens.
                phone.Do("push noSuchPage.php");
                Assert.Contains("--- alert: Error", phone.Screen);
                Assert.Contains("Server request failed", phone.Screen);
                phone.Tap("OK");
                Assert.Contains("=== Home ===", phone.Screen);
            }
        }
    }
}
