/*
 * Settings screen where the user reorders languages and resets synchronization. The view model
 * feeds the saved language order to the draggable list. When the page disappears, the list's
 * current order is written back to the shared settings and saved. A reset is refused while the
 * sync view model passed to the constructor is busy.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile.Standard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {

        protected override async void OnDisappearing()
        {
            var lst = MyDraggableList.ItemsSource;
            // Clearing before re-adding makes the saved order exactly match the list as the user
            // left it, instead of appending to the old sequence.
            V2.SyncManagerFactory.Current.Settings.MyLanguagesOrden.Clear();

            foreach (EvvoMex.Shared.MetaLanguage item in lst)
            {
                V2.SyncManagerFactory.Current.Settings.MyLanguagesOrden.Add(item);
            }
            await V2.SyncManagerFactory.Current.SaveSettings();
        }



        SettingsViewModel vm;

        SyncViewModel syncVM;
        public SettingsPage(SyncViewModel syncVM)
        {
            InitializeComponent();
            BindingContext = vm = new SettingsViewModel();
            this.syncVM = syncVM;
        }
        private async void ButtonReset_Clicked(object sender, EventArgs e)
        {
            // The busy flag of the injected sync view model is the only guard against resetting
            // mid-sync.
            if (syncVM.IsBusy)
            {
                await MessageBox.Show("Cannot reset while the synchronization is in progress. Please wait for it to finish or go back to the previous screen and cancel the process.", "Sync in progress");
                return;
            }
            var wantToReset = await MessageBox.Show("This process deletes every document and starts the synchronization process from scratch. Please make sure you have an active internet connection before proceeding.", "Confirm Reset", "Reset now", "Later");
            if (!wantToReset)
                return;

            try
            {                
                V2.SyncManagerFactory.Current.ResetSettings();
                // After the reset, InitDowload subscribers are told on the UI thread to restart
                // downloading, then this page closes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<SyncMessage>(new SyncMessage(), Messages.InitDowload);
                });
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {

                await Application.Current.MainPage.DisplayAlert("An error ocurred", ex.GetBaseException().Message, "OK");
            }
        }
    }
}
