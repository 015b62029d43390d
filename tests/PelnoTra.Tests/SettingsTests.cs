/*
 * Drives the app's Settings page through a scripted Phone and checks the text it shows on screen.
 * Each test gets its phone from SettingsPage, which signs in and opens Settings, and disposes it
 * when done. Do sends typed input, Tap picks a labelled item, and both return the screen that
 * results. Tests that edit the shared portal data in Phone.Data.Data put it back in a finally
 * block, so other tests still see the seeded values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace PelnoTra.Tests
{
    /// <summary>
    /// The Settings page: permissions, photos to the album, download over cellular, the download of
    /// the lists for offline use, the licences and the version check.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Signs in, opens the menu and taps Settings, and fails at once if the Settings heading is
        /// missing; the caller owns and disposes the returned phone.
        /// </summary>
        static Phone SettingsPage()
        {
            var phone = new Phone();
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("Settings");
            Assert.Contains("=== Settings ===", phone.Screen);
            return phone;
        }

        [Fact]
        public void PermissionRowsAskForThePermissionAndShowItsStatus()
        {
            using (var phone = SettingsPage())
            {
                Assert.Contains("Camera | Unknown", phone.Screen);
                Assert.Contains("Allow the app to use camera?", phone.Tap("Camera"));
                // Answering the permission prompt with 1 grants it, and the row then reads
                // Granted.
                Assert.Contains("Camera | Granted", phone.Do("1"));

                // Asked again, a granted permission says so.
                Assert.Contains("--- alert: Permission granted ---", phone.Tap("Camera"));
                Assert.Contains("Camera permission is granted", phone.Screen);
                // Closes the alert so the next tap reaches the page again.
                phone.Do("1");

                // A refused one offers the phone's settings.
                phone.Tap("Photos");
                Assert.Contains("--- alert: Permission denied ---", phone.Do("2"));
                Assert.Contains("Photos permission is denied", phone.Screen);
                // The alert's button opens the phone's app details settings, and the row still
                // reads Denied afterwards.
                Assert.Contains("[opens] android.settings.APPLICATION_DETAILS_SETTINGS", phone.Tap("To settings"));
                Assert.Contains("Photos | Denied", phone.Screen);
            }
        }

        [Fact]
        public void SavePhotosToAlbumKeepsATakenPhotoInTheAlbum()
        {
            // A fresh GUID name under the temp folder keeps repeated runs from clashing; the blank
            // 32 by 24 PNG becomes the answer to the camera prompt.
            var picture = Path.Combine(Path.GetTempPath(), "pelnotra-tests", Guid.NewGuid().ToString("N") + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(picture));
            using (var bitmap = new SKBitmap(32, 24))
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            {
                File.WriteAllBytes(picture, data.ToArray());
            }

            using (var phone = SettingsPage())
            {
                Assert.Contains("Save photos to album: on", phone.Tap("Save photos to album: off"));

                phone.Do("menu");
                phone.Tap("Home");
                phone.Tap("New resource");
                phone.Tap("\"Edit\"");
                phone.Tap("[Add]");
                phone.Tap("Take photo");
                // With photos going to the album, the photos permission is asked after the camera's.
                Assert.Contains("Allow the app to use camera?", phone.Screen);
                Assert.Contains("Allow the app to use photos?", phone.Do("1"));
                phone.Do("1");
                // Accepts any further permission requests until none shows, so the loop ends at
                // the camera prompt.
                while (phone.Shows("--- alert: Permission request ---"))
                {
                    phone.Do("1");
                }
                Assert.Contains("--- prompt: Camera ---", phone.Screen);
                // Typing the file path answers the prompt; the saved name, IMG_ digits _ digits
                // .jpg, is read from the reply, and an empty match means nothing was saved.
                var photo = Regex.Match(phone.Do(picture), @"IMG_\d+_\d+\.jpg").Value;
                Assert.NotEqual("", photo);

                // The file in the Album folder under the phone's data folder shows the setting
                // took effect.
                Assert.True(File.Exists(Path.Combine(phone.DataFolder, "Album", photo)));
            }
        }

        [Fact]
        public void AllowDownloadOverCellularIsKept()
        {
            using (var phone = SettingsPage())
            {
                Assert.Contains("Allow download over cellular: on", phone.Tap("Allow download over cellular: off"));

                // Leaving Settings and coming back checks that the switch is kept, not only drawn.
                phone.Do("menu");
                phone.Tap("Home");
                phone.Do("menu");
                Assert.Contains("Allow download over cellular: on", phone.Tap("Settings"));
            }
        }

        [Fact]
        public void ForceRefreshDownloadsTheListsForOfflineUse()
        {
            using (var phone = SettingsPage())
            {
                Assert.Contains("Status: Not run", phone.Screen);

                // With the network off, the sync stops with an alert instead of starting.
                phone.Do("offline");
                Assert.Contains("--- alert: Network connection not found ---", phone.Tap("[Start sync]"));
                Assert.Contains("Connect to a network to download", phone.Screen);
                phone.Do("1");
                phone.Do("online");

                // A form whose elements the portal fails to send does not stop the download.
                var forms = Phone.Data.Data["forms"].AsArray().Select(form => (form, elements: form["elements"])).ToList();
                forms.ForEach(kept => kept.form["elements"] = null);
                try
                {
                    phone.Tap("[Start sync]");
                    // The sync needs several steps; each empty input moves it on, at most ten
                    // times, stopping once Finished shows.
                    for (int i = 0; i < 10 && !phone.Shows("Status: Finished"); i++)
                    {
                        phone.Do("");
                    }
                }
                finally
                {
                    // Runs even if the sync throws, since the form data is shared with other
                    // tests.
                    forms.ForEach(kept => kept.form["elements"] = kept.elements);
                }
                Assert.Contains("Status: Finished", phone.Screen);
                // Fails only when the count shown is exactly 0; the word boundary keeps a 0
                // followed by more digits from matching.
                Assert.DoesNotMatch(@"Items downloaded: 0\b", phone.Screen);

                // Offline, the downloaded lists still open.
                phone.Do("offline");
                phone.Do("menu");
                phone.Tap("Home");
                // Opening the resource and its details with the network off shows it came from the
                // download.
                Assert.Contains("=== 77: Isuzu FVZ Truck [HXT301] ===", phone.Tap("77: Isuzu FVZ"));
                Assert.Contains("-- Details --", phone.Screen);
            }
        }

        [Fact]
        public void LicencesPageListsThePackagesAndTheirLicences()
        {
            using (var phone = SettingsPage())
            {
                phone.Tap("Open source licenses");
                Assert.Contains("=== Open source licenses ===", phone.Screen);
                Assert.Contains("Xamarin.Forms | MIT License", phone.Screen);
                Assert.Contains("Realm | Apache License 2.0", phone.Screen);
            }
        }

        [Fact]
        public void AppVersionShowsWhetherTheAppIsUpToDate()
        {
            // rule is the live appVersion object, so editing it changes the next check at once;
            // seed is a deep copy kept to restore it.
            var rule = Phone.Data.Data["appVersion"].AsObject();
            var seed = rule.DeepClone();
            try
            {
                using (var phone = SettingsPage())
                {
                    Assert.Contains("--- alert: The app is up to date. ---", phone.Tap("App Version"));
                    phone.Do("1");

                    // A recommended version of 99.0 makes the check offer an optional update;
                    // raising the minimum as well makes the update required.
                    rule["recommendedAppVersion"] = "99.0";
                    Assert.Contains("--- alert: An update is available. ---", phone.Tap("App Version"));
                    Assert.Contains("Visit the PlayStore to download the latest update.", phone.Screen);
                    phone.Do("1");

                    rule["minAppVersion"] = "99.0";
                    Assert.Contains("--- alert: An update is required. ---", phone.Tap("App Version"));
                    Assert.Contains("This app is behind the currently supported version", phone.Screen);
                    phone.Do("1");
                }
            }
            finally
            {
                // Puts the copy back so later tests start from the seeded versions.
                Phone.Data.Data["appVersion"] = seed;
            }
        }
    }
}
