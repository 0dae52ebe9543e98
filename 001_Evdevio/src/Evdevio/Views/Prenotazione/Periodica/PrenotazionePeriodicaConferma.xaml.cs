/*
 * Code-behind for a confirmation page: once its XAML is loaded, it copies four notification and
 * calendar flags from the page's view model into the matching switches, so they start in the view
 * model's state.
 */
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
            // Must run first, because it builds the switches and applies any BindingContext
            // declared in the XAML, which the reads below need.
            InitializeComponent();

            if (SwitchNotifica != null)
            {
                // The as-cast gives null when BindingContext is not a
                // PrenotazionePeriodicaConfermaViewModel, so this read and each one below throws
                // unless that view model is already set.
                SwitchNotifica.IsToggled = (BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaNotifica;
            }

            if (SwitchCalendario != null)
            {
                SwitchCalendario.IsToggled = (BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaCalendario;
            }

            if (SwitchPrimaNotificaCalendario != null)
            {
                SwitchPrimaNotificaCalendario.IsToggled = (BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaPrimaNotificaCalendario;
            }

            if (SwitchSecondaNotificaCalendario != null)
            {
                SwitchSecondaNotificaCalendario.IsToggled = (BindingContext as PrenotazionePeriodicaConfermaViewModel).AttivaSecondaNotificaCalendario;
            }
        }
    }
}
