using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Evdevio.Views;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class ListinoTests
    {
        [Fact]
        public void DaFirstPageIlListinoPerGruppiApreIlDettaglioConLeFoto()
        {
            // The SAS URL is split at '?', and each blob name goes between the container and the
            // token: sas[0] + "/1-Foto-00.jpg?" + sas[1].
            var sas = Server.Predefinito.Chiama("ChiediSAS", "{\"tipo\":\"W\"}").Split('?');
            using (var client = new HttpClient())
                foreach (var foto in new[] { "1-Foto-00.jpg", "1-Foto-01.jpg" })
                {
                    var richiesta = new HttpRequestMessage(HttpMethod.Put, sas[0] + "/" + foto + "?" + sas[1]) { Content = new ByteArrayContent(new byte[] { 1, 2, 3 }) };
                    // Azure Blob Storage requires this header on a Put Blob.
                    richiesta.Headers.Add("x-ms-blob-type", "BlockBlob");
                    client.Send(richiesta);
                }
            var telefono = new Telefono().Avvia();
            telefono.ViewModel<FirstPageViewModel>().ElencoBarbieriCommand.Execute();
            telefono.Attendi();

            var vm = telefono.ViewModel<ListinoPrestazioniViewModel>();
            Assert.Equal(new[] { "TUTTO", "Capelli", "Barba", "Pacchetti" }, vm.ListaOrdinamenti.Select(o => o.Descrizione));
            // The group "TUTTO" lists all 6 services.
            Assert.Equal(6, vm.ListaDaVisualizzare.Count);
            // Colore (35 to 50) shows "da ... a ...", Taglio only its price.
            var lista = (CollectionView)((RefreshView)((Grid)((Grid)((ContentPage)telefono.Pagina).Content).Children[1]).Children[2]).Content;
            // Children 0 and 3 of the price row are the "da" and "a" parts of a price range.
            View Prezzi(int i, int figlio) => ((StackLayout)((Grid)lista.ItemViews[i]).Children[2]).Children[figlio];
            Assert.True(Prezzi(4, 0).IsVisible && Prezzi(4, 3).IsVisible);
            Assert.False(Prezzi(0, 0).IsVisible || Prezzi(0, 3).IsVisible);

            // Index 2 is the "Barba" group.
            vm.SelectOrdinamentoCommand.Execute(vm.ListaOrdinamenti[2]);
            Assert.Equal(new[] { "Barba", "Rasatura con panno caldo" }, vm.ListaDaVisualizzare.Select(p => p.Descrizione));
            // Back to "TUTTO" first, so item 0 is Taglio.
            vm.SelectOrdinamentoCommand.Execute(vm.ListaOrdinamenti[0]);
            vm.SelectItemCommand.Execute(vm.ListaDaVisualizzare[0]);
            telefono.Attendi();

            var dettaglio = telefono.ViewModel<DettaglioPrestazioneViewModel>();
            Assert.Equal("Taglio con forbici e macchinetta, lavaggio compreso.", dettaglio.DescrizioneLunga);
            Assert.True(dettaglio.IsVisibleListaFoto);
            // Only the photos uploaded above for service 1 are shown, in name order.
            Assert.Equal(new[] { "1-Foto-00.jpg", "1-Foto-01.jpg" }, dettaglio.ListaFoto.Select(f => ((UriImageSource)f.PhotoImageSource).Uri.Segments.Last()));
            dettaglio.BackCommand.Execute();
            telefono.Attendi();
            Assert.IsType<ListinoPrestazioni>(telefono.Pagina);
            telefono.ViewModel<ListinoPrestazioniViewModel>().BackCommand.Execute();
            telefono.Attendi();
            Assert.IsType<FirstPage>(telefono.Pagina);
        }

        [Fact]
        public void DallaHomeSenzaGruppiIlListinoSiOrdinaPerUsoDelCliente()
        {
            string Prenotazione(int id, string data, int prestazione) => $"{{\"ID\":{id},\"ID_Barbiere\":271,\"ID_Cliente\":1,\"ID_Postazione\":1,\"DataOra\":\"{data}\",\"Prestazioni\":[{prestazione}]}}";
            var server = new Server(testo =>
            {
                var dati = JsonNode.Parse(testo);
                // With no groups, the list offers the three orderings instead.
                dati["Barbieri"][0]["GruppiPrestazioni"] = new JsonArray();
                // Service 2 is booked twice (7 Jan and 4 Mar) and service 1 once (5 Feb).
                dati["Prenotazioni"] = JsonNode.Parse("[" + Prenotazione(1, "2025-01-07T10:00:00", 2) + "," + Prenotazione(2, "2025-03-04T10:00:00", 2) + "," + Prenotazione(3, "2025-02-05T10:00:00", 1) + "]");
                return dati.ToJsonString();
            });
            var telefono = HomeTests.AccediMario(server);
            telefono.ViewModel<MainPageViewModel>().Command1.Execute();
            telefono.Attendi();

            var vm = telefono.ViewModel<ListinoPrestazioniViewModel>();
            Assert.Equal(new[] { AppResources.Normale, AppResources.PiuRecente, AppResources.PiuUsato }, vm.ListaOrdinamenti.Select(o => o.descrizione));
            // "PiuUsato" is the ordering chosen by default.
            Assert.Same(vm.ListaOrdinamenti[2], vm.OrdinamentoSelezionato);
            // Service 2 comes first with 2 uses, then service 1 with 1, then the services never
            // booked.
            Assert.Equal(new[] { 2, 1, 5, 6, 4, 3 }, vm.ListaDaVisualizzare.Select(p => p.ID));
            var barba = vm.ListaDaVisualizzare.Single(p => p.ID == 2);
            // Numero counts both bookings, and the date is the later of the two, 4 Mar, not 7 Jan.
            Assert.Equal((2, new DateTime(2025, 3, 4, 10, 0, 0)), (barba.Numero, barba.DataUltimaPrenotazione.DateTime));
            vm.SelectOrdinamentoCommand.Execute(vm.ListaOrdinamenti[0]);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, vm.ListaDaVisualizzare.Select(p => p.ID));

            vm.BackCommand.Execute();
            telefono.Attendi();
            Assert.IsType<MainPage>(telefono.Pagina);
        }
    }
}
