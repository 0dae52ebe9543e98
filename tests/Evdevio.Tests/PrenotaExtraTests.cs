using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Evdevio.ViewModels;
using Evdevio.Views;
using StandIn;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class PrenotaExtraTests
    {
        static Server coqu;

        // A shop that books in the order service, then day and workstation with the time (COQU).
        static Server Coqu => coqu ?? (coqu = new Server(d => d.Replace("\"COCHQUOR\"", "\"COQU\"")));

        static PrenotaQuandoViewModel Quando(Telefono t, int servizio)
        {
            t.ViewModel<MainPageViewModel>().NuovaPrenotazioneCommand.Execute();
            t.Attendi();
            var prenota = t.ViewModel<PrenotaViewModel>();
            prenota.SelectItemCommand.Execute(prenota.ListaDaVisualizzare.First(p => p.ID == servizio));
            prenota.AvantiCommand.Execute();
            t.Attendi();
            return t.ViewModel<PrenotaQuandoViewModel>();
        }

        // tessera: the day and workstation tile, 1 = the second workstation of the first day.
        static PrenotaConfermaViewModel Conferma(Telefono t, int servizio, int tessera = 0)
        {
            var quando = Quando(t, servizio);
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[tessera]);
            t.Attendi();
            quando.ChipsCommand.Execute(quando.ListaDisponibili[0]);
            t.Attendi();
            return t.ViewModel<PrenotaConfermaViewModel>();
        }

        [Fact]
        public void InOrdineCOQUSiPrenotaDalGiornoEPostazioneConPromemoriaEdEventoNelCalendarioScelto()
        {
            var t = HomeTests.Accedi(Coqu);
            var quando = Quando(t, 1);
            var tessere = quando.PostazioniDaVisualizzare;
            Assert.Equal(7 * 2 + 1, tessere.Count);
            Assert.Equal(7, tessere.Where(p => p.ID > 0).Select(p => p.Giorno).Distinct().Count());
            var fascia = quando.ListaDisponibili[0];
            var inizio = tessere[0].Giorno.Date + fascia.Inizio;
            quando.ChipsCommand.Execute(fascia);
            t.Attendi();
            t.ViewModel<PrenotaConfermaViewModel>().CalendarioCommand.Execute();
            t.Attendi();
            var calendari = t.ViewModel<PopUpCalendariViewModel>();
            calendari.SelectItemCommand.Execute(calendari.ListaDaVisualizzare.Single(c => c.Name == "Lavoro"));
            t.Attendi();
            var conferma = t.ViewModel<PrenotaConfermaViewModel>();
            conferma.NMinutiNotifica = 45;
            conferma.ConfermaCommand.Execute();
            t.Attendi();

            Assert.IsType<MainPage>(t.Pagina);
            Assert.Contains(t.Schermo, l => Regex.IsMatch(l, $"^notification: [1-9][0-9]* {inizio.AddMinutes(-45):yyyy-MM-dd HH:mm} .*Taglio"));
            Assert.Contains(t.Schermo, l => Regex.IsMatch(l, $"^notification: -[0-9]+ {inizio.AddMinutes(30 + 30):yyyy-MM-dd HH:mm} "));
            Assert.Contains($"calendar: Lavoro {inizio:yyyy-MM-dd HH:mm} Taglio da Barber Shop", t.Schermo);
            Assert.Equal(45, Conferma(t, 1).NMinutiNotifica);
        }

        [Fact]
        public void NonTroviLOraElencaLOrarioOccupatoERegistraLaRichiesta()
        {
            var t = HomeTests.Accedi(Coqu);
            var quando = Quando(t, 1);
            var fascia = quando.ListaDisponibili[0];
            var celle = fascia.ID_Disponibilita.ToList();
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[1]);
            t.Attendi();
            celle.AddRange(quando.ListaDisponibili.First(f => f.Descrizione == fascia.Descrizione).ID_Disponibilita);
            foreach (var cella in celle)
                Assert.StartsWith("OK|", Coqu.Chiama("CreaPrenotazione", $"{{\"tipo\":\"S\",\"id_cliente\":\"{App.ID_Cliente}\",\"prestazioni\":\"1\",\"id_disponibilita\":\"{cella}\"}}"));
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[0]);
            t.Attendi();
            quando.SeSiLiberaCommand.Execute();
            t.Attendi();
            var popup = t.ViewModel<PopUpSeSiLiberaViewModel>();
            popup.ChipsCommand.Execute(popup.ListaDaVisualizzare.Single(f => f.Descrizione == fascia.Descrizione));
            t.Attendi();

            Assert.Contains("alert: Se si libera... | Sarai avvisato con un SMS nel caso in cui si liberasse l'orario da te scelto. | OK", t.Schermo);
            Assert.IsType<MainPage>(t.Pagina);
        }

        [Fact]
        public void UnServizioConCaparraSiPagaSoloConPayPalEIlCheckoutAnnullatoNonPrenota()
        {
            var t = HomeTests.Accedi(Coqu);
            var conferma = Conferma(t, 5, 1);
            Assert.False(conferma.IsVisibleConferma);
            Assert.True(conferma.IsVisibleConfermaEPaga);

            conferma.ConfermaEPagaCommand.Execute();
            t.Attendi();

            Assert.Contains("alert: Pagamento Ordine | C'è stato un errore nel pagamento, oppure è stato annullato. | OK", t.Schermo);
            Assert.IsType<MainPage>(t.Pagina);
            Assert.Equal("0", Coqu.Chiama("ContaPrenotazioniCliente", $"{{\"id\":\"{App.ID_Cliente}\"}}"));
        }

        [Fact]
        public void SoloIlRitornoAOkDelCheckoutPrenotaESegnaPagato()
        {
            var t = HomeTests.Accedi(Coqu);
            var conferma = Conferma(t, 1);
            Assert.True(conferma.IsVisibleConferma);

            CheckoutPayPal.Paga = true;
            try
            {
                conferma.ConfermaEPagaCommand.Execute();
                t.Attendi();
            }
            finally
            {
                CheckoutPayPal.Paga = false;
            }

            var prenotazione = JsonDocument.Parse(Coqu.Chiama("ProssimaPrenotazioneCliente", $"{{\"id_cliente\":\"{App.ID_Cliente}\"}}")).RootElement[0];
            Assert.True(prenotazione.GetProperty("Locked").GetBoolean());
        }
    }
}
