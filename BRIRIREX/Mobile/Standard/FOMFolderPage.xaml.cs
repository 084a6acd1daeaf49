/*
 * Hosts a supplied folder view in the page's absolute layout, with proportional bounds that
 * stretch it across the whole layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile.Standard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FOMFolderPage : ContentPage
    {
        public FOMFolderPage(FOMFolderView folderView)
        {
            InitializeComponent();

            this.MainLayout.Children.Add(folderView, new Rectangle(1, 1, 1, 1), AbsoluteLayoutFlags.All);
        }
    }
}
