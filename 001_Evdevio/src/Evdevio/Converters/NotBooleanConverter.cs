/*
 * Inverts a bool; ProvideValue returns the instance, so it works inline as a markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Converters
{
    // bool -> its opposite (visible when the other is hidden). Also written as {c:NotBooleanConverter}.
    public class NotBooleanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value, null included, counts as false and so gives true. ConvertBack
            // applies the same inversion.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
