using System.Linq;
using Evdevio.Helpers;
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
        static T Esegui<T>(Telefono telefono, System.Action azione)
        {
            azione();
            telefono.Attendi();
            return telefono.ViewModel<T>();
        }

        static T Menu<T>(Telefono telefono, string voce)
        {
            var home = telefono.ViewModel<MainPageViewModel>();
            return Esegui<T>(telefono, () => home.SelectVoceMenuCommand.Execute(home.VociMenuDrawer.First(v => v.Descrizione == voce)));
        }

        static T Vai<T>(Telefono telefono, string pagina, NavigationParameters parametri = null)
        {
            var servizio = (INavigationService)((PrismApplicationBase)Application.Current).Container.Resolve(typeof(INavigationService));
            return Esegui<T>(telefono, () => servizio.NavigateAsync(pagina, parametri));
        }

        static void Aggiungi(Telefono telefono, ListinoArticoliViewModel listino, int articolo, int piu)
        {
            var dettaglio = Esegui<DettaglioArticoloViewModel>(telefono, () => listino.SelectItemCommand.Execute(listino.ListaDaVisualizzare[articolo]));
            for (var i = 0; i < piu; i++)
                dettaglio.PlusCommand.Execute();
            Esegui<ListinoArticoliViewModel>(telefono, dettaglio.AddCommand.Execute);
        }

        [Fact]
        public void UnOrdineDalCarrelloArrivaPerEmailEFraIMieiOrdini()
        {
            var telefono = HomeTests.Accedi();
            var listino = Menu<ListinoArticoliViewModel>(telefono, "e-commerce");
            Assert.Equal(3, listino.ListaDaVisualizzare.Count);
            Aggiungi(telefono, listino, 0, 0);
            Aggiungi(telefono, listino, 1, 1);
            var carrello = Esegui<CarrelloViewModel>(telefono, listino.CarrelloCommand.Execute);
            Assert.Equal(new[] { 44m, 7m, 51m }, new[] { carrello.TotaleArticoli, carrello.SpeseTrasporto, carrello.TotaleDocumento });
            telefono.Risposte.Enqueue("2");
            Esegui<CarrelloViewModel>(telefono, () => carrello.SelectItemCommand.Execute(carrello.ListaDaVisualizzare[0]));
            Assert.Equal(new[] { 58m, 0m }, new[] { carrello.TotaleArticoli, carrello.SpeseTrasporto });

            var fe = Esegui<ProfiloFEViewModel>(telefono, carrello.ConfermaCommand.Execute);
            (fe.Cognome, fe.Nome, fe.Indirizzo, fe.Comune, fe.CAP, fe.Provincia) = ("Rossi", "Mario", "Via Verdi 3", "Milano", "20100", "MI");
            (fe.CodiceFiscale, fe.Email) = ("RSSMRA85T10A562S", "mario@");
            Esegui<ProfiloFEViewModel>(telefono, fe.SaveCommand.Execute);
            (fe.CodiceFiscale, fe.Email) = ("RSSMRA85T10A562X", "mario@example.com");
            Esegui<ProfiloFEViewModel>(telefono, fe.SaveCommand.Execute);
            Assert.Contains(telefono.Schermo, r => r.Contains("email non è valido"));
            Assert.Contains(telefono.Schermo, r => r.Contains("codice fiscale non è valido"));
            fe.CodiceFiscale = "RSSMRA85T10A562S";

            var dest = Esegui<ProfiloDestinatarioViewModel>(telefono, fe.SaveCommand.Execute);
            (dest.Destinatario, dest.DestinatarioIndirizzo, dest.DestinatarioComune, dest.DestinatarioCAP, dest.DestinatarioProvincia) = ("Mario Rossi", "Via Verdi 3", "Milano", "20100", "MI");
            dest.SelectPagamentoMerceCommand.Execute(dest.ListaPagamentoMerce.Last());
            var fine = Esegui<FineOrdineViewModel>(telefono, dest.SaveCommand.Execute);
            Assert.True(fine.EmailSent);
            Assert.Contains("2 x Cera opaca", telefono.Server.UltimoMessaggio("mario@example.com"));

            Esegui<MainPageViewModel>(telefono, fine.CloseCommand.Execute);
            var ordini = Menu<GestioneDocumentiViewModel>(telefono, "Miei Ordini");
            Assert.Equal(58m, Assert.Single(ordini.ListaDaVisualizzare).TotaleDocumento);
            var righe = Esegui<DettaglioDocumentoViewModel>(telefono, () => ordini.SelectItemCommand.Execute(ordini.ListaDaVisualizzare[0]));
            Assert.Equal(new[] { 2, 2 }, righe.ListaDaVisualizzare.Select(r => r.Quantita));
        }

        // As PrenotaConferma does after a booking, when the shop sells online.
        [Fact]
        public void LArticoloSuggeritoDopoUnaPrenotazioneSiCompra()
        {
            var telefono = HomeTests.Accedi();
            telefono.SenzaReteUnAttimo(); // the article is asked again when the network comes back
            var articolo = telefono.Attendi(LeggiInformazioniMancanti.LeggiArticoloSuggerito("2|9"));
            var vm = Vai<ArticoloSuggeritoViewModel>(telefono, "ArticoloSuggerito", new NavigationParameters { { "Scheda", articolo } });
            Esegui<ArticoloSuggeritoViewModel>(telefono, vm.PlusCommand.Execute);
            Assert.Equal(new[] { 30m, 7m, 37m }, new[] { vm.TotaleArticoli, vm.SpeseTrasporto, vm.TotaleDocumento });
            vm.SelectPagamentoMerceCommand.Execute(vm.ListaPagamentoMerce.Last());
            Assert.True(Esegui<FineOrdineViewModel>(telefono, vm.CompraCommand.Execute).EmailSent);
            Assert.Contains("2 x Olio da barba 30 ml", telefono.Server.UltimoMessaggio("negozio@"));
        }

        [Fact]
        public void LaQuantitaNonSuperaLaGiacenza()
        {
            var telefono = HomeTests.Accedi();
            var listino = Menu<ListinoArticoliViewModel>(telefono, "e-commerce");
            var dettaglio = Esegui<DettaglioArticoloViewModel>(telefono, () => listino.SelectItemCommand.Execute(listino.ListaDaVisualizzare[1]));
            for (var i = 0; i <= dettaglio.Disponibilita; i++)
                dettaglio.PlusCommand.Execute();
            Assert.Equal(dettaglio.Disponibilita.ToString(), dettaglio.Quantita);
        }

        [Fact]
        public void IMieiDocumentiSiSfoglianoESiAprono()
        {
            var telefono = HomeTests.Accedi();
            var sas = telefono.Server.Chiama("ChiediSAS", "{\"tipo\":\"W\"}");
            new Azure.Storage.Blobs.BlobContainerClient(new System.Uri(sas)).UploadBlob("0/0/Fatture/f1.pdf", new System.BinaryData("pdf"), default);
            var vm = Vai<MieiDocumentiViewModel>(telefono, "MieiDocumenti");
            vm.SelectItemCommand.Execute(vm.ListaElementiDaVisualizzare.First(e => e.Nome == "Fatture"));
            Esegui<MieiDocumentiViewModel>(telefono, () => vm.SelectItemCommand.Execute(Assert.Single(vm.ListaElementiDaVisualizzare, e => e.Nome == "f1.pdf")));
            Assert.Contains(telefono.Schermo, r => r.StartsWith("open: ") && r.EndsWith("/barbershop/0/0/Fatture/f1.pdf"));
        }
    }
}
