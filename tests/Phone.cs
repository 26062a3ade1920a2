// Plays the user's, the renderer's and Android's part for the tests: one app started through
// MainActivity on the stand-in host, the server stand-in on port 80, and the machine's network
// switched on and off (the tests run inside `unshare -n`, see README.md).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;

static class Phone
{
    [ModuleInitializer]
    internal static void PointAtServer()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("APP_SCHEMA", "http");
        Environment.SetEnvironmentVariable("APP_HOSTNAME", "localhost");
    }

    static readonly Lazy<bool> Started = new Lazy<bool>(() =>
    {
        var data = Path.Combine(AppContext.BaseDirectory, "data.json");
        new Thread(() => CloudServer.Run("http://+:80/", data)) { IsBackground = true }.Start();
        new Thread(Looper.MainLooper.Loop) { IsBackground = true }.Start();
        Network(true);
        return true;
    });

    public static Android.App.Activity Launch()
    {
        _ = Started.Value;
        var activity = Launcher.Launch();
        Ui(() => 0);
        return activity;
    }

    public static T Ui<T>(Func<T> func)
    {
        if (Thread.CurrentThread == Looper.MainLooper.Thread)
            return func();
        var result = new TaskCompletionSource<T>();
        Looper.MainLooper.Post(() =>
        {
            try { result.SetResult(func()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task.Wait(10000) ? result.Task.Result : throw new TimeoutException();
    }

    public static void Ui(Action action) => Ui(() => { action(); return 0; });

    public static T WaitFor<T>(Func<T> func, int seconds = 10) where T : class
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(100))
        {
            var result = Ui(() => { try { return func(); } catch (Exception) { return null; } });
            if (result != null)
                return result;
        }
        throw new TimeoutException();
    }

    // The page the user sees: the root page, or the top of the detail page's navigation stack.
    public static Page Shown() => Ui(() =>
    {
        var root = Application.Current.MainPage;
        return root is MasterDetailPage main ? ((NavigationPage)main.Detail).CurrentPage : root;
    });

    public static T Shown<T>() where T : Page => WaitFor(() => Shown() as T);

    // Another client of the server: the account in the server's data file.
    static readonly HttpClient Client = new HttpClient { DefaultRequestHeaders = { { "x-token",
        Convert.ToBase64String(Encoding.UTF8.GetBytes("homeowner:secret1")) } } };

    public static void SetOnServer(string parameterId, string value) =>
        Client.PostAsync("http://localhost//Api/Control/Parameter/SetValue/" + parameterId + "/" + value, null).Result.EnsureSuccessStatusCode();

    // The parameter as the server holds it: its value and time.
    public static string OnServer(string parameterId) =>
        System.Text.Json.JsonDocument.Parse(Client.GetStringAsync("http://localhost//Api/Control/Module/List").Result)
            .RootElement.GetProperty("Modules").EnumerateArray().SelectMany(m => m.GetProperty("Parameters").EnumerateArray())
            .Where(p => p.GetProperty("Id").GetString() == parameterId)
            .Select(p => p.GetProperty("Value").GetString() + " " + p.GetProperty("Timestamp").GetDateTime().ToString("O")).Single();

    // The connections to the server break, as when a mobile network drops them.
    public static void DropConnections() => Process.Start("ss", new[] { "-K", "( dport = :80 )" }).WaitForExit();

    public static void Network(bool up) => Process.Start("sh", new[] { "-c", up
        ? "ip link add veth0 type veth peer name veth1 && ip link set veth0 up && ip link set veth1 up"
        : "ip link del veth0" }).WaitForExit();
}
