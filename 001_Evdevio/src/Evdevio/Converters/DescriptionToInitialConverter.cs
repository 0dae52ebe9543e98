/*
 * Turns a text into its first character in upper case, so "taglio" becomes "T".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // A description -> its first letter, in capitals.
    public class DescriptionToInitialConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? "" : ((string)value).Substring(0, 1).ToUpper();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
