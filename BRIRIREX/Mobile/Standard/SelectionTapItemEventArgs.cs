/*
 * Immutable event data for a tap that reports two objects: a selected object and a sub-item inside
 * it.
 */
using System;

namespace BRIRIREX.Mobile.Standard
{
    public class SelectionTapItemEventArgs : EventArgs
    {
        readonly object selectedObject;
        readonly object selectedItem;

        /// <summary>
        /// The first argument becomes SelectedObject and the second becomes SelectedItem.
        /// </summary>
        public SelectionTapItemEventArgs(object selected, object subitem)
        {
            selectedObject = selected;
            selectedItem = subitem;
        }
        public object SelectedObject
        {
            get
            {
                return selectedObject;
            }
        }
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
        }

    }
}
