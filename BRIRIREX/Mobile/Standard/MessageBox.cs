using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// An alert on the main page. With a cancel button it returns whether accept was chosen;
    /// without one it returns true once the alert is dismissed.
    /// </summary>
    public static class MessageBox
    {
        public static async Task<bool> Show(string message, string title, string accept = "OK", string cancel = null)
        {
            if (cancel == null)
            {
                await Application.Current.MainPage.DisplayAlert(title, message, accept);
                return true;
            }

            return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
