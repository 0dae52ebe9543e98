/*
 * A Xamarin.Forms page whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoArticoli : ContentPage
    {
        public ListinoArticoli()
        {
            // Builds the elements declared in this page's XAML.
            InitializeComponent();
        }
    }
}
