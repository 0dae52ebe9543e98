/*
 * Loads the page's XAML, compiled at build time, and then gives the fasceGiorno layout its item
 * template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaOra : ContentPage
    {
        public PrenotaOra()
        {
            InitializeComponent();
            // Runs after InitializeComponent because fasceGiorno is set only once the XAML has
            // loaded; LoadDataTemplate is called to build each bound item's view.
            BindableLayout.SetItemTemplate(fasceGiorno, new DataTemplate(LoadDataTemplate));
        }
    }
}
