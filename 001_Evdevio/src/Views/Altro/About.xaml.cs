using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();
        }   
    }
}
