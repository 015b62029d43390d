// Stand-in for ZXing.Mobile.MobileBarcodeScanningOptions: the scanning options that the scanner view
// hands to ZXing.Net's reader.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }

        public bool? TryHarder { get; set; }

        public bool UseNativeScanning { get; set; }

        public List<BarcodeFormat> PossibleFormats { get; set; }

        public int DelayBetweenAnalyzingFrames { get; set; }

        public int DelayBetweenContinuousScans { get; set; }
    }
}
