/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazionePeriodicaOra : ContentPage
    {
        public PrenotazionePeriodicaOra()
        {
            // Builds the XAML-declared controls; they are null until this call runs.
            InitializeComponent();
        }
    }
}
