using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Adds nothing to ViewCell yet.
    /// </summary>
    public class DraggableViewCell : ViewCell
    {
        public DraggableViewCell():base(){

        }
    }
}
