using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evdevio.ViewModels;
using Evdevio;
using Evdevio.UserControls;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;

namespace Evdevio.Views
{
    public partial class MainPage : ContentPage
    {
    }
}
