using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Evdevio.Resources;
using Evdevio.ViewModels;
using Evdevio.Views;
using StandIn;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class PrenotaExtraTests
    {
        /// <summary>
        /// One server shared by the whole class, so bookings made in one test stay for the next.
        /// Each test logs in a new client, so per-client counts start at 0.
        /// </summary>
        static Server coqu;

        // A shop that books in the order service, then day and workstation with the time (COQU).
        static Server Coqu => coqu ?? (coqu = new Server(d => d.Replace("\"COCHQUOR\"", "\"COQU\"")));

        /// <summary>
        /// Opens a new booking for the service with that ID and goes on to the choice of day and
        /// workstation.
        /// </summary>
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

        // The tile of the first workstation on the first day from the third day on (today may have no free time left).
        static int Lontana(PrenotaQuandoViewModel quando) => quando.PostazioniDaVisualizzare.ToList().FindIndex(p => p.Giorno.Date > DateTime.Today.AddDays(2));

        // tessera: the workstation tile of that day, 1 = the second workstation.
        static PrenotaConfermaViewModel Conferma(Telefono t, int servizio, int tessera = 0)
        {
            var quando = Quando(t, servizio);
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[Lontana(quando) + tessera]);
            t.Attendi();
            // Takes the first free time of that tile.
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
            // 7 days × 2 workstations, plus one extra tile.
            Assert.Equal(7 * 2 + 1, tessere.Count);
            // The extra tile has no positive ID.
            Assert.Equal(7, tessere.Where(p => p.ID > 0).Select(p => p.Giorno).Distinct().Count());
            var lontana = Lontana(quando);
            quando.SelectPostazioneCommand.Execute(tessere[lontana]);
            t.Attendi();
            var fascia = quando.ListaDisponibili[0];
            // The slot's start is an offset added to the tile's day.
            var inizio = tessere[lontana].Giorno.Date + fascia.Inizio;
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

            Assert.IsType<ArticoloSuggerito>(t.Pagina); // the article that goes with the service
            // The reminder comes 45 minutes before the start and has the booking's positive id.
            Assert.Contains(t.Schermo, l => Regex.IsMatch(l, $"^notification: [1-9][0-9]* {inizio.AddMinutes(-45):yyyy-MM-dd HH:mm} .*Taglio"));
            // A second notification, with a negative id, falls 30 + 30 = 60 minutes after the
            // start.
            Assert.Contains(t.Schermo, l => Regex.IsMatch(l, $"^notification: -[0-9]+ {inizio.AddMinutes(30 + 30):yyyy-MM-dd HH:mm} "));
            Assert.Contains($"calendar: Lavoro {inizio:yyyy-MM-dd HH:mm} Taglio da Barber Shop", t.Schermo);
            t.ViewModel<ArticoloSuggeritoViewModel>().AnnullaCommand.Execute();
            t.Attendi();
            // The next booking opens with the 45 minutes chosen last time.
            Assert.Equal(45, Conferma(t, 1).NMinutiNotifica);
        }

        // Bookings only for the next 3 days: the days up to then, then the tile of another date.
        [Fact]
        public void OltreIGiorniPrenotabiliIGiorniFinisconoConUnAltraData()
        {
            var t = HomeTests.Accedi(new Server(d => d.Replace("\"COCHQUOR\"", "\"COQU\"").Replace("\"GiorniPrenotabili\": 60", "\"GiorniPrenotabili\": 3")));
            var tessere = Quando(t, 1).PostazioniDaVisualizzare;

            Assert.All(tessere.Where(p => p.ID > 0), p => Assert.True(p.Giorno <= DateTime.Today.AddDays(3)));
            Assert.Equal(AppResources.AltraData, tessere.Last().DescrizioneGiorno);
        }

        [Fact]
        public void NonTroviLOraElencaLOrarioOccupatoERegistraLaRichiesta()
        {
            var t = HomeTests.Accedi(Coqu);
            var quando = Quando(t, 1);
            var lontana = Lontana(quando);
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[lontana]);
            t.Attendi();
            var fascia = quando.ListaDisponibili[0];
            // Takes the cells of the same time on both workstations and books them all on the
            // server, so that time is full everywhere.
            var celle = fascia.ID_Disponibilita.ToList();
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[lontana + 1]);
            t.Attendi();
            // Matched by text, because the slot of the other workstation is a different object.
            celle.AddRange(quando.ListaDisponibili.First(f => f.Descrizione == fascia.Descrizione).ID_Disponibilita);
            var prese = celle.Select(cella => Coqu.Chiama("CreaPrenotazione", $"{{\"tipo\":\"S\",\"id_cliente\":\"{App.ID_Cliente}\",\"prestazioni\":\"1\",\"id_disponibilita\":\"{cella}\"}}")).ToList();
            Assert.All(prese, p => Assert.StartsWith("OK|", p));
            quando.SelectPostazioneCommand.Execute(quando.PostazioniDaVisualizzare[lontana]);
            t.Attendi();
            quando.SeSiLiberaCommand.Execute();
            t.Attendi();
            var popup = t.ViewModel<PopUpSeSiLiberaViewModel>();
            popup.ChipsCommand.Execute(popup.ListaDaVisualizzare.Single(f => f.Descrizione == fascia.Descrizione));
            t.Attendi();

            Assert.Contains("alert: Se si libera... | Sarai avvisato con un SMS nel caso in cui si liberasse l'orario da te scelto. | OK", t.Schermo);
            Assert.IsType<MainPage>(t.Pagina);

            // A cancellation frees the slot: the server sends the SMS to who asked for it.
            Assert.Equal("OK", Coqu.Chiama("CancellaPrenotazione", $"{{\"id\":\"{prese[0].Split('|')[1]}\"}}"));
            // The shared server records the SMS in Outbox.
            Assert.Contains(Coqu.Outbox, l => l.Contains("si è liberato l'orario delle " + fascia.Descrizione));
        }

        [Fact]
        public void UnServizioConCaparraSiPagaSoloConPayPalEIlCheckoutAnnullatoNonPrenota()
        {
            var t = HomeTests.Accedi(Coqu);
            // Service 5 on the second workstation asks for a deposit, so only "pay and confirm" is
            // offered.
            var conferma = Conferma(t, 5, 1);
            Assert.False(conferma.IsVisibleConferma);
            Assert.True(conferma.IsVisibleConfermaEPaga);

            // With Paga false the checkout fails, and nothing is booked.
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

            // A static switch. The finally resets it even if the step fails, so later tests do not
            // pay.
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
            // A paid booking comes back Locked.
            Assert.True(prenotazione.GetProperty("Locked").GetBoolean());
        }
    }
}
