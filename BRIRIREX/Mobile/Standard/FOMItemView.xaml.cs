using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// One row of a folder's list, bound to a FOMItem; the info icon raises ClickInfo with this
    /// view as the sender.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FOMItemView : ContentView
    {
        public event EventHandler ClickInfo;

        public FOMItemView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizerInfo_Tapped(object sender, EventArgs e) => ClickInfo?.Invoke(this, EventArgs.Empty);
    }
}
