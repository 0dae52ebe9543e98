using Evdevio.Helpers;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    // The shop's chat (an outside web page) in a WebView; back home, MainPage looks for the booking the chat made.
    public class ChatBotViewModel : BindableBase
    {
        private INavigationService _navigationService;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public WebViewSource HtmlSource => Settings.Indirizzo("https://chatbot.example/chat?id_barbiere=" + App.ID_Barbiere + "&id_cliente=" + App.ID_Cliente);

        public ChatBotViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            Analytics.TrackEvent("ChatBot | Back");
            _navigationService.NavigateAsync("/MainPage", new NavigationParameters { { "Azione", "RitornoDaChatBot" } });
        }
    }
}
