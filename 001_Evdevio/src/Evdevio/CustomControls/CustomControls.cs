/*
 * Declares a Label with a bindable IsUnderlined flag that defaults to false, plus SearchBar, Entry
 * and Picker subclasses that add no members here.
 */
using Xamarin.Forms;

namespace Evdevio.CustomControls
{
    public class CustomLabel : Label
    {
        public static readonly BindableProperty IsUnderlinedProperty = BindableProperty.Create(nameof(IsUnderlined), typeof(bool), typeof(CustomLabel), false);

        public bool IsUnderlined
        {
            get => (bool)GetValue(IsUnderlinedProperty);
            set => SetValue(IsUnderlinedProperty, value);
        }
    }

    public class SearchBarWithoutBorders : SearchBar
    {
    }

    public class EntryWithoutBorders : Entry
    {
    }

    public class PickerWithoutBorders : Picker
    {
    }
}
