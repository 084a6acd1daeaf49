/*
 * Picks a row background colour from an integer index so that alternating rows differ, both at the
 * same partial transparency.
 */
using System.Globalization;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard.Converters
{
    public class IndexBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            try {
                // The alpha is (int)(0.4 * 255) = 102. Index 4 gives 4 % 2 = 0, so the first
                // colour. Index 3 or -3 gives a non-zero remainder, so white. A null or non-int
                // value throws on the cast and falls through to white.
                return ((int)value) % 2 == 0 ? Color.FromRgba(179, 229, 252, (int)(0.4 * 255)) : Color.FromRgba(255, 255, 255, (int)(0.4 * 255));
            }
            catch { }
            return Color.FromRgba(255, 255, 255, (int)(0.4 * 255));
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
