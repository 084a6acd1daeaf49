/*
 * Shows a folder's items as a list and lets the user move down through nested folders, open files,
 * and view related documents. Setting Folder builds the view model and binding context, and
 * CreatePage reads that view model, so Folder must be set first. Choosing a subfolder, or "see
 * also" from the info overlay, creates a new FOMFolderView and pushes its page. Choosing a file
 * passes the document's default file to OpenFileDocument.
 */
using EvvoMex.Shared;
using EvvoMex.Shared.V2;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FOMFolder = EvvoMex.Shared.V2.FOMFolder;

namespace BRIRIREX.Mobile.Standard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FOMFolderView : ContentView
    {
        FOMFolderViewModel vm;
        FOMItem item;

        public FOMItem Folder
        {
            get => item;
            set
            {
                item = value;
                // vm and BindingContext are set together so the XAML bindings and CreatePage use
                // the same item. If Folder is never set, vm stays null and CreatePage throws.
                BindingContext = vm = new FOMFolderViewModel(item);
            }
        }

        /// <summary>
        /// Holds the document whose info overlay is open. ClickInfoItem sets it, ClickCloseItem
        /// clears it, and ClickSeeAlsoItem reads it.
        /// </summary>
        public MetaDocument SelectedItem { get; private set; }
    	
    	public FOMFolderView()
    	{
    		InitializeComponent();
            ItemsListView.ItemSelected += ItemsListView_ItemSelected;
        }

        public ContentPage CreatePage() 
        {
            return new FOMFolderPage(this)
            {
                Title = vm.Item.Description
            };
        }

        async void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (FOMItem)e.SelectedItem;
            // The event also fires with null when the selection is cleared, including by the reset
            // below, so that case is skipped.
            if (item == null)
                return;
            // Clearing the selection lets the same row be tapped again.
            ItemsListView.SelectedItem = null;

            if(item.IsFolder)
            {
                var fview = new FOMFolderView
                {
                    Folder = item
                };
                // Errors from building the page or navigating are only written to debug output,
                // and the current page stays.
                try
                {
                    var page = fview.CreatePage();
                    NavigationPage.SetBackButtonTitle(page, "");
                    await Navigation.PushAsync(page);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            }
            else // it is a FileDocument
            {
                OpenFileDocument(item.Document.GetDefaultDocument(), item.Description);
                
            }
        }

        protected void ClickInfoItem(object sender, EventArgs e)
        {
            // The sender must be an FOMItemView bound to an FOMItem, or the cast throws.
            var item = (FOMItem)((FOMItemView)sender).BindingContext;
            SelectedItem = item.Document;
            overlay.IsVisible = true;
            documentView.SelectedItem = item;
        }

        protected void ClickCloseItem(object sender, EventArgs e)
        {
            SelectedItem = null;
            overlay.IsVisible = false;
        }

        protected async void ClickSeeAlsoItem(object sender, EventArgs e)
        {
            // Wraps the related documents in an in-memory folder titled after the document, so
            // this same view can list them. If SelectedItem is null, this throws outside the try.
            var item = new FOMItem(new FOMFolder
            {
                Name = SelectedItem.PrincipalTitle,
                Documents = SelectedItem.SeeAlsoDocuments
            });
            var fview = new FOMFolderView
            {
                Folder = item
            };
            try
            {
                var page = fview.CreatePage();
                NavigationPage.SetBackButtonTitle(page, "");
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so failures are shown to the user
        /// as alerts.
        /// </summary>
        public static async void OpenFileDocument(DocumentFile doc, string title)
        {
            try
            {
                var lpath = LocalStorage.GetDestFilePath(doc);
                if (!LocalStorage.FileExists(lpath))
                {
                    await Application.Current.MainPage.DisplayAlert("Cannot open file", 
                        "This file is not yet available. Please wait for the synchronization process to complete or restart it if it has already completed.", "OK");
                    return;
                }
                DependencyService.Get<IFileOpener>().OpenFile(lpath, title);
            }
            catch (Exception)
            {
                // Any exception in the try, including while resolving the path, shows this
                // message.
                await Application.Current.MainPage.DisplayAlert("Cannot open file", "Make sure you have an application that can handle the file type", "OK");
            }
        }
    }

    public class FOMFolderViewModel
    {
        public FOMItem Item { get; }

        public FOMFolderViewModel(FOMItem currentItem)
        {
            Item = currentItem;
        }
    }
}
