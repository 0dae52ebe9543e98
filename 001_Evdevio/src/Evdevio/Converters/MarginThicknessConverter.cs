/*
 * Parses a four-part margin string into a Thickness.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // A margin written as App.MarginTop* does ("left|top|right|bottom") -> Thickness.
    public class MarginThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each part is read with the invariant culture, so the decimal separator is "." and an
            // unreadable part counts as 0. For example, "10|20|10|0" gives left 10, top 20, right
            // 10 and bottom 0, while any count other than four gives a zero Thickness.
            var parti = (value as string ?? "").Split('|').Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0).ToArray();
            return parti.Length == 4 ? new Thickness(parti[0], parti[1], parti[2], parti[3]) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
