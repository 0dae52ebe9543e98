using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class RatingPrenotazione : ContentPage
    {
        public RatingPrenotazione()
        {
            InitializeComponent();
        }
    }
}
