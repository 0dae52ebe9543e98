using Evdevio.Helpers;
using Evdevio.ViewModels;
using Xamarin.Forms;

namespace Evdevio.Views
{
  public partial class DettaglioDocumento : ContentPage
  {
  }
}
