/*
 * A Xamarin.Forms page hosting a Syncfusion calendar whose month-cell handler switches blackout
 * dates to a striped display.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSceltaData : ContentPage
    {
        public PopUpSceltaData()
        { 
            // Creates the XAML-declared controls, including the calendar field the handler below
            // uses.
            InitializeComponent();
        }

        private void calendar_OnMonthCellLoaded(object sender, Syncfusion.SfCalendar.XForms.MonthCellLoadedEventArgs e)
        {
            var BlackoutDays = new List<DateTime>();
            // This runs for every loaded month cell, so the same mode is set again each time.
            calendar.BlackoutDatesViewMode = Syncfusion.SfCalendar.XForms.BlackoutDatesViewMode.Stripes;

            var dayOfWeek = e.Date.DayOfWeek;
            
        }

    }
}
