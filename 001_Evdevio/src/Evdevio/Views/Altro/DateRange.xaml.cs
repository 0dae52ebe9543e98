/*
 * A page built from its markup, with a handler that colours each calendar year-view cell dark grey
 * and its month header text white.
 */
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class DateRange : ContentPage
    {
        public DateRange()
        {
            InitializeComponent();
        }
        void calendar_OnYearCellLoaded(object sender, YearCellLoadedEventArgs e)
        {
            // The same colour on the layout, the cell and the header makes them read as one block.
            e.MonthLayoutBackgroundColor = Color.FromHex("#3D4246");
            e.BackgroundColor = Color.FromHex("#3D4246");
            e.MonthHeaderBackgroundColor = Color.FromHex("#3D4246");
            e.MonthHeaderTextColor = Color.White;
        }
    }
}
