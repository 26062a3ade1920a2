/*
 * Android launcher activity: stores an instant registration token in the shared settings, then
 * initialises Xamarin.Forms and loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using EasyIoTCloud.Data;

namespace EasyIoTCloud.Droid
{
    /// <summary>
    /// Rotation and screen-size changes are handled without recreating the activity, so OnCreate
    /// does not rerun on rotation.
    /// </summary>
    [Activity (Label = "EasyIoTCloud", Icon = "@drawable/icon", Theme = "@style/MyTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate (Bundle bundle)
        {
            // This is set before the App is constructed, so it is already in place when the App
            // starts.
            AppSettings.Instance.InstantRegistrationToken = "instantregistration";
            base.OnCreate (bundle);

            // Forms must be initialised before LoadApplication.
            global::Xamarin.Forms.Forms.Init (this, bundle);


            LoadApplication (new App ());
        }
    }
}
