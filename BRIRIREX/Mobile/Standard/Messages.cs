/*
 * Collects the MessagingCenter keys that sync code sends and subscribes on, plus interfaces for
 * platform services such as storage permission, the app root path and opening files.
 */
using System;
namespace BRIRIREX.Mobile.Standard
{
    public static class Messages
    {
        public const string Start = "START";
        public const string Stop = "STOP";
        /// <summary>
        /// Sent by SyncViewModel once AcquirePubID succeeds, for platform code to run the actual
        /// download.
        /// </summary>
        public const string StartNative = "STARTNATIVE";
        public const string DownloadFinished = "DOWNLOADFINISHED";
        public const string Progress = "PROGRESS";
        //Fired when settings are saved in shared lib
        public const string SettingsSaved = "SETTINGSSAVED";
        public const string Retry = "RETRY";
        public const string ConfirmDowload = "CONFIRM";
        public const string StartConfirmDowload = "STARTCONFIRM";
        public const string InitDowload = "INITDOWLOAD";
        public const string StoragePermission = "STORAGEPERMISSIONGRANTED";
    }

    public interface IPermissionHelper
    {
        System.Threading.Tasks.Task<bool> HasStoragePermissions();
    }

    /// <summary>
    /// SyncManagerFactory resolves this through DependencyService to get the root path for its
    /// SyncManager.
    /// </summary>
    public interface INativeStorage
    {
        string GetAppRootPath();
    }

    public interface IFileOpener
    {
        void OpenFile(string path, string title);
    }
}
