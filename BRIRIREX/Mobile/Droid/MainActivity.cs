/*
 * Android entry point: OnCreate publishes the activity as Current for FileOpener and
 * PermissionHelper, starts Xamarin.Forms and creates the SyncService before loading the App. A
 * full grant of PermissionHelper's request becomes a Messages.StoragePermission message.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using BRIRIREX.Mobile.Standard;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Droid
{
    /// <summary>
    /// The launcher activity: starts Xamarin.Forms and the app, and reports granted storage
    /// permissions to the root folder page, which waits for them.
    /// </summary>
    [Activity(Label = "BRARIVEL", Icon = "@drawable/brarivelicons", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        internal static MainActivity Current { get; private set; }

        SyncService syncService;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Created before LoadApplication, so its subscriptions exist before any page can send
            // StartNative. The field keeps it referenced, because MessagingCenter holds
            // subscribers only weakly.
            syncService = new SyncService();
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Nothing is sent for another request code, for an empty result (an interrupted
            // request), or when either storage permission is denied.
            if (requestCode == PermissionHelper.RequestCode && grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted))
                MessagingCenter.Send(new SyncMessage(), Messages.StoragePermission);
        }
    }
}
