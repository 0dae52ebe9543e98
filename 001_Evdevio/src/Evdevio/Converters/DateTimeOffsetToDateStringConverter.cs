namespace Evdevio.Converters
{
    // A DateTimeOffset -> its date, as the lists show it.
    public class DateTimeOffsetToDateStringConverter : DateTimeOffsetToStringConverter
    {
        protected override string Formato => "dd/MM/yyyy";
    }
}
