/*
 * Shows a folder tree and decides when to start a sync. Appearing (unless the page was built to
 * wait), a finished sync, a settings save and the download or storage-permission messages all run
 * one lazily built Init command. Init checks storage permission, initializes the sync manager,
 * builds the folder hierarchy and updates a shared item view-model on the main thread. It then
 * broadcasts a sync start at most once, until InitDowload clears the flag.
 */
using System;
using System.Threading.Tasks;
using BRIRIREX.Mobile.Standard.V2;
using EvvoMex.Shared.V2;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile.Standard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RootFolderPage : ContentPage
	{
		SyncViewModel vm;
		bool waitToInitialize;
		Command init;
		FOMItem rootFolderVM;
		FOMFolderView rootView;
        /// <summary>
        /// Set when Init starts a sync, so later Init runs don't start another; only InitDowload
        /// clears it.
        /// </summary>
        bool syncedOnce;

		public RootFolderPage(bool waitToInitialize = false)
		{
			InitializeComponent();
			BindingContext = vm = new SyncViewModel();

			rootView = new FOMFolderView();

			SubContent.Content = rootView;

			vm.SyncFinished += Vm_SyncFinished;

			MessagingCenter.Subscribe<SyncManager>(this, Messages.SettingsSaved, (m) => Init.Execute(null));

			MessagingCenter.Subscribe<SyncMessage>(this, Messages.InitDowload, (m) =>
			{
				InitDowload();
			});

			MessagingCenter.Subscribe<SyncMessage>(this, Messages.StoragePermission, (m) =>
			{
				InitDowload();
            });

            // When true, OnAppearing skips Init, so loading waits for one of the messages or a
            // finished sync.
            this.waitToInitialize = waitToInitialize;
		}

		private void Vm_SyncFinished(object sender, EventArgs e)
		{
			Init.Execute(null);
		}

		async void SettingToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (SyncManagerFactory.Current == null ||
				SyncManagerFactory.Current.Settings == null ||
				SyncManagerFactory.Current.Settings.Entry == null)
			{
				await MessageBox.Show("No data", "Please Sync first.", "OK");
				return;
			}

			var page = new SettingsPage(vm);

			NavigationPage.SetBackButtonTitle(page, "");
			await Navigation.PushAsync(page);
		}

		async void IniToolbarItem_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new InitialPage(false));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Paired with vm.Unsubscribe in OnDisappearing.
			vm.Subscribe();
			vm.ResetStatus();

			if (!waitToInitialize)
			{
				Init.Execute(null);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			vm.Unsubscribe();
		}

		void InitDowload()
		{
			// Clearing the flag and setting SyncPending makes the sync check in Init pass unless
			// the view-model is busy.
			syncedOnce = false;
			Settings.SyncPending = true;
			Init.Execute(null);
		}

		Command Init
		{
			get
			{
				return init ?? (init = new Command(async () =>
				{
                    try
                    {
						var permissionHelper = DependencyService.Get<IPermissionHelper>();
						// With no helper registered, storage permission is treated as granted;
						// with one, Init stops when permission is missing.
						var missingPermissions = permissionHelper != null;
						if (missingPermissions)
							missingPermissions = !await permissionHelper.HasStoragePermissions();

						if (missingPermissions)
							return;

	                    await SyncManagerFactory.Initialize();

                        var rootFolder = await SyncManagerFactory.Current.GenerateFolderHierarchy();

	                    if (rootFolder != null)
	                    {
							// The first result creates the view-model and later ones refresh that
							// same instance, so the view's Folder is assigned only once.
							Device.BeginInvokeOnMainThread(() => {
								if (rootFolderVM == null)
									rootFolderVM = new FOMItem(rootFolder);
								else
									rootFolderVM.Refresh(rootFolder);

								if (rootView.Folder == null)
									rootView.Folder = rootFolderVM;
								
							});
						}

                        // For example, with LastSync two days old and WiFi active a sync starts;
                        // the default LastSync of DateTime.MinValue always counts as older than a
                        // day.
                        if (!vm.IsBusy &&
                            !syncedOnce &&
                            (rootFolder == null ||
                            Settings.SyncPending ||
                           ((Settings.LastSync < DateTime.Now.AddDays(-1)) && vm.IsWiFiActive)))
                        {
                            syncedOnce = true;
                            await ShowSyncPage();
                        }

                    }
					catch (Exception e)
					{
						// Any failure is written to the console and the command ends without
						// rethrowing.
						Console.WriteLine(e.ToString());
					}
				}));
			}
		}

		async Task ShowSyncPage()
		{
			await SyncManagerFactory.Initialize();
			SyncViewModel.BroadcastStart();
		}
	}
}
