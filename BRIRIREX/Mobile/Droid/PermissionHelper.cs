using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using BRIRIREX.Mobile.Standard;

[assembly: Xamarin.Forms.Dependency(typeof(BRIRIREX.Mobile.Droid.PermissionHelper))]
namespace BRIRIREX.Mobile.Droid
{
    /// <summary>
    /// True when the storage permissions are granted; otherwise it asks for them and returns
    /// false, and MainActivity reports the answer.
    /// </summary>
    public class PermissionHelper : IPermissionHelper
    {
        internal const int RequestCode = 1;

        static readonly string[] StoragePermissions = { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };

        public Task<bool> HasStoragePermissions()
        {
            var activity = MainActivity.Current;

            if (StoragePermissions.All(p => ContextCompat.CheckSelfPermission(activity, p) == Permission.Granted))
                return Task.FromResult(true);

            ActivityCompat.RequestPermissions(activity, StoragePermissions, RequestCode);

            return Task.FromResult(false);
        }
    }
}
