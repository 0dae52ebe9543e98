/*
 * Formats DateTimeOffset values for display: the abstract base does the conversion and each
 * subclass supplies only a format string. Formatting uses the current UI culture instead of the
 * culture the binding passes in, so weekday and month names follow the app language.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Evdevio.Converters
{
    // The parts of a DataOra shown in the lists: short weekday, day, month name, time, date.
    public abstract class DateTimeOffsetToStringConverter : IValueConverter
    {
        protected abstract string Formato { get; }

        /// <summary>
        /// Anything that is not a DateTimeOffset, null included, shows as an empty string. With
        /// "HH:mm", 14:05 gives "14:05" on a 24-hour clock.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTimeOffset data ? data.ToString(Formato, CultureInfo.CurrentUICulture) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class DateTimeOffsetToWeekDayStringShortConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "ddd";
    }

    public class DateTimeOffsetToDayStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "dd";
    }

    public class DateTimeOffsetToMonthStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "MMMM";
    }

    public class DateTimeOffsetToTimeStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "HH:mm";
    }

    public class DateTimeOffsetToDateStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "dd/MM/yyyy";
    }
}
