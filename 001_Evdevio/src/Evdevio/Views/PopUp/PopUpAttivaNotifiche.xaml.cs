/*
 * A Xamarin.Forms page whose content is defined in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class PopUpAttivaNotifiche : ContentPage
    {
        public PopUpAttivaNotifiche()
        {
            // Loads the XAML-declared content; skipping it leaves the page empty.
            InitializeComponent();
        }
    }
}
