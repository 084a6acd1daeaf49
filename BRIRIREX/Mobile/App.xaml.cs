/*
 * Sets up the app at launch: it starts App Center analytics and crash reporting, then chooses the
 * first page by platform, with InitialPage shown alone on iOS and, on Android, shown modally over
 * a root folder page in a navigation stack.
 */
using BRIRIREX.Mobile.Standard;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Started before any page is built, so reporting also covers page setup.
            AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>;",
                  typeof(Analytics), typeof(Crashes));

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MainPage = new InitialPage(true);
                    break;
                case Device.Android:
                    // Initialize the root ROOT FOLDER to stack navigator
                    var rootPage = new RootFolderPage(true);
                    NavigationPage.SetBackButtonTitle(rootPage, "");

                    // Initialize the Modal navigator
                    MainPage = new NavPage(rootPage);
                    // Pushed without animation and not awaited, so InitialPage covers the root
                    // page from launch, and closing it shows the navigation stack.
                    MainPage.Navigation.PushModalAsync(new InitialPage(true), false);
                    break;
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
