using System;
using System.Linq;
using System.Net.Http;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Evdevio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and these share static state such as
    /// App, the cache and the analytics events.
    /// </summary>
    [Collection("Telefono")]
    public class GestionePrenotazioniTests
    {
        [Fact]
        public void UnaPrenotazioneSiCancellaQuellaBloccataNo()
        {
            // Moves the two fixed dates of the data file to 30 and 40 days from today, so bookings
            // 2 and 3 stay in the future whenever the test runs.
            var server = new Server(dati => dati.Replace("2027-03-16", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"))
                .Replace("2027-03-20", DateTime.Today.AddDays(40).ToString("yyyy-MM-dd")));
            var telefono = HomeTests.AccediMario(server);
            telefono.ViewModel<MainPageViewModel>().MiePrenotazioniCommand.Execute();
            telefono.Attendi();
            var vm = telefono.ViewModel<GestionePrenotazioniViewModel>();
            // Booking 1 is past, so only 2 and 3 are listed.
            Assert.Equal(new[] { 2, 3 }, vm.ListaDaVisualizzare.Select(p => p.ID));

            // Booking 3 is locked by the shop, so the app only shows the refusal.
            vm.SelectItemCommand.Execute(vm.ListaDaVisualizzare[1]);
            telefono.Attendi();
            Assert.Contains("alert: " + AppResources.Cancellazione + " | " + AppResources.CancellazionePrenotazioneNegata + " | " + AppResources.AlertOK, telefono.Schermo);
            // The server still holds booking 3 and keeps refusing to cancel it.
            Assert.Equal("BLOCCATA", telefono.Server.Chiama("CancellaPrenotazione", "{\"id\":\"3\"}"));

            // The answer to the confirmation prompt is queued before the command that asks it.
            telefono.Risposte.Enqueue("Si");
            vm.SelectItemCommand.Execute(vm.ListaDaVisualizzare[0]);
            telefono.Attendi();
            Assert.Equal(new[] { 3 }, vm.ListaDaVisualizzare.Select(p => p.ID));
            // Cancelling also removes the local reminder, whose id is the booking id.
            Assert.Contains("notification cancelled: 2", telefono.Schermo);
            // "NON TROVATA" shows the booking was deleted on the server, not just dropped from the
            // list.
            Assert.Equal("NON TROVATA", telefono.Server.Chiama("CancellaPrenotazione", "{\"id\":\"2\"}"));
        }

        // Booking 2 tomorrow before opening: the chat's booking comes after it in the list, and is the one opened.
        [Fact]
        public void DopoIlChatBotSiApreLaPrenotazioneNuovaPerIPromemoria()
        {
            var domani = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            var server = new Server(dati => dati.Replace("2027-03-16T15", domani + "T07"));
            var telefono = HomeTests.AccediMario(server);
            var home = telefono.ViewModel<MainPageViewModel>();
            home.SelectVoceMenuCommand.Execute(home.VociMenuDrawer.First(v => v.Descrizione == "ChatBot"));
            telefono.Attendi();
            var chat = telefono.ViewModel<ChatBotViewModel>();
            // The chat page is fetched for real and must be the shop's page.
            using (var client = new HttpClient())
                Assert.Contains("Barber Shop", client.GetStringAsync(((UrlWebViewSource)chat.HtmlSource).Url).Result);

            // The booking is made straight on the server while the chat is open; going back then
            // opens its detail.
            var id = PrenotaComeLaChat(server);
            chat.BackCommand.Execute();
            telefono.Attendi();
            var dettaglio = telefono.ViewModel<DettaglioPrenotazioneViewModel>();
            dettaglio.NMinutiNotifica = 30;
            // Queued answer for the prompt shown while confirming.
            telefono.Risposte.Enqueue(AppResources.PiuTardi);
            dettaglio.ConfermaCommand.Execute();
            telefono.Attendi();

            // The reminder is keyed by the id of the booking the chat created.
            Assert.Contains(telefono.Schermo, l => l.StartsWith("notification: " + id + " "));
            Assert.Contains(telefono.Schermo, l => l.StartsWith("calendar: Calendario "));
            Assert.Equal("Mie Prenotazioni", telefono.ViewModel<MainPageViewModel>().Testo2);
        }

        /// <summary>
        /// Takes the first free cell of the first day that has one, from the day after tomorrow on.
        /// The reply has the form "OK|id", so the second field is returned.
        /// </summary>
        static string PrenotaComeLaChat(Server server)
        {
            for (var giorno = DateTime.Today.AddDays(2); ; giorno = giorno.AddDays(1))
            {
                var fascia = JArray.Parse(server.Chiama("ChiediFascieDisponibili", $"{{\"id_cliente\":\"1\",\"prestazioni\":\"1\",\"giornoscelto\":\"{giorno.Day}\",\"mesescelto\":\"{giorno.Month}\",\"annoscelto\":\"{giorno.Year}\"}}"))[0];
                if (fascia["ID_Disponibilita"] is JArray celle && celle.Count > 0)
                    return server.Chiama("CreaPrenotazione", $"{{\"tipo\":\"S\",\"creatore\":\"C\",\"id_cliente\":\"1\",\"prestazioni\":\"1\",\"id_disponibilita\":\"{celle[0]}\"}}").Split('|')[1];
            }
        }

        [Fact]
        public void IlRatingVaNelServerEIlBannerSparisce()
        {
            var server = new Server(null);
            var telefono = HomeTests.AccediMario(server);
            // The banner shows because booking 1 is past and not yet rated.
            Assert.True(telefono.ViewModel<MainPageViewModel>().IsVisibleRating);

            telefono.ViewModel<MainPageViewModel>().RatingCommand.Execute();
            telefono.Attendi();
            var vm = telefono.ViewModel<RatingPrenotazioneViewModel>();
            Assert.Equal("Taglio", vm.Prestazione);
            vm.RatingIgiene = 4;
            vm.RatingRispettoAppuntamenti = 5;
            vm.ConfermaCommand.Execute();
            telefono.Attendi();

            Assert.False(telefono.ViewModel<MainPageViewModel>().IsVisibleRating);
            // With "senzarating", "[]" means no booking is left to rate.
            Assert.Equal("[]", server.Chiama("ProssimaPrenotazioneCliente", "{\"id_cliente\":\"1\",\"senzarating\":\"X\"}"));
        }

        // Two past bookings to rate: the one skipped (-1) counts as rated, and the older one is asked next.
        [Fact]
        public void UnRatingSaltatoNonVieneChiestoDiNuovo()
        {
            // Adds booking 9, a past Barba booking, at the head of the list.
            var server = new Server(dati => dati.Replace("\"Prenotazioni\": [", "\"Prenotazioni\": [ { \"ID\": 9, \"ID_Barbiere\": 271, \"ID_Cliente\": 1, \"ID_Postazione\": 2, \"DataOra\": \"2026-11-03T10:00:00\", \"DataOraFine\": \"2026-11-03T10:30:00\", \"Prestazioni\": [ 2 ] },"));
            var telefono = HomeTests.AccediMario(server);
            telefono.ViewModel<MainPageViewModel>().RatingCommand.Execute();
            telefono.Attendi();
            // Cancelling the rating skips it.
            telefono.ViewModel<RatingPrenotazioneViewModel>().AnnullaCommand.Execute();
            telefono.Attendi();

            telefono.ViewModel<MainPageViewModel>().RatingCommand.Execute();
            telefono.Attendi();
            // The skipped booking, Taglio, is not asked again.
            Assert.Equal("Barba", telefono.ViewModel<RatingPrenotazioneViewModel>().Prestazione);
        }
    }
}
