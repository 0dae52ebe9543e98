/*
 * Code-behind for a Xamarin.Forms page compiled from XAML; it adds no behavior beyond loading that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Mvvm;
using Prism.Unity;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneDocumenti : ContentPage
    {
        public GestioneDocumenti()
        {
            // Builds the page's elements from its XAML before anything else uses them.
            InitializeComponent();
        }
    }
}
