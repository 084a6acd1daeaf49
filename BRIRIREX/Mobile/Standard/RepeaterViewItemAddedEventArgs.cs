/*
 * Event data pairing a view with the model object it was added for. Both are set once in the
 * constructor and exposed read-only. The delegate below is the matching handler signature.
 */
using System;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    public class RepeaterViewItemAddedEventArgs : EventArgs
    {
        readonly View view;
        readonly object model;

        public RepeaterViewItemAddedEventArgs(View view, object model)
        {
            this.view = view;
            this.model = model;
        }
        public View View
        {
            get
            {
                return view;
            }
        }
        public object Model
        {
            get
            {
                return model;
            }
        }
    }
    public delegate void RepeaterViewItemAddedEventHandler(object sender, RepeaterViewItemAddedEventArgs args);
}
