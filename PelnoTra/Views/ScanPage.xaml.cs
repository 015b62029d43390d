using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Plugin.DeviceOrientation;

namespace PelnoTra.Views
{
	using ViewModels;
	using CustomViews;

	public partial class ScanPage : ContentPage
	{
		private readonly MobileBarcodeScanningOptions options;

		public readonly ZXingScannerView scannerView;

		public ScanPage()
		{
			// Scanning options are built before the view exists so they can be applied once when
			// the scanner view is created.
			options = new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                TryHarder = true,
                UseNativeScanning = true,
                PossibleFormats = new List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.AZTEC,
                    ZXing.BarcodeFormat.CODABAR,
                    ZXing.BarcodeFormat.CODE_128,
                    ZXing.BarcodeFormat.CODE_39,
                    ZXing.BarcodeFormat.CODE_93,
                    ZXing.BarcodeFormat.DATA_MATRIX,
                    ZXing.BarcodeFormat.EAN_8,
                    ZXing.BarcodeFormat.EAN_13,
                    ZXing.BarcodeFormat.IMB,
                    ZXing.BarcodeFormat.ITF,
                    ZXing.BarcodeFormat.MAXICODE,
                    ZXing.BarcodeFormat.PDF_417,
                    ZXing.BarcodeFormat.PLESSEY,
                    ZXing.BarcodeFormat.QR_CODE,
                    ZXing.BarcodeFormat.RSS_14,
                    ZXing.BarcodeFormat.RSS_EXPANDED,
                    ZXing.BarcodeFormat.UPC_A,
                    ZXing.BarcodeFormat.UPC_EAN_EXTENSION,
                },

                // Set higher for better battery life and lower for faster
                // detection and app responsiveness.
                DelayBetweenAnalyzingFrames = 5, // Milliseconds
                DelayBetweenContinuousScans = 5, // Milliseconds
            };

            InitializeComponent();

            this.scannerView = new ZXingScannerView()
            {
                IsScanning = true,
                IsAnalyzing = true
            };
            // Result is bound TwoWay so each decoded code is written back to the view model's
            // Result before ScanResultNavigateCommand runs.
            this.scannerView.SetBinding(ZXingScannerView.ResultProperty, "Result", BindingMode.TwoWay);
            this.scannerView.SetBinding(ZXingScannerView.ScanResultCommandProperty, "ScanResultNavigateCommand");
            this.scannerView.Options = this.options;

            this.scannerOverlay.FlashButtonClicked += ScannerOverlay_FlashButtonClicked;

            // The scanner view is created in code and placed under the overlay, so the overlay
            // from XAML stays drawn on top of the camera.
            this.scannerContentView.Content = this.scannerView;
        }

        private void ScannerOverlay_FlashButtonClicked(Button sender, System.EventArgs e)
        {
            if (this.scannerView != null)
                this.scannerView.IsTorchOn = !this.scannerView.IsTorchOn;
        }

		protected override void OnAppearing()
        {
            base.OnAppearing();

            // Orientation is locked to whatever it is when the page is shown, so a later device
            // rotation does not turn the camera preview.
            CrossDeviceOrientation.Current.LockOrientation(CrossDeviceOrientation.Current.CurrentOrientation);

            // Scanning and analysis are switched back on at every showing, since leaving the page
            // stops them and the view model may have paused analysis after a scan.
            this.scannerView.IsScanning = true;
            this.scannerView.IsAnalyzing = true;

            ScanPageViewModel vm = BindingContext as ScanPageViewModel;
            // Location lookup starts only when the bound view model offers the command and allows
            // it, so the page still opens without one.
            if (vm?.StartLocationFindingCommand != null && vm.StartLocationFindingCommand.CanExecute(null))
                vm.StartLocationFindingCommand.Execute(null);
        }

		protected override void OnDisappearing()
        {
            base.OnDisappearing();

            CrossDeviceOrientation.Current.UnlockOrientation();

            // The torch is turned off on leaving, so it does not stay lit after the page is gone,
            // and the camera stops scanning until the page shows again.
            this.scannerView.IsTorchOn = false;
            this.scannerView.IsAnalyzing = false;
            this.scannerView.IsScanning = false;
        }
	}
}
