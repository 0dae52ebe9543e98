/*
 * The parameterless constructor builds the page from its XAML layout.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        public GestionePrenotazioni()
        {
            // Named XAML elements remain null until this call has run.
            InitializeComponent();
        }
    }
}
