/*
 * Shows one document's details with its files sorted by language, and passes close and see-also
 * taps to the host as events. Setting SelectedItem rebinds both the view and the language list,
 * and a tapped file goes to the folder view to be opened.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvvoMex.Shared;

namespace BRIRIREX.Mobile.Standard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetaDocumentView : ContentView
    {
        private FOMItem selectedItem;
        private MetaDocument document;

        public event EventHandler ClickClose;
        public event EventHandler ClickSeeAlso;

        public FOMItem SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                // A null item, or an item without a Document, takes the else branch and clears the
                // view.
                document = value?.Document;

                if (document != null)
                {
                    // ToList sorts once, so the list does not re-sort each time ItemsSource
                    // enumerates it.
                    var listLang = document.Files.OrderBy(f => f.GetIndexLanguage()).ToList();
                    ListLanguages.ItemsSource = listLang;
                    BindingContext = document;
                } else
                {
                    BindingContext = null;
                    ListLanguages.ItemsSource = null;
                }
            }
        }

        public MetaDocumentView()
        {
            InitializeComponent();
            CloseImage.Source = ImageSource.FromFile("Exit");
            SeeAlso.Source = ImageSource.FromFile("SeeAlsoFiles");
        }

        /// <summary>
        /// The view itself is the sender, not the tapped gesture.
        /// </summary>
        private void TapGestureRecognizerClose_Tapped(object sender, EventArgs e) => ClickClose?.Invoke(this, EventArgs.Empty);

        private void TapGestureRecognizerSeeAlso_Tapped(object sender, EventArgs e) => ClickSeeAlso?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Reads selectedItem.Description, so SelectedItem must be set before a file is tapped.
        /// </summary>
        private void RepeaterView_SelectedItemChanged(object sender, SelectionTapItemEventArgs args)
        {
            var file = args.SelectedItem as DocumentFile;
            // The tapped file opens under the shown document's description.
            FOMFolderView.OpenFileDocument(file, selectedItem.Description);
        }

    }
}
