/*
 * Wraps either a folder or a document as a bindable tree node for a Xamarin.Forms view, with child
 * nodes kept in SubItems. Refresh reconciles those children against a folder snapshot: matching
 * children are updated in place (folders recursively), vanished ones are removed, new ones are
 * inserted in sorted order, and every Index is then renumbered. Sorting puts folders before files,
 * then orders by Description. Changes to a document's files, and each refresh, raise one batch of
 * property notifications on the main thread.
 */
using EvvoMex.Shared.V2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using MvvmHelpers;
using EvvoMex.Shared;
using FOMFolder = EvvoMex.Shared.V2.FOMFolder;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Each instance is either a folder item (Folder set, Document null) or a file item (Document
    /// set, Folder null).
    /// </summary>
    public class FOMItem : INotifyPropertyChanged, IComparable<FOMItem>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public FOMFolder Folder { get; }
        MetaDocument document;
        public MetaDocument Document
        {
            get => document;
            // Unsubscribing the old document's files first stops a replaced document from still
            // raising this item's notifications.
            private set
            {
                if (document != null)
                    foreach (EvvoMex.Shared.DocumentFile d in document.Files)
                        d.PropertyChanged -= File_PropertyChanged;
                document = value;
                if (document != null)
                    foreach (EvvoMex.Shared.DocumentFile d in document.Files)
                        d.PropertyChanged += File_PropertyChanged;
            }
        }

        /// <summary>
        /// Any file property change re-raises the item's whole notification set, including ItemIcon
        /// and IsDownloaded.
        /// </summary>
        void File_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged();
        }

        string iconName = "File";
        public ObservableRangeCollection<FOMItem> SubItems { get; } = new ObservableRangeCollection<FOMItem>();

        public bool IsFolder { get; }
        public bool IsFile { get; }

        public ImageSource ItemIcon
        {
            get
            {
                // A document that is not downloaded shows the sync icon whatever iconName holds;
                // folders always count as downloaded.
                if (!IsDownloaded) return ImageSource.FromFile("DocumentSync");
                return ImageSource.FromFile(iconName);
            }
        }
        /// <summary>
        /// The prefix sorts folders first: folder "Zeta" gives "001Zeta", which precedes file
        /// "Alpha" as "002Alpha".
        /// </summary>
        string ComparableName => (IsFolder ? "001" : "002") + Description;

        public string Description => IsFile ? Document.PrincipalTitle : Folder.Name;
        /// <summary>
        /// Checking IsFolder first keeps folder items from reading their null Document.
        /// </summary>
        public bool IsIconInfoVisible => !IsFolder && (Document.Files.Count > 1 || Document.SeeAlso.Count > 0);

        public bool IsDownloaded => IsFolder || Document.IsDownloaded;

        public int Index { get; private set; } = 0;

        /// <summary>
        /// Refresh runs here, so building a folder item builds its entire subtree.
        /// </summary>
        public FOMItem(FOMFolder folder)
        {
            Folder = folder;
            iconName = "EmptyFolder";
            IsFolder = true;
            Refresh(folder);
        }

        public FOMItem(MetaDocument entry)
        {
            Document = entry;
            iconName = "File";
            IsFile = true;
        }

        internal void Refresh(FOMFolder folder)
        {
            // The loop enumerates a copy because it removes items from SubItems.
            foreach (FOMItem itm in SubItems.ToList())
            {
                if (itm.IsFolder)
                {
                    // Folders are matched by Name and documents by MetaDocumentID; with duplicate
                    // keys, only the first match is used.
                    FOMFolder subfolder = folder.SubFolders.FirstOrDefault(o => o.Name == itm.Folder.Name);
                    if (subfolder != null)
                    {
                        itm.Refresh(subfolder);
                        itm.OnPropertyChanged();
                    }
                    else SubItems.Remove(itm);
                }
                else if (itm.IsFile)
                {
                    MetaDocument d = folder.Documents.FirstOrDefault(o => o.MetaDocumentID == itm.Document.MetaDocumentID);
                    if (d != null)
                    {
                        itm.Document = d;
                        itm.OnPropertyChanged();
                    }
                    else SubItems.Remove(itm);
                }
            }

            foreach (FOMFolder subfolder in folder.SubFolders)
            {
                if (!SubItems.Any(o => o.IsFolder && o.Folder.Name == subfolder.Name))
                {
                    FOMItem itm = new FOMItem(subfolder);
                    // This Index is provisional, because later inserts shift positions; the final
                    // loop rewrites it.
                    itm.Index = GetPosition(itm);
                    SubItems.Insert(itm.Index, itm);
                }
            }
            foreach (MetaDocument entry in folder.Documents)
            {
                if (!SubItems.Any(o => o.IsFile && o.Document.MetaDocumentID == entry.MetaDocumentID))
                {
                    FOMItem itm = new FOMItem(entry);
                    itm.Index = GetPosition(itm);
                    SubItems.Insert(itm.Index, itm);
                }
            }
            // Inserts and removals shift the entries after them, so each one takes its position.
            for (int i = 0; i < SubItems.Count; i++)
            {
                SubItems[i].Index = i;
                SubItems[i].OnPropertyChanged();
            }
            OnPropertyChanged();
        }
        /// <summary>
        /// A linear scan returns the first slot whose item compares greater or equal, or Count to
        /// append. Example: with ["001A","002B"], new "001C" is greater than "001A" but not "002B",
        /// so it returns 1.
        /// </summary>
        int GetPosition(FOMItem itm)
        {
            int i;
            for (i = 0; i < SubItems.Count; i++)
                if (itm.CompareTo(SubItems[i]) <= 0)
                    break;
            return i;
        }

        void OnPropertyChanged()
        {
            // Events are posted to the main thread, so subscribers receive them after this call
            // returns, not during it.
            Device.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIconInfoVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemIcon)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloaded)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Index)));
            });
        }

        public int CompareTo(FOMItem other) => ComparableName.CompareTo(other.ComparableName);
    }
}
