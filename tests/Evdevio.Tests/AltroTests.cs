using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Evdevio.Helpers;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Evdevio.Views;
using Plugin.FirebasePushNotification;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class AltroTests
    {
        static void VoceDelMenu(Telefono telefono, string voce)
        {
            var vm = telefono.ViewModel<MainPageViewModel>();
            vm.SelectVoceMenuCommand.Execute(vm.VociMenuDrawer.First(v => v.Descrizione == voce));
            telefono.Attendi();
        }

        [Fact]
        public void LaBachecaMostraLAvvisoDelNegozioELoSegnaLetto()
        {
            var telefono = HomeTests.Accedi();
            Assert.True(telefono.ViewModel<MainPageViewModel>().BachecaNotificaActive);

            VoceDelMenu(telefono, "Bacheca");

            Assert.Contains("chiuso per ferie", telefono.ViewModel<BachecaViewModel>().TestoHtmlWebViewSource.Html);
            telefono.ViewModel<BachecaViewModel>().BackCommand.Execute();
            telefono.Attendi();
            Assert.False(telefono.ViewModel<MainPageViewModel>().BachecaNotificaActive);
            var riavviato = new Telefono(telefono.Cartella);
            riavviato.SenzaReteUnAttimo(); // the home's reads are tried again when the network comes back
            Assert.False(riavviato.Avvia().ViewModel<MainPageViewModel>().BachecaNotificaActive);
        }

        [Fact]
        public void LaGalleriaTrovaSoloLeFotoCheCiSonoEISocialSiAprono()
        {
            var telefono = HomeTests.Accedi();
            App.StorageConnection = telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"W\"}");
            var foto = new[] { "-Foto-01", "-Foto-04" }.Select(n => telefono.Attendi(AzureStorage.UploadFileAsync(new MemoryStream(Encoding.UTF8.GetBytes("jpg")), App.GUID_Barbiere + n))).ToList();
            var home = telefono.ViewModel<MainPageViewModel>();

            home.GalleriaCommand.Execute();
            telefono.Attendi();
            var galleria = telefono.ViewModel<GalleriaViewModel>();
            Assert.Equal(foto.Select(f => Server.Storage + "/barbershop/" + f), galleria.ListaFoto.Select(f => f.PhotoImageSource.ToString()));
            home.InstagramCommand.Execute();
            home.FacebookCommand.Execute();
            telefono.Attendi();

            Assert.Contains("open: instagram://user?username=barbershop.milano", telefono.Schermo);
            Assert.Contains("open: https://www.facebook.com/barbershopmilano", telefono.Schermo);
            App.StorageConnection = telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"D\"}");
            foto.ForEach(AzureStorage.DeleteBlob);
        }

        [Theory]
        [InlineData(0, "Language changed", "gb.svg", "Change language")]
        [InlineData(2, "Langue modifiée", "french.svg", "Changer de langue")]
        public void CambiandoLinguaCambianoITestiEBandiera(int lingua, string avviso, string bandiera, string titolo)
        {
            var telefono = HomeTests.Accedi();
            try
            {
                VoceDelMenu(telefono, "Cambia lingua");
                var vm = telefono.ViewModel<ChangeLanguageViewModel>();
                vm.SelectedLanguage = vm.Languages[lingua];
                vm.ChangeLangugeCommand.Execute();
                telefono.Attendi();

                Assert.StartsWith("alert: " + avviso + " | ", telefono.Schermo.Last());
                Assert.Equal("resource://Evdevio.Resources." + bandiera, vm.SelectedFlag);
                Assert.Equal(titolo, LocalizationResourceManager.Instance["CambiaLingua"]);
                vm.BackCommand.Execute();
                telefono.Attendi();
                Assert.Contains(telefono.ViewModel<MainPageViewModel>().Saluto.Trim(), new[] { AppResources.Ciao, AppResources.Benvenuto });
            }
            finally
            {
                LocalizationResourceManager.Instance.SetCulture(CultureInfo.InvariantCulture);
            }
        }

        [Fact]
        public void IlSuggerimentoArrivaAlServerSoloConUnTesto()
        {
            var telefono = HomeTests.Accedi();
            int Inviati() => telefono.Server.Outbox.Count(l => l.Contains("produttore"));
            var prima = Inviati();
            ((PrismApplicationBase)Application.Current).Container.Resolve<INavigationService>()
                .NavigateAsync("FeedBack", new NavigationParameters { { "mittente", "Cliente" } });
            telefono.Attendi();
            var vm = telefono.ViewModel<FeedBackViewModel>();
            vm.SelectedSegment = "1";
            vm.SegmentChangedCommand.Execute();

            vm.ActionCommand.Execute();
            telefono.Attendi();
            Assert.IsType<FeedBack>(telefono.Pagina);
            vm.Testo = "Non vedo le foto";
            vm.ActionCommand.Execute();
            telefono.Attendi();

            Assert.Contains("Problema da Cliente " + App.ID_Cliente + " (barbiere 271): Non vedo le foto | ver 1.0.0 (10000) | Android", telefono.Server.UltimoMessaggio("produttore"));
            Assert.Equal(prima + 1, Inviati());
            Assert.Contains("alert: " + AppResources.Invio + "Problema | " + AppResources.AlertTestoInviato + " | " + AppResources.AlertOK, telefono.Schermo);
            Assert.IsType<MainPage>(telefono.Pagina);
        }

        [Fact]
        public void LaNotificaTestApreAboutConVersioneETokenELink()
        {
            var telefono = HomeTests.Accedi();
            CrossFirebasePushNotification.RefreshToken("token-about");
            CrossFirebasePushNotification.OpenNotification(new Dictionary<string, object> { ["custumaction"] = "Test", ["google.message_id"] = "4" });
            telefono.Attendi();

            var vm = telefono.ViewModel<AboutViewModel>();
            Assert.Equal("ver 1.0.0 (10000)", vm.Versione);
            vm.TokenCommand.Execute();
            vm.EmailCommand.Execute();
            telefono.Attendi();
            Assert.Equal("token-about", vm.Versione);
            Assert.Contains("open: mailto:info@salon-site.example", telefono.Schermo);
        }
    }
}
