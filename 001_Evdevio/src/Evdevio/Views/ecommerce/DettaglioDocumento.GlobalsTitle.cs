/*
 * Builds the page and sets its title from Globals.Distributore once the XAML components are
 * initialized.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            InitializeComponent ();
            this.Title = Globals.Distributore;
        }
    }
}
