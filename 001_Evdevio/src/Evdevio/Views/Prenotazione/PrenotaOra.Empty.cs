using Evdevio.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Evdevio.Models;

namespace Evdevio.Views
{
    public partial class PrenotaOra : ContentPage
    {
    }
}
