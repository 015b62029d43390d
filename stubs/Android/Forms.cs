// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless platform for Xamarin.Forms
// (platform services on the text screen's main queue, device info, system resources, renderer and
// dependency registration of the app's assemblies).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // A launch starts on a fresh main thread: nothing of an earlier launch is left on it.
            Screen.Restart();
            if (initialized)
            {
                return;
            }
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                Assembly.Load(name);
            }
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            initialized = true;
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !MainQueue.IsMainThread;

            /// <summary>
            /// Fixed at Light, whereas Xamarin.Forms on Android reads dark or light from the
            /// device's UI mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => MainQueue.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

            /// <summary>
            /// Only prints the address, where Xamarin.Forms on Android starts an activity to view
            /// it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

            public void QuitApplication() => Screen.Quit();

            /// <summary>
            /// Gives zero for every view, unlike Xamarin.Forms, which measures the view's native
            /// control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => MainQueue.StartTimer(interval, callback);
        }

        // The application's store (Xamarin.Forms caches downloaded images there): a folder of the temporary folder.
        class FolderStore : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Path.GetTempPath(), "pelnotra-store");

            static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        /// <summary>
        /// Ticks every 16 ms from the main queue's timers, not from display frames as
        /// Xamarin.Forms' Android ticker does.
        /// </summary>
        class HeadlessTicker : Ticker
        {
            int generation;

            protected override void EnableTimer()
            {
                var mine = ++generation;
                MainQueue.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (mine != generation)
                    {
                        return false;
                    }
                    SendSignals();
                    return true;
                });
            }

            protected override void DisableTimer()
            {
                generation++;
            }
        }

        /// <summary>
        /// A fixed 1080 by 1920 screen at scale 3, where Xamarin.Forms reads the display's metrics.
        /// </summary>
        class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty, unlike Xamarin.Forms on Android, which fills in system styles such as the
            /// body and title text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
