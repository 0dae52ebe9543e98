using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class Galleria : ContentPage
    {
        public Galleria()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
