// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView: this machine has no camera, so when the phone's
// screen taps the view (OnTapped) the user types the path of a picture; SkiaSharp reads its pixels and
// ZXing.Net decodes them. While IsAnalyzing, a decoded code is set as Result and ScanResultCommand runs.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public Result Result
        {
            get => (Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; }

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; }

        public bool IsTorchOn { get; set; }

        // Called by the phone's screen when the user taps the view: asks for the path of the picture the
        // camera would see and scans it.
        public async Task OnTapped()
        {
            if (!IsScanning)
            {
                return;
            }
            var path = await Application.Current.MainPage.DisplayPromptAsync("Scan", "Path of the picture to scan", "Scan", "Cancel");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            var options = Options ?? new MobileBarcodeScanningOptions();
            // Decoded on the main thread, so the phone's screen waits for the scan as for the app's own work.
            var result = Decode(path.Trim(), options);
            if (result == null)
            {
                Console.WriteLine("[scanner] no barcode found in " + path.Trim());
                return;
            }
            if (!IsAnalyzing)
            {
                return;
            }
            Result = result;
            var command = ScanResultCommand;
            if (command != null && command.CanExecute(result))
            {
                command.Execute(result);
            }
        }

        static Result Decode(string path, MobileBarcodeScanningOptions options)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (var decoded = SKBitmap.Decode(path))
            {
                if (decoded == null)
                {
                    return null;
                }
                using (var bitmap = decoded.Copy(SKColorType.Rgba8888))
                {
                    var pixels = new byte[bitmap.Width * bitmap.Height * 4];
                    for (var row = 0; row < bitmap.Height; row++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(bitmap.GetPixels() + row * bitmap.RowBytes, pixels, row * bitmap.Width * 4, bitmap.Width * 4);
                    }
                    var reader = new BarcodeReaderGeneric
                    {
                        AutoRotate = options.AutoRotate ?? false
                    };
                    reader.Options.TryHarder = options.TryHarder ?? false;
                    if (options.PossibleFormats != null)
                    {
                        reader.Options.PossibleFormats = options.PossibleFormats;
                    }
                    var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    return reader.Decode(source);
                }
            }
        }
    }
}
