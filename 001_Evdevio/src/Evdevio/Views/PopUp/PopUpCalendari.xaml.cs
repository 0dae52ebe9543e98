/*
 * A Xamarin.Forms page whose content comes entirely from its XAML, compiled at build time.
 */
using Prism.Mvvm;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCalendari : ContentPage
    {
        public PopUpCalendari()
        {
            // Builds the XAML-declared controls, which must happen before any of them are
            // accessed.
            InitializeComponent();
        }        
    }
}
