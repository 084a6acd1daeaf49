/*
 * Binds text in upper case and turns null or non-string values into an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BRIRIREX.Mobile.Standard.Converters
{
    public class StringToUpperConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // ToUpper() uses the thread's current culture, not the culture argument. A null
                // value throws here, and a non-string throws on the cast; both end in the catch.
                return ((string)value).ToUpper();
            }
            catch
            { }

            return "";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
