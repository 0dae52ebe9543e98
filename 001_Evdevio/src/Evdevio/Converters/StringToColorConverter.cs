using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // A hex colour as the server writes it ("2E86C1") -> Color; empty: the default colour.
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string colore && colore != "" ? Color.FromHex(colore) : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
