/*
 * Xamarin.Forms page whose constructor only builds the controls declared in its XAML.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class MieiDocumenti : ContentPage
    {
        public MieiDocumenti()
        {
            InitializeComponent();
        }
    }
}
