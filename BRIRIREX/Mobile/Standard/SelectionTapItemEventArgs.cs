using System;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Holds a tapped object and its sub-item; SelectedObject returns the first constructor
    /// argument and SelectedItem the second.
    /// </summary>
    public class SelectionTapItemEventArgs : EventArgs
    {
        readonly object Selecteditem;
        readonly object SelectedSubitem;

        public SelectionTapItemEventArgs(object selected, object subitem)
        {
            Selecteditem = selected;
            SelectedSubitem = subitem;
        }
        public object SelectedObject
        {
            get
            {
                return Selecteditem;
            }
        }
        public object SelectedItem
        {
            get
            {
                return SelectedSubitem;
            }
        }

    }
}
