/*
 * Each Messages.StartNative message runs one sync on a background thread. The sync fetches the
 * delta from SyncManagerFactory.Current and, when the delta has a message, waits on a
 * TaskCompletionSource until a StartConfirmDowload message answers the ConfirmDowload prompt. It
 * then processes the delta while forwarding download progress. The two fields are the handles that
 * the message handlers share with the running sync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BRIRIREX.Mobile.Standard;
using BRIRIREX.Mobile.Standard.V2;
using EvvoMex.Shared;
using EvvoMex.Shared.V2;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Droid
{
    /// <summary>
    /// The platform's sync service: on Messages.StartNative it runs one sync of the app's manager
    /// in the background, asks to confirm what the list changes, reports progress, and always
    /// ends with Messages.DownloadFinished; Messages.Stop cancels it.
    /// </summary>
    public class SyncService
    {
        CancellationTokenSource cancellation;
        TaskCompletionSource<bool> confirmation;

        public SyncService()
        {
            MessagingCenter.Subscribe<SyncMessage>(this, Messages.StartNative, m => Task.Run(Sync));
            // Cancels only the most recently started sync. Before the first sync, cancellation is
            // null and Stop does nothing.
            MessagingCenter.Subscribe<SyncMessage>(this, Messages.Stop, m => cancellation?.Cancel());
            // An answer with no prompt pending, or a second answer to the same prompt, changes
            // nothing.
            MessagingCenter.Subscribe<SyncMessage>(this, Messages.StartConfirmDowload, m => confirmation?.TrySetResult(m.ConfirmResult));
        }

        async Task Sync()
        {
            SyncManager manager = SyncManagerFactory.Current;
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            var failed = new List<DocumentFile>();
            bool success = false;

            DownloadProgressDelegate progress = (s, e) => MessagingCenter.Send(manager, Messages.Progress, e);
            manager.FileDownloadProgress += progress;

            try
            {
                EntryDelta delta;
                try
                {
                    delta = await manager.GetDelta(token);
                }
                catch (Exception ex)
                {
                    await MessageBox.Show(ex.Message, "Sync failed");
                    // This return still runs the finally below, so the page gets DownloadFinished
                    // with success false and no failed files.
                    return;
                }

                string message = delta.GetMessage();
                if (!string.IsNullOrEmpty(message))
                {
                    confirmation = new TaskCompletionSource<bool>();
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new SyncMessage { Message = message }, Messages.ConfirmDowload));

                    // Later applies nothing: the sync is not done, so it does not count as one.
                    if (!await confirmation.Task)
                        return;
                }

                failed = await manager.ProcessDelta(delta, false, token);
                // Two failed files, or a Stop during processing, leave success false. With two
                // failed files, the finally also sends Retry.
                success = failed.Count == 0 && !token.IsCancellationRequested;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Detached on every exit; otherwise the next sync would add its handler on top of
                // this one for the same manager.
                manager.FileDownloadProgress -= progress;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // MessagingCenter's sender slot carries the failed files, and the argument
                    // carries success.
                    MessagingCenter.Send(new EvvoMex.Shared.V2.DeltaProcessingCompleteEventArgs(failed.ToArray()), Messages.DownloadFinished, success);

                    if (failed.Count > 0)
                        MessagingCenter.Send(new SyncMessage(), Messages.Retry);
                });
            }
        }
    }
}
