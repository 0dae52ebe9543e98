/*
 * Parameterless constructor for the PrenotaQuando page that builds its XAML-defined layout.
 */
using Evdevio.ViewModels.Prenotazione;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        public PrenotaQuando()
        {
            // Named controls from the XAML stay null until this call assigns them.
            InitializeComponent();
        }
    }
}
