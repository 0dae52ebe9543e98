using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class DettaglioDocumento : ContentPage
    {
        public DettaglioDocumento()
        {
            InitializeComponent();
        }
    }
}
