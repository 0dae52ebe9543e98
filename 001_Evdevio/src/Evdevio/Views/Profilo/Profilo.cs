using Xamarin.Forms;

namespace Evdevio.Views
{
    // The profile: a Prism tabbed page whose tabs are the pages whose view models are tabs (ChildBaseViewModel).
    // "Profilo?selectedTab=ProfiloMessaggi" opens it on that tab.
    public class Profilo : TabbedPage
    {
        /// <summary>
        /// The tabs appear in the order they are added: data, FE, recipient, messages.
        /// </summary>
        public Profilo()
        {
            Children.Add(new ProfiloDati());
            Children.Add(new ProfiloFE());
            Children.Add(new ProfiloDestinatario());
            Children.Add(new ProfiloMessaggi());
        }

        // Left by the device's back button too: the home page may open it again, as after its tabs' BackCommand.
        protected override void OnDisappearing()
        {
            // OnDisappearing also fires when another page is pushed on top, so the flag is reset
            // then too.
            App._profiloTapped = false;
        }
    }
}
