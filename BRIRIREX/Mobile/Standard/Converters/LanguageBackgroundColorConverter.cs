/*
 * Highlights the entry whose integer id matches the first language in the current SyncManager
 * settings; every other id gets the default colour.
 */
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard.Converters
{
    public class LanguageBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var key = (int)value;
                // Only the first element of MyLanguagesOrden is compared. If the list is empty, st
                // is null and the default colour is returned.
                var st = BRIRIREX.Mobile.Standard.V2.SyncManagerFactory.Current.Settings.MyLanguagesOrden.FirstOrDefault();

                if (st != null && st.MetaLanguageID == key)
                {
                    return Color.FromRgb(36, 135, 201);
                }

                return Color.FromRgb(169, 196, 230);
            }
            catch { }
            return Color.FromRgb(169, 196, 230);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
