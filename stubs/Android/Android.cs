// Stand-in for the parts of the Android API that the head calls, headless. External storage is
// the folder named by the environment variable FOM_DEVICE (else the current folder); storage
// permissions start denied and are granted when asked; StartActivity prints what the device
// would open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids in Resource.Designer.cs are final here: there is no library to merge.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetEnvironmentVariable("FOM_DEVICE") ?? ".");
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        internal Uri(string text, string path)
        {
            this.text = text;
            Path = path;
        }

        /// <summary>The local file behind a content URI.</summary>
        internal string Path { get; }

        public override string ToString() => text;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000
    }

    public class Context
    {
        internal static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        /// <summary>Prints what the device would open: the data, its type and the chooser's title.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Intent target = intent.Target ?? intent;
            // Unlike Android, this stub ignores the intent's flags, so GrantReadUriPermission has
            // no effect, and it starts no app.
            Console.WriteLine($"device opens: {target.Data} ({target.Type}) file {target.Data?.Path}" + (intent.Target != null ? $" in chooser \"{intent.Title}\"" : ""));
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal Intent Target { get; private set; }
        internal string Title { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser) { Target = target, Title = title };
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>
        /// Empty here, whereas Android's Activity.onCreate does the activity's setup and must be
        /// called by subclasses.
        /// </summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap
    {
        /// <summary>
        /// A fixed table of thirteen extensions. Android knows far more, so a type missing here
        /// gives null in this stub where a device may return one.
        /// </summary>
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf",
            ["doc"] = "application/msword",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint",
            ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["txt"] = "text/plain",
            ["htm"] = "text/html",
            ["html"] = "text/html",
            ["jpg"] = "image/jpeg",
            ["png"] = "image/png",
            ["mp4"] = "video/mp4",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>Null for an extension it does not know, as on a device.</summary>
        public string GetMimeTypeFromExtension(string extension) => Types.TryGetValue(extension, out string type) ? type : null;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context argument is ignored; one process-wide set decides for every context.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            lock (Context.GrantedPermissions)
                return Context.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    public static class FileProvider
    {
        /// <summary>A content URI for a file on external storage, the one root the manifest's paths name.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            string relative = Path.GetRelativePath(root, file.AbsolutePath);

            if (relative.StartsWith(".."))
                throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);

            string escaped = string.Join("/", relative.Split(Path.DirectorySeparatorChar).Select(System.Uri.EscapeDataString));

            return new Android.Net.Uri($"content://{authority}/{escaped}", file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The user grants what is asked; the answer reaches the activity later on the main thread.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Console.WriteLine("device: storage permission asked and granted");

            lock (Context.GrantedPermissions)
                Context.GrantedPermissions.UnionWith(permissions);

            Headless.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }
    }
}
