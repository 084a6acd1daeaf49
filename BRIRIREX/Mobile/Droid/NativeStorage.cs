using System.IO;
using BRIRIREX.Mobile.Standard;

[assembly: Xamarin.Forms.Dependency(typeof(BRIRIREX.Mobile.Droid.NativeStorage))]
namespace BRIRIREX.Mobile.Droid
{
    /// <summary>
    /// The app's folder on external storage, created when missing, since SyncManager refuses a
    /// folder that does not exist.
    /// </summary>
    public class NativeStorage : INativeStorage
    {
        public string GetAppRootPath()
        {
            string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "BRARIVEL");

            Directory.CreateDirectory(path);

            return path;
        }
    }
}
