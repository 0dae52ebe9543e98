using Evdevio.ViewModels;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazionePeriodicaConferma : ContentPage
    {
        public PrenotazionePeriodicaConferma()
        {
            InitializeComponent();

            if (SwitchNotifica != null)
            {
                SwitchNotifica.IsToggled = (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaNotifica;
            }

            if (SwitchCalendario != null)
            {
                SwitchCalendario.IsToggled = (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaCalendario;
            }

            if (SwitchPrimaNotificaCalendario != null)
            {
                SwitchPrimaNotificaCalendario.IsToggled = (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaPrimaNotificaCalendario;
            }

            if (SwitchSecondaNotificaCalendario != null)
            {
                SwitchSecondaNotificaCalendario.IsToggled = (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaSecondaNotificaCalendario;
            }
        }
    }
}
