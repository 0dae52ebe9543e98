// Stand-in for Syncfusion Essential Studio for Xamarin.Forms (Licensing, Border, Buttons, SfCalendar, SfRating, SfCarousel):
// validates no key; on the first control it shows the licence notice that an unlicensed build shows, and the
// controls then work.
using System;
using System.Windows.Input;
using StandIn;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool noticeShown;

        /// <summary>
        /// The key is ignored, so registering one never stops the notice in ValidateLicense,
        /// whereas Syncfusion's RegisterLicense with a valid key removes the trial message.
        /// </summary>
        public static void RegisterLicense(string licenseKey) { }

        internal static void ValidateLicense()
        {
            if (noticeShown)
                return;
            noticeShown = true;
            Phone.Show("alert: Syncfusion License | This application was built using a trial version of Syncfusion Essential Studio. Please include a valid license to permanently remove this license validation message. | OK");
        }
    }
}

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        public SfBorder() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfBorder), 1d);
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(SfBorder));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfBorder));
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}

namespace Syncfusion.XForms.Buttons
{
    // Chips of the items (their DisplayMemberPath); an action chip runs Command with its item.
    public class SfChipGroup : View
    {
        /// <summary>
        /// No chips are made from ItemsSource, and Command is never run in this stub, while the
        /// Syncfusion chip group builds a chip for each item and an action chip runs Command.
        /// </summary>
        public SfChipGroup() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(SfChipGroup));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfChipGroup));
        public System.Collections.IEnumerable ItemsSource { get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfChipGroup));
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(SfChipsType), typeof(SfChipGroup));
        public static readonly BindableProperty ChipLayoutProperty = BindableProperty.Create(nameof(ChipLayout), typeof(Layout<View>), typeof(SfChipGroup));
        public static readonly BindableProperty ChipBackgroundColorProperty = BindableProperty.Create(nameof(ChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty ChipTextColorProperty = BindableProperty.Create(nameof(ChipTextColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty ChipTextSizeProperty = BindableProperty.Create(nameof(ChipTextSize), typeof(double), typeof(SfChipGroup), 14d);
        public static readonly BindableProperty ChipPaddingProperty = BindableProperty.Create(nameof(ChipPadding), typeof(Thickness), typeof(SfChipGroup));
        public Color ChipBackgroundColor { get => (Color)GetValue(ChipBackgroundColorProperty); set => SetValue(ChipBackgroundColorProperty, value); }
        public Thickness ChipPadding { get => (Thickness)GetValue(ChipPaddingProperty); set => SetValue(ChipPaddingProperty, value); }
        public Color ChipTextColor { get => (Color)GetValue(ChipTextColorProperty); set => SetValue(ChipTextColorProperty, value); }
        public double ChipTextSize { get => (double)GetValue(ChipTextSizeProperty); set => SetValue(ChipTextSizeProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }
    }

    public enum SfChipsType { Input, Action }
}

namespace Syncfusion.SfCalendar.XForms
{
    // The month calendar: choosing a day sets SelectedDate and runs SelectionChangedCommand; in range mode it keeps
    // the range selected (TwoWay) between MinDate and MaxDate.
    public class SfCalendar : View
    {
        public SfCalendar() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null,
            propertyChanged: (b, o, n) => { var c = ((SfCalendar)b).SelectionChangedCommand; if (c?.CanExecute(n) == true) c.Execute(n); });
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfCalendar));
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue);
        public static readonly BindableProperty SelectedRangeProperty = BindableProperty.Create(nameof(SelectedRange), typeof(object), typeof(SfCalendar), null, BindingMode.TwoWay);
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public DateTime MinDate { get => (DateTime)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime MaxDate { get => (DateTime)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }
        public object SelectedRange { get => GetValue(SelectedRangeProperty); set => SetValue(SelectedRangeProperty, value); }
        public SelectionMode SelectionMode { get; set; }
        public bool ShowNavigationButtons { get; set; }
        public bool ShowYearView { get; set; }
        public BlackoutDatesViewMode BlackoutDatesViewMode { get; set; }
        public MonthViewSettings MonthViewSettings { get; set; }
        /// <summary>
        /// Neither event is raised in this stub, while SfCalendar raises them as it loads each
        /// month or year cell, so handlers attached here never run.
        /// </summary>
        public event EventHandler<MonthCellLoadedEventArgs> OnMonthCellLoaded;
        public event EventHandler<YearCellLoadedEventArgs> OnYearCellLoaded;
    }

    public enum SelectionMode { SingleSelection, RangeSelection }

    public enum BlackoutDatesViewMode { Stripes }

    // The dates the user selected on the calendar: from StartDate to EndDate.
    public class SelectionRange
    {
        public SelectionRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        public DateTime Date { get; set; }
    }

    public class YearCellLoadedEventArgs : EventArgs
    {
        public Color BackgroundColor { get; set; }
        public Color MonthLayoutBackgroundColor { get; set; }
        public Color MonthHeaderBackgroundColor { get; set; }
        public Color MonthHeaderTextColor { get; set; }
    }

    public class MonthViewSettings
    {
        public Color CurrentMonthBackgroundColor { get; set; }
        public Color CurrentMonthTextColor { get; set; }
        public Color DateSelectionColor { get; set; }
        public Color DayHeaderBackgroundColor { get; set; }
        public Color DayHeaderTextColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color PreviousMonthBackgroundColor { get; set; }
        public Color SelectedDayTextColor { get; set; }
        public Color TodaySelectionBackgroundColor { get; set; }
        public Color TodaySelectionTextColor { get; set; }
        public Color TodayTextColor { get; set; }
        public Color WeekEndBackgroundColor { get; set; }
        public Color WeekEndTextColor { get; set; }
    }
}

namespace Syncfusion.SfRating.XForms
{
    public enum Precision
    {
        Standard
    }

    public class SfRating : View
    {
        public SfRating() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay);
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public int ItemCount { get; set; }
        public Precision Precision { get; set; }
    }
}

namespace Syncfusion.SfCarousel.XForms
{
    // The carousel: one view per item from its template.
    public class SfCarousel : ItemsView
    {
        public SfCarousel() => Licensing.SyncfusionLicenseProvider.ValidateLicense();
        public ViewMode ViewMode { get; set; }
    }

    public enum ViewMode { Default, Linear }
}

namespace Syncfusion.XForms.Buttons
{
    // The segments: SelectionChanged once the selected index has changed (and reached its binding's source).
    public class SfSegmentedControl : View
    {
        public SfSegmentedControl() => Licensing.SyncfusionLicenseProvider.ValidateLicense();

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay);
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
        public Color BorderColor { get; set; }
        public double CornerRadius { get; set; }
        public Color FontColor { get; set; }
        public double SegmentHeight { get; set; }
        public Color SelectionTextColor { get; set; }
        public int VisibleSegmentsCount { get; set; }
        public Color Color { get; set; }
        public event System.EventHandler SelectionChanged;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(SelectedIndex))
                SelectionChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
    }

    public class SfButton : Button
    {
        public SfButton() => Licensing.SyncfusionLicenseProvider.ValidateLicense();
    }
}
