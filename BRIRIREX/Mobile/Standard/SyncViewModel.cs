/*
 * Drives the sync screen through MessagingCenter. A Start message runs connectivity and WiFi
 * checks, initializes the shared SyncManager, calls AcquirePubID and then sends StartNative for
 * platform code to download. Progress messages update the bar and status text. DownloadFinished
 * clears the pending flag, records the time on success and resets the view. IsBusy gates both
 * commands: it is set when a sync starts and cleared when a check fails, the user declines, or the
 * sync ends.
 */
using System;
using System.Linq;
using EvvoMex.Shared;
using EvvoMex.Shared.V2;
using MvvmHelpers;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using DeltaProcessingCompleteEventArgs = EvvoMex.Shared.V2.DeltaProcessingCompleteEventArgs;

namespace BRIRIREX.Mobile.Standard
{
    public class SyncViewModel : BaseViewModel
    {
        private double progress;
        private bool showProgressBar;
        private bool showActivityIndicator;
        private Command startSync;
        private Command stopSync;
        /// <summary>
        /// Keeps the Start, Retry, Confirm and DownloadFinished subscriptions from being added more
        /// than once per instance.
        /// </summary>
        private bool initialized = false;
        private string statusText = "";
        /// <summary>
        /// Guards the IsBusy check-and-set in OnStart, so two Start messages cannot both begin a
        /// sync.
        /// </summary>
        object locker = new Object();

        public SyncViewModel()
        {
            PropertyChanged += SyncViewModel_PropertyChanged;
        }

        private void SyncViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName ?? "")
            {
                // Every IsBusy change re-evaluates both commands, so the Start and Stop buttons
                // enable and disable in step.
                case nameof(IsBusy):
                    ResetCanExecute();
                    break;
                default:
                    break;
            }
        }

        public string StatusText
        {
            get { return statusText; }
            set { SetProperty(ref statusText, value); }
        }

        public double Progress
        {
            get { return progress; }
            set { SetProperty(ref progress, value); }
        }

        public bool ShowProgressBar
        {
            get { return showProgressBar; }
            set { SetProperty(ref showProgressBar, value); }
        }

        public bool ShowActivityIndicator
        {
            get { return showActivityIndicator; }
            set { SetProperty(ref showActivityIndicator, value); }
        }

        public Command StartSync
        {
            get
            {
                // Created lazily once. It can run only while not busy, and only sends a message;
                // the work happens in OnStart of any subscribed instance.
                return startSync ?? (startSync = new Command(() =>
                {
                    BroadcastStart(); 
                }, () =>
                {
                    return IsNotBusy;
                }));
            }
        }

        public Command StopSync
        {
            get
            {
                return stopSync ?? (stopSync = new Command(() =>
                {
                    BroadcastStop();
                }, () =>
                {
                    return IsBusy;
                }));
            }
        }

        /// <summary>
        /// Static, so any code can request a sync. Nothing happens unless some instance has called
        /// Subscribe.
        /// </summary>
        public static void BroadcastStart()
        {
            MessagingCenter.Send(new SyncMessage(), Messages.Start);            
        }

        void OnStart()
        {
            lock (locker)
            {
                if (IsBusy)
                {
                    // A sync is already running, so this request is dropped.
                    return;
                }
                IsBusy = true;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowProgressBar = false;
                ShowActivityIndicator = true;
                StatusText = "Checking connectivity";
            });

            //check connectivity
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                // IsBusy is reset only after the alert is dismissed, back on the main thread,
                // because the continuation runs off it.
                Application.Current.MainPage.DisplayAlert("Sync failed", "Cannot start sync process because there is no internet connection", "OK").ContinueWith(r =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    });
                });
                return;
            }

            //Confirm secondly if wifi is not active
            if (!IsWiFiActive)
            {
                Application.Current.MainPage.DisplayAlert("No WiFi", "We detected you are not connected to any WiFi networks. Standard charges may apply for downloads over a mobile network.", "Sync Anyway", "Maybe Later").ContinueWith(r =>
                {
                    // True means the user chose "Sync Anyway".
                    if (r.Result)
                    {
                        //Continue
                        InitiateSync();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = false;
                        });
                    }
                });

            }
            else
            {
                InitiateSync();
            }

        }

        void InitiateSync()
        {
            V2.SyncManagerFactory.Initialize().ContinueWith(t =>
            {
                V2.SyncManagerFactory.Current.AcquirePubID().ContinueWith(r =>
                {
                    // On success IsBusy stays true. It is cleared later by SyncEnded when
                    // DownloadFinished arrives.
                    if (r.Result)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StatusText = "Acquiring document list from remote server.";
                            // Marks a sync as in progress; SyncEnded clears it.
                            Settings.SyncPending = true;
                            // Broadcast to platform-specific services to start sync process
                            MessagingCenter.Send(new SyncMessage(), Messages.StartNative);

                        });

                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = false;
                            Application.Current.MainPage.DisplayAlert("Can't reach BRARIVEL", "We're unable to connect to the server at this moment. Please verify your internet connection or try again later.", "OK");
                        });
                    }
                });
            });
        }

        async void OnRetry()
        {
            var t = await MessageBox.Show(Strings.SyncCompleteFailed, Strings.SyncCompleteTitle, "RETRY", "LATER");
            if (t)
                OnStart();
        }

        async void OnConfirmDowload(string msg)
        {
            var t = await MessageBox.Show(msg, "Please confirm", "Continue", "Later");
            // Passes the user's Continue/Later answer back to whoever sent ConfirmDowload, using
            // the StartConfirmDowload key.
            MessagingCenter.Send(new SyncMessage { ConfirmResult = t }, Messages.StartConfirmDowload);

        }

        public static void BroadcastStop()
        {
            MessagingCenter.Send(new SyncMessage(), Messages.Stop);
        }

        //Helper property so we can display a sync recommendation to users connecting  via mobile broadband
        public bool IsWiFiActive => CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);

        void ResetCanExecute()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartSync.ChangeCanExecute();
                StopSync.ChangeCanExecute();
            });

        }

        public void Subscribe()
        {
            // Progress is the only subscription that Unsubscribe removes, so it is re-added on
            // every call. The others persist once initialized is set.
            MessagingCenter.Subscribe<SyncManager, DownloadProgressEventArgs>(this, Messages.Progress, HandleProgress);
            //Subscription that should happen only once if not active
            if (!initialized)
            {
                MessagingCenter.Subscribe<DeltaProcessingCompleteEventArgs, bool>(this, Messages.DownloadFinished, SyncEnded);
                MessagingCenter.Subscribe<SyncMessage>(this, Messages.Start, m => OnStart());
                MessagingCenter.Subscribe<SyncMessage>(this, Messages.Retry, m => OnRetry());
                MessagingCenter.Subscribe<SyncMessage>(this, Messages.ConfirmDowload, m => OnConfirmDowload(m.Message));
                initialized = true;
            }
        }

        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<SyncManager, DownloadProgressEventArgs>(this, Messages.Progress);
        }

        void HandleProgress(SyncManager mgr, DownloadProgressEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowProgressBar = true;
                ShowActivityIndicator = false;
                // For example, TotalFilesDownloaded 3, TotalFiles 10 and FailedCount 1 give
                // "Downloaded 3 of 10 documents. 1 failed."; with no failures the second sentence
                // is omitted.
                Progress = e.TotalBatchPercentage;
                var _status = $"Downloaded {e.TotalFilesDownloaded} of {e.TotalFiles} documents.";
                if (e.FailedCount > 0)
                {
                    _status += $" {e.FailedCount} failed.";
                }

                StatusText = _status;
            });
        }

        void SyncEnded(DeltaProcessingCompleteEventArgs args, bool success)
        {
            // Cleared whether or not the sync succeeded, but LastSync advances only on success.
            Settings.SyncPending = false;
            if (success)
                Settings.LastSync = DateTime.Now;

            Device.BeginInvokeOnMainThread(() =>
            {
                Progress = 0;
                ShowProgressBar = false;
                ShowActivityIndicator = false;
                // SyncFinished handlers run while IsBusy is still true; it is cleared right after.
                OnSyncFinished();
                IsBusy = false;
                ResetStatus();
            });
        }

        public void ResetStatus()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // An empty property name tells bindings that every property changed, so all bound
                // values are read again.
                OnPropertyChanged("");
            });
        }

        /// <summary>
        /// Raised on the main thread from SyncEnded when a DownloadFinished message arrives.
        /// </summary>
        public event EventHandler SyncFinished;

        void OnSyncFinished()
        {
            SyncFinished?.Invoke(this, EventArgs.Empty);
        }
    }

}
