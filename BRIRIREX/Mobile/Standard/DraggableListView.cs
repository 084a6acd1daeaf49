using System.Collections;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// A list whose DraggableViewCell rows can be reordered by drag and drop, in ItemsSource itself.
    /// </summary>
    public class DraggableListView : ListView
    {
        public DraggableListView() : base()
        {
        }

        /// <summary>
        /// Puts item where target is; the items between them shift by one.
        /// </summary>
        public void MoveItem(object item, object target)
        {
            var items = (IList)ItemsSource;
            int to = items.IndexOf(target);

            items.Remove(item);
            items.Insert(to, item);
        }
    }
}
