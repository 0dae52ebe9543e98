/*
 * Shows the whole part of an amount in the binding culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // An amount -> its whole part ("18" of 18,50).
    public class DecimalToIntPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Truncate goes toward zero, so -18.50 gives "-18" while the cents converter gives
            // "50".
            return value == null ? "" : decimal.Truncate(System.Convert.ToDecimal(value)).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
