using Evdevio.Models;
using FFImageLoading.Transformations;
using Newtonsoft.Json.Linq;
using Prism.Services;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticoloSuggerito : ContentPage {
	}
}
