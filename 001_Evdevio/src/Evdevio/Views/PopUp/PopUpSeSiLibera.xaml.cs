/*
 * Xamarin.Forms page whose content is built from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class PopUpSeSiLibera : ContentPage
    {
        public PopUpSeSiLibera()
        {
            InitializeComponent();
        }
    }
}
