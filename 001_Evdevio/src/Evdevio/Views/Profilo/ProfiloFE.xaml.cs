/*
 * A Xamarin.Forms page whose content is declared entirely in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Transformations;


using Acr.UserDialogs;


namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloFE : ContentPage
    {
        public ProfiloFE()
        {
            // Loads the XAML layout; named elements are null before this call.
            InitializeComponent();
        }
    }
}
