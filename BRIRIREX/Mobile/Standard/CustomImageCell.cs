/*
 * An ImageCell subclass whose constructor adds nothing to the base.
 */
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    public class CustomImageCell : ImageCell
    {
        public CustomImageCell()
        {
        }
    }
}
