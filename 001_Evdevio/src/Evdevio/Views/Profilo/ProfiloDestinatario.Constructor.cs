/*
 * Constructs the ProfiloDestinatario content page by loading its XAML-declared layout.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();
        }
    }
}
