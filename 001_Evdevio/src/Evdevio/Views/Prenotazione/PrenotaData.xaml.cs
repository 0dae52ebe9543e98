/*
 * Xamarin.Forms content page with XAML compiled at build time; its code only loads the layout.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaData : ContentPage
    {
        public PrenotaData()
        {
            // Builds the XAML-declared controls; run this before touching any named element.
            InitializeComponent();
        }
    }
}
