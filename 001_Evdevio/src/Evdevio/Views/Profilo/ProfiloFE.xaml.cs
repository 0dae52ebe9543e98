using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Transformations;

using Syncfusion.SfCarousel.XForms;

using Acr.UserDialogs;

using Evdevio.ViewModels.Profilo;
using Evdevio.ModelsFE;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloFE : ContentPage
    {
        public ProfiloFE()
        {
            InitializeComponent();
        }
    }
}
