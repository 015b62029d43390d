/*
 * Turns a barcode scan into navigation to a dynamic list page. The page starts a location request
 * ahead of time with StartLocationFindingCommand. When a result arrives, ScanResultNavigate stops
 * scanner analysis and builds a URL from NavigationState.URL plus the barcode text, its format
 * and, if a location was obtained, the coordinates and timestamp. It then navigates through the
 * parent view model's Navigation and removes the scan page. Analysis is switched back on only when
 * the scan is dropped or no base URL exists.
 */
using System;
using System.Net;
using System.Globalization;
using System.Threading.Tasks;
using PelnoTra.Converters;
using PelnoTra.CustomViews;
using PelnoTra.Helpers;
using PelnoTra.Models;
using Xamarin.Forms;
using ZXing;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace PelnoTra.ViewModels
{
    public class ScanPageViewModel : QuipContentPageViewModel
    {
        /// <summary>
        /// Set by StartLocationFinding and awaited by ScanResultNavigate. It stays null if the
        /// request was never started or failed to start, and then no position parameters are added.
        /// </summary>
        Task<Location> locationTask = null;

        public Views.ScanPage ParentPage { get; set; }
        public QuipContentPageViewModel ParentViewModel { get; set; }

        public NavigationStateModel NavigationState { get; set; }
        /// <summary>
        /// The scanner result whose Text and BarcodeFormat go into the URL. It must be set before
        /// ScanResultNavigate runs.
        /// </summary>
        public Result Result { get; set; }

        string _title = "Scan Page";
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public Command ScanResultNavigateCommand { get; private set; }
        public Command StartLocationFindingCommand { get; private set; }

        public ScanPageViewModel(INavigation navigationService) : base(navigationService)
        {
            Navigation = navigationService;

            ScanResultNavigateCommand = new Command(ScanResultNavigate, () => { return IsActive; });
            // This command has no CanExecute, so location finding can start regardless of
            // IsActive.
            StartLocationFindingCommand = new Command(StartLocationFinding);
        }

        protected override void UpdateCanExecute()
        {
            base.UpdateCanExecute();

            ScanResultNavigateCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Starts the request on the main thread with medium accuracy and a 10-second timeout, and
        /// stores the task without awaiting it. An exception thrown while starting is swallowed and
        /// leaves locationTask as it was.
        /// </summary>
        private void StartLocationFinding()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium) { Timeout = TimeSpan.FromSeconds(10) };
                    locationTask = Geolocation.GetLocationAsync(request);
                }
                catch
                {

                }
            });
        }

        async void ScanResultNavigate()
        {
            // Locking the scanner view makes the check and the clearing of IsAnalyzing one step.
            // Only the call that finds analysis on turns it off and continues; overlapping calls
            // see it off and return.
            if (ParentPage?.scannerView != null)
            {
                lock (ParentPage.scannerView)
                {
                    if (ParentPage.scannerView.IsAnalyzing)
                    {
                        ParentPage.scannerView.IsAnalyzing = false;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // IsActive is checked again on the main thread so that a scan arriving while another
            // action is running is dropped; analysis is then switched back on for the next scan.
            await Util.BeginInvokeOnMainThreadAsync(async () =>
            {
                if (!IsActive)
                {
                    if (ParentPage?.scannerView != null)
                        ParentPage.scannerView.IsAnalyzing = true;
                    return;
                }

                using (new IsActionHandler(this))
                {
                    string scanPageURL = NavigationState?.URL;

                    if (String.IsNullOrWhiteSpace(scanPageURL))
                    {
                        await Dialogs.ErrorAlert(ErrorHelper.GenerateError(ErrorType.UNKNOWN, "Failed to assemble base URL for scan. Contact support if this continues to occur."));
                        if (ParentPage?.scannerView != null)
                            ParentPage.scannerView.IsAnalyzing = true;
                        return;
                    }

                    // Both values are URL-encoded so characters such as & or spaces cannot break
                    // the query. For example, a barcode "A&B 1" is appended as "A%26B+1".
                    scanPageURL += "&barcode=" + WebUtility.UrlEncode(Result.Text) + "&barcodeType=" + WebUtility.UrlEncode(Result.BarcodeFormat.ToString());


                    IProgressDialog loadingDialog = null;
                    try
                    {
                        // The loading dialog appears only while waiting on a started location
                        // request. Any failure while awaiting it is swallowed, and navigation
                        // continues without position parameters.
                        if (locationTask != null)
                        {
                            loadingDialog = UserDialogs.Instance.Loading("Loading");
                            loadingDialog.Show();


                            Location position = await locationTask;
                            if (position != null)
                            {
                                // InvariantCulture keeps the decimal separator a dot whatever the
                                // device locale. For example, 51.5 is never written as "51,5".
                                scanPageURL += "&positionLatitude=" + WebUtility.UrlEncode(position.Latitude.ToString(CultureInfo.InvariantCulture));
                                scanPageURL += "&positionLongitude=" + WebUtility.UrlEncode(position.Longitude.ToString(CultureInfo.InvariantCulture));
                                scanPageURL += "&positionTimestamp=" + WebUtility.UrlEncode(position.Timestamp.ToString(CustomDateTimeConverter.StandardDateTimeFormat));
                            }
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        // The finally block hides the dialog even when awaiting the location
                        // throws.
                        if(loadingDialog != null && loadingDialog.IsShowing)
                        {
                            loadingDialog.Hide();
                        }
                    }

                    // Navigation uses the parent view model's Navigation with the built URL. The
                    // scan page is then removed from this view model's Navigation.
                    await DynamicListPageViewModel.NavigateTo(ParentViewModel?.Navigation, NavigationState, scanPageURL);
                    await Util.RemovePageCleanly(Navigation, ParentPage);
                }
            });
        }
    }
}
