/*
 * Code-behind for a XAML-compiled content page whose constructor only builds the controls declared
 * in its markup.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloMessaggi : ContentPage
    {
        public ProfiloMessaggi()
        {
            // Creates the markup-defined elements; anything added here must follow this call.
            InitializeComponent();
        }
    }
}
