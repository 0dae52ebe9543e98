/*
 * Shows a number with two decimals and group separators in the binding culture, followed by the
 * euro sign; null shows as an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // An amount -> "18,00 €".
    public class DecimalToCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : System.Convert.ToDecimal(value).ToString("N2", culture) + " €";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
