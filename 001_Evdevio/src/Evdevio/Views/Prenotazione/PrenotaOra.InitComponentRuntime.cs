/*
 * Builds this page's controls at runtime by loading the XAML resource tied to PrenotaOra.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class PrenotaOra : ContentPage
    {
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(PrenotaOra));
        }
    }
}
