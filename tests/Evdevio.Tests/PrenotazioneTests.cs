using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Evdevio.Models;
using Evdevio.ViewModels;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class PrenotazioneTests
    {
        // From the home page to the times of the first date offered from the third day on (today may have no free
        // time left), else of the first day: the services (their index in the list), the first workstation where the
        // shop asks for one. The pages passed, in order.
        static List<Type> FinoAllOra(Telefono t, params int[] servizi)
        {
            t.ViewModel<MainPageViewModel>().NuovaPrenotazioneCommand.Execute();
            t.Attendi();
            var prenota = t.ViewModel<PrenotaViewModel>();
            foreach (var i in servizi)
                prenota.SelectItemCommand.Execute(prenota.ListaDaVisualizzare[i]);
            prenota.AvantiCommand.Execute();
            t.Attendi();
            var pagine = new List<Type>();
            while (!(t.Pagina.BindingContext is PrenotaOraViewModel))
            {
                pagine.Add(t.Pagina.BindingContext.GetType());
                if (t.Pagina.BindingContext is PrenotaSceltaPostazioneViewModel postazione)
                    postazione.SelectItemCommand.Execute(postazione.ListaDaVisualizzare[0]);
                else
                {
                    var giorni = t.ViewModel<PrenotaDataViewModel>().ListaGiorni;
                    t.ViewModel<PrenotaDataViewModel>().SelectItemCommand.Execute(giorni.FirstOrDefault(g => g.Data.Date > DateTime.Today.AddDays(2)) ?? giorni[0]);
                }
                t.Attendi();
            }
            return pagine;
        }

        static FasciaConNPostazioni ScegliLaPrima(Telefono t)
        {
            var fascia = t.ViewModel<PrenotaOraViewModel>().ListaDisponibili[0];
            t.ViewModel<PrenotaOraViewModel>().ChipsCommand.Execute(fascia);
            t.Attendi();
            return fascia;
        }

        static void Conferma(Telefono t)
        {
            t.ViewModel<PrenotaConfermaViewModel>().ConfermaCommand.Execute();
            t.Attendi();
            // The shop sells online an article that goes with the service: the user declines it and goes home.
            if (t.Pagina.BindingContext is ArticoloSuggeritoViewModel suggerito)
            {
                suggerito.AnnullaCommand.Execute();
                t.Attendi();
            }
        }

        [Fact]
        public void UnaPrenotazioneVaSulServerENellaHomeEQuellOrarioNonEPiuOfferto()
        {
            var t = HomeTests.Accedi();

            Assert.Equal(new[] { typeof(PrenotaSceltaPostazioneViewModel), typeof(PrenotaDataViewModel) }, FinoAllOra(t, 0));
            var fascia = ScegliLaPrima(t);
            Conferma(t);

            var home = t.ViewModel<MainPageViewModel>();
            Assert.True(home.IsVisibleNextBooking);
            Assert.Equal("Taglio", home.ProssimaPrenotazionePrestazione);
            Assert.Equal(fascia.Inizio, home.ProssimaPrenotazioneDataOra.TimeOfDay);
            FinoAllOra(t, 0);
            Assert.DoesNotContain(t.ViewModel<PrenotaOraViewModel>().ListaDisponibili, f => f.Inizio == fascia.Inizio);
        }

        [Fact]
        public void UnOrarioPresoNelFrattempoDaUnAltroFaChiedereUnAltraFascia()
        {
            var t = HomeTests.Accedi();
            FinoAllOra(t, 0);
            var fascia = ScegliLaPrima(t);

            Assert.StartsWith("OK|", t.Server.Chiama("CreaPrenotazione", "{\"id_cliente\":\"1\",\"prestazioni\":\"1\",\"id_disponibilita\":\"" + fascia.ID_Disponibilita[0] + "\"}"));
            Conferma(t);

            Assert.Contains("alert: Conferma prenotazione | Questo orario è già stato prenotato. Scegli un'altra fascia oraria. | OK", t.Schermo);
            Assert.True(t.ViewModel<PrenotaConfermaViewModel>().IsVisibleSceltiAltroOrario);
        }

        // The server answers the booking with an error and no text: the user is told, and nothing is booked.
        [Fact]
        public void UnaPrenotazioneCheIlServerNonPrendeLoDice()
        {
            var t = HomeTests.Accedi();
            FinoAllOra(t, 0);
            ScegliLaPrima(t);

            Evdevio.Helpers.Settings.IndirizzoServer = t.Server.Indirizzo + "/guasto"; // 404 Not Found
            Conferma(t);

            Assert.Contains("alert: Conferma prenotazione | " + Evdevio.Resources.AppResources.InvioNonRiuscito + " | OK", t.Schermo);
            Assert.Equal("0", t.Server.Chiama("ContaPrenotazioniCliente", "{\"id\":\"" + App.ID_Cliente + "\"}"));
        }

        [Fact]
        public void NellOrdineCOQUCHORIlGiornoVienePrimaDellaPostazione()
        {
            var t = HomeTests.Accedi(new Server(dati => dati.Replace("\"COCHQUOR\"", "\"COQUCHOR\"")));

            Assert.Equal(new[] { typeof(PrenotaDataViewModel), typeof(PrenotaSceltaPostazioneViewModel) }, FinoAllOra(t, 0));
            ScegliLaPrima(t);
            Conferma(t);

            Assert.Equal("Taglio", t.ViewModel<MainPageViewModel>().ProssimaPrenotazionePrestazione);
        }

        // Each service on its own workstation: one booking a service, the second where the first ends.
        [Fact]
        public void DuePrestazioniSonoPrenotateUnaDopoLAltra()
        {
            var t = HomeTests.Accedi();
            t.Risposte.Enqueue("Marco");
            t.Risposte.Enqueue("Marco");

            FinoAllOra(t, 0, 1);
            var fascia = ScegliLaPrima(t);
            Conferma(t);

            Assert.Equal(TimeSpan.FromMinutes(30), fascia.Fine - fascia.Inizio);
            Assert.Equal("Taglio", t.ViewModel<MainPageViewModel>().ProssimaPrenotazionePrestazione);
            Assert.Equal("2", t.Server.Chiama("ContaPrenotazioniCliente", "{\"id\":\"" + App.ID_Cliente + "\"}"));
        }

        [Fact]
        public void ConLaFatturaElettronicaServeUnCodiceFiscaleValido()
        {
            var t = HomeTests.Accedi(new Server(dati => dati.Replace("\"FE\": false", "\"FE\": true")));
            t.Risposte.Enqueue("ABC");
            t.Risposte.Enqueue("RSSMRA80A01F205X");

            FinoAllOra(t, 0);
            ScegliLaPrima(t);
            Conferma(t);

            Assert.Contains("alert: Il codice fiscale è obbligatorio | Inserisci un codice fiscale valido. | OK", t.Schermo);
            Assert.True(t.ViewModel<MainPageViewModel>().IsVisibleNextBooking);
            Assert.Contains("RSSMRA80A01F205X", t.Server.Chiama("LeggiDatiFatturazioneCliente", "{\"id\":\"" + App.ID_Cliente + "\"}"));
        }

        // Slots of 30 minutes in the opening hours (Tuesday 9-13, 15-19:30) where the 60 minutes fit, less the booked ones.
        [Fact]
        public void LeFasceLibereVengonoDagliOrariDaiMinutiEDallePrenotazioni()
        {
            var server = new Server(dati => dati);
            var giorno = DateTime.Today.AddDays(7);
            while (giorno.DayOfWeek != DayOfWeek.Tuesday)
                giorno = giorno.AddDays(1);
            List<JsonElement> Fasce(DateTime g) => JsonSerializer.Deserialize<List<JsonElement>>(server.Chiama("ChiediFascieDisponibili",
                $"{{\"id_cliente\":\"1\",\"prestazioni\":\"3\",\"id_postazione\":\"1\",\"giornoscelto\":\"{g.Day}\",\"mesescelto\":\"{g.Month}\",\"annoscelto\":\"{g.Year}\"}}"));
            string Orari(DateTime g) => string.Join(" ", Fasce(g).Select(f => f.GetProperty("Descrizione").GetString()));

            Assert.Equal("09:00 09:30 10:00 10:30 11:00 11:30 12:00 15:00 15:30 16:00 16:30 17:00 17:30 18:00 18:30", Orari(giorno));
            var alle10 = Fasce(giorno)[2].GetProperty("ID_Disponibilita")[0].GetInt32();
            var prenota = "{\"id_cliente\":\"1\",\"prestazioni\":\"3\",\"id_disponibilita\":\"" + alle10 + "\"}";
            Assert.StartsWith("OK|", server.Chiama("CreaPrenotazione", prenota));
            Assert.Equal("GiaPresente", server.Chiama("CreaPrenotazione", prenota));
            Assert.Equal("09:00 11:00 11:30 12:00 15:00 15:30 16:00 16:30 17:00 17:30 18:00 18:30", Orari(giorno));
            Assert.Equal("NESSUN ORARIO DISPONIBILE", Orari(giorno.AddDays(-1)));
        }
    }
}
