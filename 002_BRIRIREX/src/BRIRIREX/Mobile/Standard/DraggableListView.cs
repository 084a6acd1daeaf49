using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Adds nothing to ListView yet.
    /// </summary>
    public class DraggableListView : ListView
    {
        public DraggableListView() : base()
        {
        }
    }
}
