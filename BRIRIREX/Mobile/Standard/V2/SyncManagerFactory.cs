/*
 * Holds one shared SyncManager, created on the first Initialize call with the platform's app root
 * path. Later calls return without doing anything.
 */
using System;
using System.Threading.Tasks;
using EvvoMex.Shared.V2;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard.V2
{
    public static class SyncManagerFactory
    {
        static SyncManager current;

        public static SyncManager Current => current;

        public static async Task Initialize()
        {
            // current is assigned before its own Initialize is awaited, so a second caller returns
            // at once even while the first is still initializing.
            if (current != null)
            {
                return;
            }
            current = new SyncManager(DependencyService.Get<INativeStorage>().GetAppRootPath());

            try
            {
                await current.Initialize();

                current.SettingsSaved += (s, e) =>
                {
                    MessagingCenter.Send(current, Messages.SettingsSaved);
                };
            }
            catch (Exception ex)
            {
                // The error is only written to the console. current stays set and the
                // SettingsSaved forwarding is not attached.
                Console.WriteLine(ex.ToString());
            }


        }
    }
}
