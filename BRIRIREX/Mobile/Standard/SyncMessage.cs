/*
 * MessagingCenter payload for sync notifications: text plus a confirmation flag.
 */
namespace BRIRIREX.Mobile.Standard
{
   public class SyncMessage
    {
        public string Message { get; set; }="";
        public bool ConfirmResult { get; set; }
    }
}
