/*
 * Supplies a fixed list of package names, each paired with its licence name, for the licences
 * page. The base list view model contributes only its Title and other base behaviour. The rows
 * come from AllLicenses, not AllGroups, which stays null, so AllGroupsFiltered also returns null
 * and a search has nothing to filter.
 */
using System.Collections.Generic;
using PelnoTra.Models;
using Xamarin.Forms;

namespace PelnoTra.ViewModels
{
    /// <summary>
    /// The licences of the packages the app is built with, one row each. It is a list page view
    /// model because the rows' ListDetailCell expects one as its parent.
    /// </summary>
    public class LicensesPageViewModel : DynamicListPageViewModel
    {
        /// <summary>
        /// Filled once in the constructor and never replaced, so the missing change notification on
        /// the private setter does not matter to a binding.
        /// </summary>
        public List<LicenseModel> AllLicenses { get; private set; }

        public LicensesPageViewModel(INavigation navigationService) : base(navigationService)
        {
            // Set through the base property, so PropertyChanged is raised. RootState stays null,
            // which keeps ScanButtonIsVisible false. A refresh also reaches no state, because
            // FoldReplies gets null replies and ShowState rejects the null state it returns.
            Title = "Open source licenses";

            // Each entry sets only MajorName and MinorName, and the order here is the order of the
            // rows.
            AllLicenses = new List<LicenseModel>
            {
                new LicenseModel { MajorName = "Xamarin.Forms", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Xamarin.Essentials", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Newtonsoft.Json", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Acr.UserDialogs", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Realm", MinorName = "Apache License 2.0" },
                new LicenseModel { MajorName = "FFImageLoading", MinorName = "MIT License" },
                new LicenseModel { MajorName = "ZXing.Net.Mobile", MinorName = "Apache License 2.0" },
                new LicenseModel { MajorName = "SignaturePad", MinorName = "MIT License" },
                new LicenseModel { MajorName = "XamEffects", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Xamarin.Auth", MinorName = "Apache License 2.0" },
                new LicenseModel { MajorName = "Microsoft.AppCenter", MinorName = "MIT License" },
                new LicenseModel { MajorName = "OneSignal", MinorName = "Modified MIT License" },
                new LicenseModel { MajorName = "Plugin.Settings", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.Permissions", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.Media", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.FilePicker", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.DeviceInfo", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.DeviceOrientation", MinorName = "MIT License" },
                new LicenseModel { MajorName = "Plugin.InputKit", MinorName = "MIT License" },
            };
        }
    }
}
