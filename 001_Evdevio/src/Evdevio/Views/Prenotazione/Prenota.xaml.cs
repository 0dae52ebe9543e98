/*
 * Builds the page from its XAML markup when it is constructed.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            InitializeComponent();
        }
    }
}
