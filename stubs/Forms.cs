// Stand-in for Xamarin.Forms.Forms.Init of the Android platform: the platform services that
// Xamarin.Forms needs with no renderer. Work for the main thread goes to Looper.MainLooper;
// nothing is drawn, sizes are fixed numbers and the image cache is an empty store.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class NoTicker : Ticker
        {
            /// <summary>
            /// No ticks are ever sent, so Xamarin.Forms animations never advance here, unlike
            /// Android, where the ticker follows the screen's frames.
            /// </summary>
            protected override void DisableTimer() { }

            protected override void EnableTimer() { }
        }

        sealed class EmptyStore : IIsolatedStorageFile
        {
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(false);

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);

            /// <summary>
            /// Each open gives a new empty memory stream that keeps nothing written, unlike
            /// Android's isolated storage, where files persist.
            /// </summary>
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new MemoryStream());

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                OpenFileAsync(path, mode, access);
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback) =>
                Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                }));

            public Ticker CreateTicker() => new NoTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, _ => 16 };

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                new HttpClient().GetStreamAsync(uri);

            public IIsolatedStorageFile GetUserStoreForApplication() => new EmptyStore();

            /// <summary>
            /// Links are not opened in this stub, while Xamarin.Forms on Android starts a view
            /// intent for the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) { }

            public void QuitApplication() { }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(widthConstraint, heightConstraint));
        }
    }
}
