/*
 * Gives true when a bound number is above zero. Because ProvideValue returns the instance itself,
 * it can be written inline without a resource entry.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Converters
{
    // A number (NMinuti, Prezzo, PrezzoMax) -> visible when greater than zero. Also written as {c:MoreThanZeroToBoolConverter}.
    public class MoreThanZeroToBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, 0 and negative numbers give false, while 0.01 gives true.
            return value != null && System.Convert.ToDecimal(value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
