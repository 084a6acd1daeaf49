/*
 * Fixed user-facing title and messages that report whether a synchronization run succeeded or some
 * file downloads failed.
 */
namespace BRIRIREX.Mobile.Standard
{
    public static class Strings
    {
        public static readonly string SyncCompleteTitle = "Synchronization process completed";
        public static readonly string SyncCompleteSuccess = "Process completed successfully.";
        public static readonly string SyncCompleteFailed = "Some files failed downloading, please make sure you have an active internet connection and restart the process.";
    }
}
