// Stand-in for the Android host (Xamarin.Android and Xamarin.Forms' Android platform), which
// can't run here: just the activity, its lifecycle and the main thread's message loop that
// MainActivity needs. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnPause() { }

        protected virtual void OnResume() { }

        // What Android's activity manager calls on the main thread.
        public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformPause() => OnPause();

        public void PerformResume() => OnResume();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    // The main thread's message queue: Loop runs posted actions one at a time, with a
    // SynchronizationContext that posts back to the same queue.
    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread { get; private set; }

        public void Post(Action action) => _queue.Add(action);

        public void Loop()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            foreach (var action in _queue.GetConsumingEnumerable())
                action();
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application _application;

        protected void LoadApplication(Application application)
        {
            Application.Current = _application = application;
        }

        protected override void OnStart() => _application.SendStart();

        protected override void OnPause() => _application.SendSleep();

        protected override void OnResume() => _application.SendResume();
    }
}
