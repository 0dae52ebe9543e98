using System.Collections.ObjectModel;
using System.Linq;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.ViewModels;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class NegozioTests
    {
        static Telefono Accedi()
        {
            var telefono = new Telefono().Avvia();
            var vm = telefono.ViewModel<FirstPageViewModel>();
            vm.Password = AccountTests.Registra(telefono, AccountTests.NuovoCellulare());
            vm.LoginCommand.Execute();
            telefono.Attendi();
            return telefono;
        }

        static void Vai(Telefono telefono, string pagina, NavigationParameters parametri = null)
        {
            var servizio = (INavigationService)((PrismApplicationBase)Application.Current).Container.Resolve(typeof(INavigationService));
            servizio.NavigateAsync(pagina, parametri);
            telefono.Attendi();
        }

        static ListinoArticoliViewModel Negozio(Telefono telefono)
        {
            var home = telefono.ViewModel<MainPageViewModel>();
            home.SelectVoceMenuCommand.Execute(home.VociMenuDrawer.First(v => v.Descrizione == "e-commerce"));
            telefono.Attendi();
            return telefono.ViewModel<ListinoArticoliViewModel>();
        }

        static void Aggiungi(Telefono telefono, ListinoArticoliViewModel listino, int articolo, int piu)
        {
            listino.SelectItemCommand.Execute(listino.ListaDaVisualizzare[articolo]);
            telefono.Attendi();
            var dettaglio = telefono.ViewModel<DettaglioArticoloViewModel>();
            for (var i = 0; i < piu; i++)
                dettaglio.PlusCommand.Execute();
            dettaglio.AddCommand.Execute();
            telefono.Attendi();
        }

        [Fact]
        public void UnOrdineDalCarrelloArrivaPerEmailEFraIMieiOrdini()
        {
            var telefono = Accedi();
            var listino = Negozio(telefono);
            Assert.Equal(3, listino.ListaDaVisualizzare.Count);
            Aggiungi(telefono, listino, 0, 0);
            Aggiungi(telefono, listino, 1, 1);
            listino.CarrelloCommand.Execute();
            telefono.Attendi();

            var carrello = telefono.ViewModel<CarrelloViewModel>();
            Assert.Equal(new[] { 44m, 7m, 51m }, new[] { carrello.TotaleArticoli, carrello.SpeseTrasporto, carrello.TotaleDocumento });
            telefono.Risposte.Enqueue("2");
            carrello.SelectItemCommand.Execute(carrello.ListaDaVisualizzare[0]);
            telefono.Attendi();
            Assert.Equal(new[] { 58m, 0m }, new[] { carrello.TotaleArticoli, carrello.SpeseTrasporto });
            carrello.ConfermaCommand.Execute();
            telefono.Attendi();

            var fatturazione = telefono.ViewModel<ProfiloFEViewModel>();
            (fatturazione.Cognome, fatturazione.Nome, fatturazione.Indirizzo, fatturazione.Comune) = ("Rossi", "Mario", "Via Verdi 3", "Milano");
            (fatturazione.CAP, fatturazione.Provincia, fatturazione.CodiceFiscale) = ("20100", "MI", "RSSMRA85T10A562S");
            fatturazione.Email = "mario@";
            fatturazione.SaveCommand.Execute();
            telefono.Attendi();
            Assert.Contains(telefono.Schermo, r => r.Contains("email non è valido"));
            fatturazione.CodiceFiscale = "RSSMRA85T10A562X";
            fatturazione.Email = "mario@example.com";
            fatturazione.SaveCommand.Execute();
            telefono.Attendi();
            Assert.Contains(telefono.Schermo, r => r.Contains("codice fiscale non è valido"));
            fatturazione.CodiceFiscale = "RSSMRA85T10A562S";
            fatturazione.SaveCommand.Execute();
            telefono.Attendi();

            var destinatario = telefono.ViewModel<ProfiloDestinatarioViewModel>();
            (destinatario.Destinatario, destinatario.DestinatarioIndirizzo, destinatario.DestinatarioComune) = ("Mario Rossi", "Via Verdi 3", "Milano");
            (destinatario.DestinatarioCAP, destinatario.DestinatarioProvincia) = ("20100", "MI");
            destinatario.SelectPagamentoMerceCommand.Execute(destinatario.ListaPagamentoMerce.Last());
            destinatario.SaveCommand.Execute();
            telefono.Attendi();
            var fine = telefono.ViewModel<FineOrdineViewModel>();
            Assert.True(fine.EmailSent);
            Assert.Contains("2 x Cera opaca", telefono.Server.UltimoMessaggio("mario@example.com"));

            fine.CloseCommand.Execute();
            telefono.Attendi();
            var home = telefono.ViewModel<MainPageViewModel>();
            home.SelectVoceMenuCommand.Execute(home.VociMenuDrawer.First(v => v.Descrizione == "Miei Ordini"));
            telefono.Attendi();
            var ordini = telefono.ViewModel<GestioneDocumentiViewModel>();
            Assert.Equal(58m, Assert.Single(ordini.ListaDaVisualizzare).TotaleDocumento);
            ordini.SelectItemCommand.Execute(ordini.ListaDaVisualizzare[0]);
            telefono.Attendi();
            Assert.Equal(new[] { 2, 2 }, telefono.ViewModel<DettaglioDocumentoViewModel>().ListaDaVisualizzare.Select(r => r.Quantita));
        }
    
        [Fact]
        public void LArticoloSuggeritoDopoUnaPrenotazioneSiCompra()
        {
            var telefono = Accedi();
            var articolo = telefono.Attendi(LeggiInformazioniMancanti.LeggiArticoloSuggerito("2|9"));
            Vai(telefono, "ArticoloSuggerito", new NavigationParameters { { "Scheda", articolo } });

            var vm = telefono.ViewModel<ArticoloSuggeritoViewModel>();
            Assert.Equal("Olio da barba 30 ml", vm.Descrizione);
            vm.PlusCommand.Execute();
            telefono.Attendi();
            Assert.Equal(new[] { 30m, 7m, 37m }, new[] { vm.TotaleArticoli, vm.SpeseTrasporto, vm.TotaleDocumento });
            vm.SelectPagamentoMerceCommand.Execute(vm.ListaPagamentoMerce.Last());
            vm.CompraCommand.Execute();
            telefono.Attendi();
            Assert.True(telefono.ViewModel<FineOrdineViewModel>().EmailSent);
            Assert.Contains("2 x Olio da barba 30 ml", telefono.Server.UltimoMessaggio("negozio@"));
        }

        [Fact]
        public void LaQuantitaNonSuperaLaGiacenza()
        {
            var telefono = Accedi();
            var listino = Negozio(telefono);
            listino.SelectItemCommand.Execute(listino.ListaDaVisualizzare[1]);
            telefono.Attendi();
            var dettaglio = telefono.ViewModel<DettaglioArticoloViewModel>();
            for (var i = 0; i <= dettaglio.Disponibilita; i++)
                dettaglio.PlusCommand.Execute();
            Assert.Equal(dettaglio.Disponibilita.ToString(), dettaglio.Quantita);
        }

        [Fact]
        public void IMieiDocumentiSiSfoglianoESiAprono()
        {
            var telefono = Accedi();
            var contenitore = new Azure.Storage.Blobs.BlobContainerClient(new System.Uri(telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"W\"}")));
            contenitore.UploadBlob("0/0/Fatture/f1.pdf", new System.BinaryData("pdf"), default);
            Vai(telefono, "MieiDocumenti");

            var vm = telefono.ViewModel<MieiDocumentiViewModel>();
            var cartella = vm.ListaElementiDaVisualizzare.First(e => e.Nome == "Fatture");
            vm.SelectItemCommand.Execute(cartella);
            vm.SelectItemCommand.Execute(Assert.Single(vm.ListaElementiDaVisualizzare, e => e.Nome == "f1.pdf"));
            telefono.Attendi();
            Assert.Contains(telefono.Schermo, r => r.StartsWith("open: ") && r.EndsWith("/barbershop/0/0/Fatture/f1.pdf"));
        }
    }
}
