/*
 * Constructs the page from its compiled XAML, then applies an iOS-only safe-area setting.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticoloSuggerito : ContentPage
    {
        public ArticoloSuggerito()
        {
            InitializeComponent();

            // Keeps the page's content inside the iOS safe area, clear of notches and the status
            // bar; other platforms ignore this setting.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

        }
    }
}
