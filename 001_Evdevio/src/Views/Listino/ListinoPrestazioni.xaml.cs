using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
    }
}
