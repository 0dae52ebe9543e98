using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioArticolo : ContentPage
    {
        public DettaglioArticolo()
        {
            InitializeComponent();
        }
    }
}
