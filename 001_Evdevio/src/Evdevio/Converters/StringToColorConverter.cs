using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // A hex colour ("#FFFFFF") -> Color.
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? Color.Default : Color.FromHex((string)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
