using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Evdevio.Helpers;
using Evdevio.ViewModels;
using Evdevio.Views;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and these share static state such as
    /// App, the cache and the analytics events.
    /// </summary>
    [Collection("Telefono")]
    public class HomeTests
    {
        // The customer of the data file logs in: his bookings are 1 (past, not rated), 2 and 3 (locked by the shop).
        internal static Telefono AccediMario(Server server)
        {
            // The credentials are those of the customer in the data file.
            var telefono = new Telefono(server: server).Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Prefisso = "+39";
            vm.NCellulare = "3331234567";
            vm.Password = "123456";
            vm.LoginCommand.Execute();
            telefono.Attendi();
            return telefono;
        }

        // A new client who registers and logs in with the PIN of the SMS: the app opens its home.
        internal static Telefono Accedi(Server server = null, bool notifiche = true)
        {
            var telefono = new Telefono(server: server).Avvia();
            // This phone setting is static. It is changed only for registration and login, and set
            // back to true below so later tests start with notifications on.
            StandIn.Phone.NotificationsEnabled = notifiche;
            // Each call registers a new number, so every test gets a client with no bookings.
            var pin = AccountTests.Registra(telefono, AccountTests.NuovoCellulare());
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Password = pin;
            vm.LoginCommand.Execute();
            telefono.Attendi();
            StandIn.Phone.NotificationsEnabled = true;
            return telefono;
        }

        [Fact]
        public void LaHomeSiCaricaDalServer()
        {
            var telefono = Accedi();

            Assert.IsType<MainPage>(telefono.Pagina);
            var vm = telefono.ViewModel<MainPageViewModel>();
            Assert.Equal("Mario Rossi", vm.NomeCliente.Trim());
            Assert.Equal("Barber Shop", vm.Barbiere);
            Assert.Equal(new[] { "Listino", "Mie Prenotazioni", "Profilo", "Social" }, new[] { vm.Testo1, vm.Testo2, vm.Testo3, vm.Testo4 });
            Assert.Equal("Aggiorna", vm.VociMenuDrawer.Last().Descrizione);
            Assert.Equal(7, vm.VociMenuDrawer.Count);
            // A new client has no booking yet.
            Assert.False(vm.IsVisibleNextBooking);
            Assert.True(vm.IsVisiblePrenota);
            Assert.False(string.IsNullOrEmpty(vm.MsgMarquee));
        }

        [Fact]
        public void AlRiavvioIlClienteMemorizzatoVaDirettoAllaHome()
        {
            var telefono = Accedi();

            // A new phone on the same folder keeps the stored client, as after a restart.
            var riavviato = new Telefono(telefono.Cartella).Avvia();

            Assert.IsType<MainPage>(riavviato.Pagina);
            Assert.Equal("Mario Rossi", riavviato.ViewModel<MainPageViewModel>().NomeCliente.Trim());
        }

        // Online, the bar kept in the cache past its day is read again from the server when the home opens again.
        [Fact]
        public void UnaVoceScadutaDellaCacheSiRileggeDalServer()
        {
            var telefono = Accedi();
            // An empty bar that expired a day ago. Seeing "Listino" again after the home reopens
            // shows the bar was read from the server, not from this entry.
            Barrel.Current.Add("ListaPosizioniBarra|" + App.ID_Barbiere, new ObservableCollection<Models.PosizioneBarraCliente>(), TimeSpan.FromDays(-1));
            // Opening the list and coming back makes the home load again.
            telefono.ViewModel<MainPageViewModel>().Command1.Execute();
            telefono.Attendi();
            telefono.ViewModel<ListinoPrestazioniViewModel>().BackCommand.Execute();
            telefono.Attendi();

            Assert.Equal("Listino", telefono.ViewModel<MainPageViewModel>().Testo1);
        }

        [Fact]
        public void SenzaNotificheSiApreIlPopUpEPoiLaHome()
        {
            var telefono = Accedi(notifiche: false);

            var popup = telefono.ViewModel<PopUpAttivaNotificheViewModel>();
            popup.UsaSenzaNotificheCommand.Execute();
            telefono.Attendi();

            Assert.IsType<MainPage>(telefono.Pagina);
            // A static flag that stays set for the rest of the process.
            Assert.True(App.ContinueWithoutNotification);
        }

        [Fact]
        public void IlTokenPushVieneInviatoUnaVolta()
        {
            var telefono = Accedi();
            // Analytics events pile up across tests, so only the increase counts.
            int Inviati() => Analytics.Events.Count(e => e.Name == "App.xaml.cs | AddDeviceUser | OK");
            var prima = Inviati();

            CrossFirebasePushNotification.RefreshToken("token-1");
            telefono.Attendi();
            // The same token a second time must not be sent again.
            CrossFirebasePushNotification.RefreshToken("token-1");
            telefono.Attendi();

            // Two refreshes of the same token give one send.
            Assert.Equal(prima + 1, Inviati());
            Assert.Equal("token-1", Xamarin.Essentials.Preferences.Get("TokenFCM", ""));
        }

        [Fact]
        public void SottoLaVersioneMinimaLAppChiedeDiAggiornareEBloccaLePrenotazioni()
        {
            // 99999 is above any version of the app, so the home always asks for an update.
            var server = new Server(dati => dati.Replace("\"MinVersionAndroid\": 0", "\"MinVersionAndroid\": 99999"));
            var telefono = Accedi(server);
            var vm = telefono.ViewModel<MainPageViewModel>();

            Assert.Contains("alert: Versione non più supportata | Questa versione dell'app non è più usabile, per favore aggiornala. | OK", telefono.Schermo);
            Assert.Contains("open: https://play.google.com/store/apps/details?id=it.example.evdevio", telefono.Schermo);
            // The count is taken before the command, because events pile up across tests.
            var prenotazioni = Analytics.Events.Count(e => e.Name == "Menu | NuovaPrenotazione");
            vm.NuovaPrenotazioneCommand.Execute();
            telefono.Attendi();
            // No new event means the blocked app never opened a new booking.
            Assert.Equal(prenotazioni, Analytics.Events.Count(e => e.Name == "Menu | NuovaPrenotazione"));
            Assert.True(App.DaAggiornare);
        }

        [Fact]
        public void LoSfondoDelNegozioSulloStorageAppareNellaHome()
        {
            var telefono = Accedi();
            // The "W" access is for writing; the "D" one below is needed to delete.
            App.StorageConnection = telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"W\"}");
            // The upload returns the blob name with ".jpg" added.
            var nome = telefono.Attendi(AzureStorage.UploadFileAsync(new MemoryStream(Encoding.UTF8.GetBytes("jpg")), App.GUID_Barbiere + "-Sfondo"));
            Assert.Equal(App.GUID_Barbiere + "-Sfondo.jpg", nome);
            Assert.True(AzureStorage.CheckBlob(nome));

            // The background is read when the app starts, so the phone is restarted.
            var riavviato = new Telefono(telefono.Cartella).Avvia();

            Assert.Equal(Server.Storage + "/barbershop/" + nome, riavviato.ViewModel<MainPageViewModel>().Sfondo);
            // Deletes the blob so later homes of the same shop find no background.
            App.StorageConnection = telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"D\"}");
            AzureStorage.DeleteBlob(nome);
            Assert.False(AzureStorage.CheckBlob(nome));
        }

        [Fact]
        public void UnLinkDelNegozioMostraIlMessaggioEGliAltriSiAprono()
        {
            var telefono = new Telefono().Avvia();

            // A "BS" link becomes an alert: "/BS/Sconto&del&10" gives the title "BS" and the text
            // "Sconto del 10". Any other link is opened.
            Application.Current.SendOnAppLinkRequestReceived(new Uri("https://barbershop-link.example/BS/Sconto&del&10"));
            Application.Current.SendOnAppLinkRequestReceived(new Uri("https://barbershop-link.example/XX/altro"));
            telefono.Attendi();

            Assert.Contains("alert: BS | Sconto del 10 | ok", telefono.Schermo);
            Assert.Contains("open: https://barbershop-link.example/XX/altro", telefono.Schermo);
        }
    }
}
