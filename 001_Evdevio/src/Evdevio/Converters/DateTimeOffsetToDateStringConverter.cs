namespace Evdevio.Converters
{
    // A DateTimeOffset shown as its date.
    public class DateTimeOffsetToDateStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "d";
    }
}
