using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// The start screen. Made at the app's start, entering it also tells the waiting root folder
    /// page to load.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialPage : ContentPage
    {
        readonly bool appStart;

        public InitialPage(bool appStart)
        {
            InitializeComponent();
            this.appStart = appStart;
        }

        async void ButtonEnter_Clicked(object sender, EventArgs e)
        {
            // As the main page (iOS) it is replaced by the browser; pushed as a modal it pops
            // itself, so the browser below has appeared before it is told to load.
            if (Application.Current.MainPage == this)
            {
                var rootPage = new RootFolderPage(true);
                NavigationPage.SetBackButtonTitle(rootPage, "");
                Application.Current.MainPage = new NavPage(rootPage);
            }
            else
            {
                await Navigation.PopModalAsync();
            }

            if (appStart)
                MessagingCenter.Send(new SyncMessage(), Messages.InitDowload);
        }
    }
}
