using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class Welcome : ContentPage
    {
        /// <summary>
        /// The page is built entirely from its XAML; no other setup happens here.
        /// </summary>
        public Welcome()
        {
            InitializeComponent();
        }
    }
}
