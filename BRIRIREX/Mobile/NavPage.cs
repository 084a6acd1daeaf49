/*
 * A navigation page that only forwards its root page to the base class.
 */
using Xamarin.Forms;


namespace BRIRIREX.Mobile
{
	public class NavPage : NavigationPage
	{
		public NavPage(Page root) : base(root)
		{
		}
	}
}
