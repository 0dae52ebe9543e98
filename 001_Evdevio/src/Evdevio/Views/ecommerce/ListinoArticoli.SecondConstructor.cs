/*
 * Creates the ListinoArticoli content page and loads its XAML-defined layout when constructed.
 */
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class ListinoArticoli : ContentPage
    {
        public ListinoArticoli()
        {
            // Loads the XAML layout; named controls from it stay null until this call runs.
            InitializeComponent();
        }
    }
}
