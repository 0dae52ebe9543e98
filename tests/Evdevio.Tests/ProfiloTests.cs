using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Evdevio.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class ProfiloTests
    {
        // A new client logs in: the home page.
        static Telefono Accedi(out string cellulare)
        {
            var telefono = new Telefono().Avvia();
            cellulare = AccountTests.NuovoCellulare();
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Password = AccountTests.Registra(telefono, cellulare);
            vm.LoginCommand.Execute();
            telefono.Attendi();
            return telefono;
        }

        // Then taps "Profilo" on the home page; tab: the tab the user then taps.
        static Telefono Profilo(out string cellulare, Type tab = null) => Apri(Accedi(out cellulare), tab);

        static Telefono Apri(Telefono telefono, Type tab)
        {
            App._profiloTapped = App.SceltaFotoInCorso = false; // statics of the app's process, which each test starts anew
            telefono.ViewModel<MainPageViewModel>().Command3.Execute();
            telefono.Attendi();
            var tabs = Assert.IsType<Profilo>(telefono.Pagina.Parent);
            tabs.CurrentPage = tabs.Children.FirstOrDefault(c => c.GetType() == tab) ?? tabs.CurrentPage;
            telefono.Attendi();
            return telefono;
        }

        static ProfiloDatiViewModel Dati(Telefono telefono, string pin, int anno)
        {
            var vm = telefono.ViewModel<ProfiloDatiViewModel>();
            vm.NomeCognome = "Mario Bianchi";
            vm.Password = pin;
            vm.NMinutiAvviso = 30;
            vm.DataNascitaAnno = anno;
            vm.SaveCommand.Execute();
            telefono.Attendi();
            return vm;
        }

        string Cliente(Telefono telefono, string funzione) => telefono.Server.Chiama(funzione, "{\"id\":\"" + App.ID_Cliente + "\"}");

        [Fact]
        public void IDatiEIlPinEFotoVannoAlServerEIlPinNuovoEntra()
        {
            var telefono = Profilo(out var cellulare, typeof(ProfiloDati));
            var foto = Path.GetTempFileName();
            telefono.Risposte.Enqueue(foto);
            telefono.ViewModel<ProfiloDatiViewModel>().ScegliFotoProfiloCommand.Execute();
            telefono.Attendi();

            Dati(telefono, "654321", 1990).BackCommand.Execute();
            telefono.Attendi();

            Assert.Contains("\"Descrizione\":\"Mario Bianchi\"", Cliente(telefono, "LeggiCliente"));
            Assert.Equal(1990, int.Parse(Cliente(telefono, "LeggiDataNascitaCliente").Split('|')[2]));
            var home = telefono.ViewModel<MainPageViewModel>();
            Assert.True(home.IsVisibleFotoProfilo);
            Assert.EndsWith("/barbershop/" + App.GUID_ClienteNeutro + "-Foto.jpg", home.FotoProfilo.ToString());
            Assert.Equal("654321", SecureStorage.GetAsync("Password").Result);
            var nuovo = new Telefono().Avvia();
            var login = nuovo.ViewModel<FirstPageViewModel>();
            (login.Prefisso, login.NCellulare, login.Password) = ("+39", cellulare, "654321");
            login.LoginCommand.Execute();
            nuovo.Attendi();
            Assert.IsType<MainPage>(nuovo.Pagina);
        }

        [Fact]
        public void IDatiSiSalvanoAncheSeLaReteCadeUnAttimo()
        {
            var telefono = Profilo(out _, typeof(ProfiloDati));
            telefono.SenzaReteUnAttimo();

            Dati(telefono, "654321", 1990);

            Assert.Contains("\"Descrizione\":\"Mario Bianchi\"", Cliente(telefono, "LeggiCliente"));
            Assert.Equal(1990, int.Parse(Cliente(telefono, "LeggiDataNascitaCliente").Split('|')[2]));
        }

        // The billing data: read when the network comes back after a moment; a save that the server refuses is not shown as done.
        [Fact]
        public void IDatiDiFatturazioneSiLeggonoDopoUnCaloDiReteEUnSalvataggioRifiutatoNonEFatto()
        {
            var telefono = Accedi(out _);
            telefono.Server.Chiama("ScriviDatiFatturazioneCliente", "{\"id\":\"" + App.ID_ClienteNeutro + "\",\"cognome\":\"Verdi\"}");
            telefono.SenzaReteUnAttimo();
            var fe = Apri(telefono, typeof(ProfiloFE)).ViewModel<ProfiloFEViewModel>();
            Assert.Equal("Verdi", fe.Cognome);

            (fe.Nome, fe.Indirizzo, fe.Comune, fe.CAP, fe.Provincia) = ("Mario", "Via Verdi 3", "Milano", "20100", "MI");
            (fe.CodiceFiscale, fe.Email) = ("RSSMRA85T10A562S", "mario@example.com");
            var salvati = "toast: " + AppResources.DatiFatturazioneSalvatiCorrettamente;
            Helpers.Settings.IndirizzoServer = telefono.Server.Indirizzo + "/guasto"; // 404 Not Found
            fe.SaveCommand.Execute();
            telefono.Attendi();
            Assert.DoesNotContain(salvati, telefono.Schermo);
            Helpers.Settings.IndirizzoServer = telefono.Server.Indirizzo;
            fe.SaveCommand.Execute();
            telefono.Attendi();
            Assert.Contains(salvati, telefono.Schermo);
        }

        [Theory]
        [InlineData("12345", 1990, nameof(AppResources.AlertPasswordNCifre))]
        [InlineData("12345a", 1990, nameof(AppResources.AlertPasswordSoloNumeri))]
        [InlineData("654321", 0, nameof(AppResources.EtaMInimaPerUsareLApp))]
        [InlineData("654321", 1910, nameof(AppResources.EtaMassimaPerUsareLApp))]
        public void IlProfiloNonSiSalvaConPinOEtaFuoriRegola(string pin, int anno, string avviso)
        {
            var telefono = Profilo(out _, typeof(ProfiloDati));

            Dati(telefono, pin, anno == 0 ? DateTime.Today.Year - 13 : anno);

            Assert.Contains(telefono.Schermo, l => l.Contains(AppResources.ResourceManager.GetString(avviso)));
            Assert.Contains("\"Descrizione\":\"Mario Rossi\"", Cliente(telefono, "LeggiCliente"));
        }

        [Fact]
        public void IMessaggiLettiTolgonoIlPuntoRossoDellaHome()
        {
            var telefono = Profilo(out _);
            var vm = telefono.ViewModel<ProfiloMessaggiViewModel>();
            Assert.Equal("Benvenuto", Assert.Single(vm.ListaDaVisualizzare).Titolo);
            Assert.Equal("1", Preferences.Get("ElencoMessaggiNonLetti", ""));

            vm.SelectItemCommand.Execute(vm.ListaDaVisualizzare[0]);
            vm.BackCommand.Execute();
            telefono.Attendi();

            Assert.Contains("alert: Benvenuto | Da oggi puoi prenotare dall'app. | OK", telefono.Schermo);
            Assert.Equal(("1", ""), (Preferences.Get("ElencoMessaggiLetti", ""), Preferences.Get("ElencoMessaggiNonLetti", "")));
            Assert.False(telefono.ViewModel<MainPageViewModel>().ProfiloNotificaActive);
        }

        [Fact]
        public void LaNotificaPushApreIlSuoMessaggio()
        {
            var telefono = Accedi(out _);

            CrossFirebasePushNotification.OpenNotification(new Dictionary<string, object>
                { ["custumaction"] = "NotificaPush", ["id_notifica"] = "1", ["google.message_id"] = Guid.NewGuid().ToString() });
            telefono.Attendi();

            Assert.True(Assert.Single(telefono.ViewModel<ProfiloMessaggiViewModel>().ListaDaVisualizzare).Letto);
            Assert.Equal("alert: Benvenuto | Da oggi puoi prenotare dall'app. | OK", telefono.Schermo.Last());
        }

        [Fact]
        public void LaPromoDelCompleannoApreIlProfilo()
        {
            var telefono = Accedi(out _);
            Helpers.Settings.NUtilizzi = 4; // the promo asks at every fifth use, while the birth date is unknown
            var riavviato = new Telefono(telefono.Cartella);
            riavviato.Risposte.Enqueue(AppResources.Certo);

            Assert.IsType<Profilo>(riavviato.Avvia().Pagina.Parent);
        }

        [Fact]
        public void LAccountEliminatoSparisceDalServerEDalTelefono()
        {
            var telefono = Profilo(out _, typeof(ProfiloDati));
            telefono.Risposte.Enqueue(AppResources.Si);
            telefono.Risposte.Enqueue(AppResources.Si);

            telefono.ViewModel<ProfiloDatiViewModel>().EliminaAccountCommand.Execute();
            telefono.Attendi();

            Assert.IsType<Welcome>(telefono.Pagina);
            Assert.Equal("null", Cliente(telefono, "LeggiCliente"));
            Assert.Null(SecureStorage.GetAsync("ID_Cliente").Result);
            Assert.IsType<FirstPage>(new Telefono(telefono.Cartella).Avvia().Pagina);
        }
    }
}
