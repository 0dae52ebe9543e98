/*
 * Code-behind for a XAML page compiled at build time; its constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bacheca : ContentPage
    {
        public Bacheca()
        {
            // Creates the controls declared in the page's XAML before anything uses them.
            InitializeComponent();
        }
    }
}
