// Stand-in for Android's part in starting the app: creates the activity that carries
// [Activity], calls OnCreate and OnStart on the main thread, and runs the main thread's loop.
using System.Linq;
using Android.App;
using Android.OS;

public static class Launcher
{
    static void Main()
    {
        Launch();
        Looper.MainLooper.Loop();
    }

    public static Activity Launch()
    {
        var type = typeof(Launcher).Assembly.GetTypes().Single(t => t.IsDefined(typeof(ActivityAttribute), false));
        var activity = (Activity)System.Activator.CreateInstance(type);
        Looper.MainLooper.Post(() =>
        {
            activity.PerformCreate(null);
            activity.PerformStart();
        });
        return activity;
    }
}
