/*
 * Declares a parameterless constructor for the PrenotaOra content page that only loads its
 * XAML-defined layout through InitializeComponent.
 */
using Evdevio.Services.Interfaces;

using Evdevio.ViewModels;
using Evdevio.ViewModels.Prenotazione;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Evdevio.Views
{
    public partial class PrenotaOra : ContentPage
    {
        public PrenotaOra()
        {
            InitializeComponent();
        }
    }
}
