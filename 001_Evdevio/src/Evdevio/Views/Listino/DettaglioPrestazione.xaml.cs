/*
 * Sets the page's indicator view count to the number of photos in its view model.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class DettaglioPrestazione : ContentPage
    {
        public DettaglioPrestazione()
        {
            InitializeComponent();
            
            // A null photo list gives a count of zero; the cast fails if the binding context is
            // another type.
            indicatorView.Count = ((DettaglioPrestazioneViewModel) BindingContext).ListaFoto?.Count ?? 0; 
        }
    }
}
