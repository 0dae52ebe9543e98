/*
 * Shows the two cent digits of an amount.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // An amount -> its cents, two digits ("50" of 18,50).
    public class DecimalToDecimalPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            // Abs keeps the cents positive for negative amounts, and the int cast drops any
            // further decimals. So 18.509 gives 50.9, shown as "50", and 18.05 gives "05".
            var importo = Math.Abs(System.Convert.ToDecimal(value));
            return ((int)((importo - decimal.Truncate(importo)) * 100)).ToString("00");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
