/*
 * Drives the home list through a Phone: search, a row's more-options menu, a group's add button,
 * scanning a QR tag, opening a push notification and the busy state of the list's commands.
 * Caldina and Crane hold row texts shared by several tests. WriteQrCode makes the picture the scan
 * test gives to the scan prompt: ZXing renders the text as raw pixels and SkiaSharp encodes them
 * as a PNG.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PelnoTra.ViewModels;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;

namespace PelnoTra.Tests
{
    public class NavigationTests
    {
        const string Caldina = "729: Toyota Caldina Car [ENZ625]";
        const string Crane = "1304: Kobelco 7150 150T Crawler Crane";

        [Fact]
        public void SearchKeepsTheMatchingRowsOfSearchableGroups()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Type("[Search]", "kobelco");
                Assert.Contains("1304: Kobelco 7150 150T Crawler Crane", phone.Screen);
                Assert.Contains("880: Kobelco SK200 Excavator", phone.Screen);
                Assert.DoesNotContain("Toyota Hilux", phone.Screen);
                // The tags group is not searchable and stays whole.
                Assert.Contains("PT-0001 | " + Caldina, phone.Screen);
            }
        }

        [Fact]
        public void MoreOptionsOfARowOpenTheChosenAction()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // The more-options button is the item numbered one after the row itself, so the
                // row's number plus 1 is sent.
                phone.Do((phone.Item(Crane + " | Crawler crane") + 1).ToString());
                Assert.Contains("--- choose: More options ---", phone.Screen);
                Assert.Contains("New task", phone.Screen);
                Assert.Contains("Note", phone.Screen);

                phone.Tap("Tag");
                Assert.Contains("=== Tag ===", phone.Screen);
                Assert.Contains("PT-0002", phone.Screen);
            }
        }

        [Fact]
        public void AddButtonOfAGroupHeaderOpensANewItem()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap(Caldina + " | Car");
                // The tasks group of an equipment's list has an add URL: a new task for that equipment.
                phone.Tap("[+]");
                Assert.Contains("=== Task ===", phone.Screen);
                Assert.Contains(Caldina, phone.Screen);
                Assert.DoesNotContain("Replace exhaust", phone.Screen);
            }
        }

        [Fact]
        public void ScanningATagOpensItsEquipment()
        {
            // Each run writes its picture under a fresh name in a temp subfolder.
            var picture = Path.Combine(Path.GetTempPath(), "pelnotra-tests", Guid.NewGuid().ToString("N") + ".png");
            WriteQrCode("PT-0001", picture);
            using (var phone = new Phone())
            {
                phone.SignIn();
                phone.Tap("Scan");
                phone.Tap("[tap]");
                Assert.Contains("--- prompt: Scan ---", phone.Screen);

                // Giving the picture's path to the prompt leads to PT-0001's equipment, the
                // Caldina page.
                phone.Do(picture);
                Assert.Contains("=== " + Caldina + " ===", phone.Screen);
                Assert.Contains("-- Details --", phone.Screen);
                // The scan page went, so back leads home.
                Assert.Contains("=== Home ===", phone.Do("back"));
            }
        }

        [Fact]
        public void OpenedPushNotificationOpensItsPage()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                // The push URL names customer 23101 and equipment 1304, which opens the crane's
                // page.
                phone.Do("push getCheckPageEntities.php?userCustomerID=23101&equipmentID=1304");
                Assert.Contains("=== " + Crane + " ===", phone.Screen);
                Assert.Contains("Left track shudder", phone.Screen);
            }
        }

        // While an action of a list runs (here: opening a row that brings an error alert), the list
        // and its commands are disabled, so a second tap does not start another; they come back when
        // it ends.
        [Fact]
        public void ListCommandsWaitWhileAnActionRuns()
        {
            using (var phone = new Phone())
            {
                phone.SignIn();
                var home = (DynamicListPageViewModel)((NavigationPage)App.MasterDetailPage.Detail).CurrentPage.BindingContext;
                Assert.True(home.IsActive);

                // Offline, opening this row brings an error alert, and the three values are read
                // while that alert is still open.
                phone.Do("offline");
                var alert = phone.Tap("Order new safety cones");
                var busy = new[] { home.IsActive, home.DynamicEntitySelectedCommand.CanExecute(null), home.NavigateToScanPageCommand.CanExecute(null) };
                phone.Do("1");
                // After the alert is dismissed and the phone is back online, the list and its
                // select command are active again.
                phone.Do("online");

                Assert.Contains("--- alert: Error", alert);
                Assert.Equal(new[] { false, false, false }, busy);
                Assert.True(home.IsActive);
                Assert.True(home.DynamicEntitySelectedCommand.CanExecute(null));
                Assert.Contains("=== Home ===", phone.Screen);
            }
        }

        static void WriteQrCode(string text, string path)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 240, Height = 240, Margin = 2 },
            };
            var pixels = writer.Write(text);
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                // Exactly Pixels.Length bytes are copied into the bitmap's memory; the bitmap
                // takes its width and height from the pixel data at 4 bytes per pixel, so it is
                // large enough.
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
        }
    }
}
