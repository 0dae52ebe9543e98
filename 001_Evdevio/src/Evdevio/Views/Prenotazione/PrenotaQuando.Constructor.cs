/*
 * Constructs the booking page and loads its layout declared in XAML.
 */
using Evdevio.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Evdevio.Views
{

    public partial class PrenotaQuando : ContentPage
    {
        public PrenotaQuando()
        {
            this.InitializeComponent();
        }
    }
}
