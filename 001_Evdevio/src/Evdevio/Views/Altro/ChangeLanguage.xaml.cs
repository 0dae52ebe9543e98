/*
 * Declares a Xamarin.Forms page with no logic of its own; its content is defined in XAML compiled
 * at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeLanguage : ContentPage
    {
        public ChangeLanguage()
        {
            // Builds the XAML-declared content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
