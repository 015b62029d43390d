/*
 * Drives the app through a scripted phone session for each account job, then checks both the
 * screen text and the portal's stored rows. Each test opens its own Phone in a using block so it
 * is disposed even when an assertion fails. Tests read or change Phone.Data.Data, the portal
 * collections that every test in the run shares. The helpers create a fresh user under a random
 * username, find a user row by username, read the token the app's shared HTTP client sends, and
 * post straight to a portal script with a chosen token.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The account jobs: signing in and out, a new account, a password reset or change, the menu's
    /// customer and the customers a user manages, contact us, the version check at start, the token
    /// renewed when the portal rejects it, and the app's offline data mode.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void SeedUserSignsInAndSeesTheHomeList()
        {
            using (var phone = new Phone())
            {
                // LoginPage returns the screen text, so the login heading is checked before the
                // parameterless SignIn runs.
                Assert.Contains("=== Login ===", phone.LoginPage());
                phone.SignIn();
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.Contains("Toyota Caldina", phone.Screen);
            }
        }

        [Fact]
        public void SignInWithAWrongPasswordOrAnEmptyFieldKeepsTheLoginPage()
        {
            using (var phone = new Phone())
            {
                phone.LoginPage();
                // Only the username is filled before Login, so the empty password gives error 12.
                // The reply "1" dismisses the alert and must return to the login page.
                phone.Type("[Username]", "sam@demo.example");
                phone.Tap("[Login]");
                Assert.Contains("--- alert: Error 12: Password not specified ---", phone.Screen);
                Assert.Contains("=== Login ===", phone.Do("1"));

                // No Login tap follows here: the wrong-password alert is expected straight after
                // the password is typed.
                phone.Type("[Password]", "NotThePassword");
                Assert.Contains("--- alert: Error 14: Wrong password ---", phone.Screen);
                Assert.Contains("=== Login ===", phone.Do("1"));
            }
        }

        [Fact]
        public void CreateAccountStoresTheNewUser()
        {
            // The N format gives 32 hex digits with no hyphens. This makes the username unique,
            // because the portal data outlives each test.
            var username = "new-" + Guid.NewGuid().ToString("N") + "@demo.example";
            using (var phone = new Phone())
            {
                phone.LoginPage();
                phone.Tap("[Create Account]");
                phone.Type("[First Name]", "Nia");
                phone.Type("[Last Name]", "Newman");
                phone.Type("[Username]", username);
                phone.Type("[Password]", "NewPass55");
                phone.Type("[Repeat Password]", "NewPass55");
                Assert.Contains("User account has been created successfully", phone.Screen);
                Assert.Contains("=== Login ===", phone.Do("1"));
            }
            // Checked after the phone is disposed. The portal row must hold the first and last
            // names joined by a space, and the password exactly as typed.
            var user = User(username);
            Assert.Equal("Nia Newman", (string)user["Name"]);
            Assert.Equal("NewPass55", (string)user["Password"]);
        }

        [Fact]
        public void ResetPasswordSendsTheEmailForAKnownUser()
        {
            using (var phone = new Phone())
            {
                phone.LoginPage();
                phone.Tap("[Reset Password]");
                phone.Type("[Username]", "sam@demo.example");
                Assert.Contains("Password reset email has been sent to the address provided", phone.Screen);
                Assert.Contains("=== Login ===", phone.Do("1"));
            }
        }

        [Fact]
        public void ChangePasswordStoresTheNewPassword()
        {
            // A fresh user is used so that the seed user's password stays unchanged for the tests
            // after this one.
            var username = NewUser("OldPass11");
            using (var phone = new Phone())
            {
                phone.SignIn(username, "OldPass11");
                phone.Do("menu");
                phone.Tap("Change password");
                phone.Type("[Enter Current Password]", "OldPass11");
                phone.Type("[Enter New Password]", "NewPass22");
                phone.Type("[Repeat New Password]", "NewPass22");
                Assert.Contains("Password changed successfully", phone.Screen);
                Assert.Contains("=== Home ===", phone.Do("1"));
            }
            // The portal row, not only the screen, must now hold the new password.
            Assert.Equal("NewPass22", (string)User(username)["Password"]);
        }

        [Fact]
        public void SignOutShowsTheLoginPageAndEndsTheToken()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // Signing in sets the analytics user ID to the seed user's ID, 42. Signing out
                // must clear it to null.
                Assert.Equal("42", Microsoft.AppCenter.AppCenter.UserId);
                // The token is captured before signing out so it can be replayed afterwards.
                var token = Token();
                phone.Do("menu");
                Assert.Contains("=== Login ===", phone.Tap("[Sign out]"));
                Assert.Null(Microsoft.AppCenter.AppCenter.UserId);
                // Replaying the old token must now fail with error ID 4. This shows that signing
                // out ended the token on the portal and not just in the app.
                Assert.Equal(4, (int)JsonNode.Parse(Post("getAllUserCustomers.php", token))["error"]["ID"]);
            }
        }

        [Fact]
        public void MenuHeaderShowsTheCustomerOfTheOpenedPage()
        {
            using (var phone = new Phone())
            {
                phone.SignIn("alex@demo.example", "SampleManager2");
                // This account has customers, but none is picked before a page is opened.
                Assert.Contains("Site: None", phone.Do("menu"));
                phone.Do("menu");
                phone.Tap("Caterpillar 320 Excavator");
                // Opening the equipment page makes that equipment's customer the one the menu
                // shows.
                Assert.Contains("Site: South Earthworks", phone.Do("menu"));
            }
        }

        [Fact]
        public void ManageCustomersAssignsAPotentialCustomer()
        {
            // The new user starts with no customers, so the save below creates the user's only
            // link.
            var username = NewUser("Manage33");
            using (var phone = new Phone())
            {
                phone.SignIn(username, "Manage33");
                phone.Do("menu");
                phone.Tap("Manage sites");
                // The check box is the item after the customer's row.
                phone.Do((phone.Item("East Civil") + 1).ToString());
                phone.Tap("[toolbar] Save");
                Assert.Contains("=== Home ===", phone.Screen);
                Assert.Contains("-- Tasks --", phone.Screen);
                Assert.Contains("Site: East Civil", phone.Do("menu"));
                // NewUser stores the ID as a long, so the cast and the comparison with each link's
                // userID both use long.
                var userID = (long)User(username)["ID"];
                var links = Phone.Data.Data["userCustomers"].AsArray().Where(l => (long)l["userID"] == userID).ToList();
                // Single fails unless exactly one link exists for this user. That link must point
                // to customer 5.
                Assert.Equal(5L, (long)Assert.Single(links)["CustomerID"]);

                // With a second site no customer is picked; the rebuilt home list's cached pass must not send the old one.
                var sent = new System.Collections.Generic.List<string>();
                // The list itself is the subscriber, so Unsubscribe removes exactly this handler.
                // Each customer sent with "UpdateUserCustomer" is recorded by name.
                Xamarin.Forms.MessagingCenter.Subscribe<PelnoTra.ViewModels.BasePageViewModel, PelnoTra.Models.UserCustomer>(sent, "UpdateUserCustomer", (sender, customer) => sent.Add(customer.CustomerName));
                phone.Tap("Manage sites");
                phone.Do((phone.Item("South Earthworks") + 1).ToString());
                phone.Tap("[toolbar] Save");
                Assert.Contains("Site: None", phone.Do("menu"));
                // The handler is removed before the assertion, so a failing test does not leave it
                // subscribed for later tests.
                Xamarin.Forms.MessagingCenter.Unsubscribe<PelnoTra.ViewModels.BasePageViewModel, PelnoTra.Models.UserCustomer>(sent, "UpdateUserCustomer");
                Assert.Empty(sent);
            }
        }

        [Fact]
        public void ContactUsOpensAnEmailToSupport()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Do("menu");
                // Tapping the menu item must produce the email compose line, with both the support
                // address and the enquiry subject.
                Assert.Contains("[email] compose to enquiries@support-desk.example: PelnoTra customer enquiry", phone.Tap("Contact us"));
            }
        }

        [Fact]
        public void VersionCheckAtStartWarnsOnceWhenTheVersionIsBehind()
        {
            // The version rule is shared portal data. Raising the minimum to 99.0 puts the app's
            // version behind it, and the finally block restores the old value.
            var rule = Phone.Data.Data["appVersion"].AsObject();
            var minimum = (string)rule["minAppVersion"];
            rule["minAppVersion"] = "99.0";
            try
            {
                using (var phone = new Phone())
                {
                    // The menu's start alert may come before or after the version's.
                    var screens = phone.Screen;
                    // At most three alerts are dismissed with "1", and every screen is collected,
                    // until the login page shows. This covers both possible orders of the start
                    // alerts.
                    for (int i = 0; i < 3 && !phone.Screen.Contains("=== Login ==="); i++)
                    {
                        screens += phone.Do("1");
                    }
                    // Across all collected screens the update alert must appear exactly once.
                    Assert.Single(Regex.Matches(screens, "--- alert: An update is required. ---"));
                    Assert.Contains("Visit the PlayStore to get the latest update.", screens);
                    Assert.Contains("=== Login ===", phone.Screen);
                    // An empty command must bring up no further alert, which shows the warning
                    // does not repeat.
                    Assert.DoesNotContain("--- alert", phone.Do(""));
                }
            }
            finally
            {
                rule["minAppVersion"] = minimum;
            }
        }

        [Fact]
        public void TokenIsRenewedWhenThePortalRejectsIt()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var token = Token();
                // Deleting the token on the portal makes the next request from the app fail with
                // it.
                Post("deleteToken.php", token);
                phone.Tap("[pull to refresh]");
                // The renewal must happen silently: no alert, the list still loads, and the client
                // header carries a different token.
                Assert.DoesNotContain("--- alert", phone.Screen);
                Assert.Contains("Toyota Caldina", phone.Screen);
                Assert.NotEqual(token, Token());
            }

            // When the stored password no longer signs in, the user is signed out and that password is blanked.
            var username = NewUser("Renew44");
            using (var phone = new Phone())
            {
                phone.SignIn(username, "Renew44");
                // After sign-in, the secure storage entry for this username holds the password
                // that was typed.
                var key = PelnoTra.Managers.SessionManager.GetUsernameKey(username);
                Assert.Equal("Renew44", Xamarin.Essentials.SecureStorage.GetAsync(key).Result);
                // Changing the portal's password means the stored password can no longer renew the
                // token.
                User(username)["Password"] = "Changed55";
                Post("deleteToken.php", Token());
                phone.Tap("[pull to refresh]");
                Assert.Null(PelnoTra.App.SessionManager.CurrentUser);
                // The stored password is blanked to an empty string rather than removed.
                Assert.Equal("", Xamarin.Essentials.SecureStorage.GetAsync(key).Result);
            }
        }

        [Fact]
        public void OfflineDataModeSignsInTheSampleUser()
        {
            // With mockData set, sign-in uses the app's offline data mode instead of the portal.
            using (var phone = new Phone(mockData: true))
            {
                // A wrong password signs no one in.
                phone.SignIn("tester@demo.example", "WrongPassword");
                Assert.Contains("--- alert: Error", phone.Screen);
                Assert.Null(PelnoTra.App.SessionManager.CurrentUser);
                phone.Do("1");

                // Only the password is retyped, so the username from the failed attempt has to
                // stay in its field.
                phone.Type("[Password]", "CorrectPassword123");
                Assert.Contains("=== First page ===", phone.Screen);
                Assert.Contains("Example form #1", phone.Screen);
            }
        }

        // A user of the portal with no customers yet, for jobs that change what the user holds.
        static string NewUser(string password)
        {
            // Random.Shared.Next(10000000) returns 0 to 9,999,999, so IDs fall between 10,000,000
            // and 19,999,999. For example, 123 gives ID 10000123.
            var username = "user-" + Guid.NewGuid().ToString("N") + "@demo.example";
            Phone.Data.Data["users"].AsArray().Add(new JsonObject
            {
                ["ID"] = 10000000L + Random.Shared.Next(10000000), ["Name"] = "Test Account", ["Username"] = username, ["Password"] = password,
                ["Domain"] = "", ["SecurityLevel"] = 3, ["CustomerGenus"] = "Site", ["CustomerGenusPlural"] = "Sites",
            });
            return username;
        }

        static JsonNode User(string username)
        {
            // Single throws if no user row, or more than one, has this username.
            return Phone.Data.Data["users"].AsArray().Single(u => (string)u["Username"] == username);
        }

        // The token the app sends now.
        static string Token()
        {
            // This reads the static client shared by the app's session code. Single throws if the
            // Token header is missing or repeated.
            return PelnoTra.Managers.SessionManager.httpClient.DefaultRequestHeaders.GetValues("Token").Single();
        }

        static string Post(string script, string token)
        {
            // The URL is the PELNOTRA_API_URL environment value joined directly to the script
            // name. The request carries an empty multipart body and blocks on Result. The body
            // text is returned whatever the status code, so callers parse the portal's own error
            // object.
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("PELNOTRA_API_URL") + script))
            {
                request.Headers.Add("Token", token);
                request.Content = new MultipartFormDataContent();
                return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
