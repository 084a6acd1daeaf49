using System.IO;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using BRIRIREX.Mobile.Standard;

[assembly: Xamarin.Forms.Dependency(typeof(BRIRIREX.Mobile.Droid.FileOpener))]
namespace BRIRIREX.Mobile.Droid
{
    /// <summary>
    /// Hands a local file to whatever app views its type, through the FileProvider declared in
    /// the manifest, in a chooser titled with the document's title.
    /// </summary>
    public class FileOpener : IFileOpener
    {
        const string Authority = "com.brarivel.fom.fileprovider";

        public void OpenFile(string path, string title)
        {
            var context = MainActivity.Current;
            var uri = FileProvider.GetUriForFile(context, Authority, new Java.IO.File(path));
            string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLowerInvariant());

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            context.StartActivity(Intent.CreateChooser(intent, title));
        }
    }
}
