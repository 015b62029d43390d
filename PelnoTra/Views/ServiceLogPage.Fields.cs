/*
 * Declares private state for the ServiceLogPage partial class: a pending bool task source, a
 * navigation page, App Center analytics event properties and a settings handle, with no logic of
 * its own.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using XamEffects;
using Newtonsoft.Json;

using Plugin.DeviceInfo;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using PelnoTra.Models;
using FFImageLoading.Forms;
using Plugin.Media;
using Xamarin.Auth;
using ZXing.Net.Mobile.Forms;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using PelnoTra.Controls;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace PelnoTra.Views
{
	public partial class ServiceLogPage : EditablePage
	{
        /// <summary>
        /// A TaskCompletionSource yields one Task that can be completed only once, with a bool
        /// result.
        /// </summary>
        private TaskCompletionSource<bool> PageTCS;
        private NavigationPage _navPage;
        /// <summary>
        /// App Center's name-value bag of properties to attach to tracked analytics events.
        /// </summary>
        private Microsoft.AppCenter.Analytics.EventProperties AnalyticsProps;

        private ISettings settings;

    }
}
