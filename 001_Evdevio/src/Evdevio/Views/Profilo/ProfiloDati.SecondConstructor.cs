/*
 * Gives the ProfiloDati page a parameterless constructor that only builds its XAML layout.
 */
using Evdevio.Utility;
using Evdevio.CustomControls;
using Evdevio.DependancyServices;
using Evdevio.Managers;
using Evdevio.Models;
using Evdevio.Models.Bookings;
using Evdevio.Services;
using Evdevio.ViewModels;
using Evdevio.ViewModels.Profilo;
using Evdevio.Views.Controls;
using Evdevio.Views.Home;
using Evdevio.Views.Prenota;
using Prism.Unity;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ProfiloDati : ContentPage
    {
        public ProfiloDati()
        {
            // Loads the page's XAML markup; named controls stay null until this runs, so any code
            // that uses them must come after it.
            InitializeComponent();
        }
    }
}
