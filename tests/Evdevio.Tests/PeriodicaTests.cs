using System;
using System.Linq;
using Evdevio.ViewModels;
using Evdevio.Views;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class PeriodicaTests
    {
        // From the drawer: Taglio with the first workstation, every 14 days on Saturday at 10:00, the range proposed.
        // Monday opens only in the afternoon.
        [Fact]
        public void LaSerieDalMenuVienePrenotataEConfermata()
        {
            var telefono = HomeTests.Accedi(new Server(d => d.Replace("\"LunPomeriggioInizio\": \"00:00\", \"LunPomeriggioFine\": \"00:00\"", "\"LunPomeriggioInizio\": \"15:00\", \"LunPomeriggioFine\": \"19:30\"")));
            var home = telefono.ViewModel<MainPageViewModel>();
            home.SelectVoceMenuCommand.Execute(home.VociMenuDrawer.First(v => v.Descrizione == "Periodica"));
            telefono.Attendi();
            var prenota = telefono.ViewModel<PrenotaViewModel>();
            prenota.SelectItemCommand.Execute(prenota.ListaDaVisualizzare.First(p => p.Descrizione == "Taglio"));
            telefono.Attendi();
            var postazione = telefono.ViewModel<PrenotaSceltaPostazioneViewModel>();
            postazione.SelectItemCommand.Execute(postazione.ListaDaVisualizzare[0]);
            telefono.Attendi();

            var giorno = telefono.ViewModel<PrenotazionePeriodicaGiornoViewModel>();
            Assert.Equal(new[] { "Lunedì", "Martedì", "Mercoledì", "Giovedì", "Venerdì", "Sabato" }, giorno.ListaGiorniDaVisualizzare.Select(g => g.Descrizione));
            giorno.FrequenzaCommand.Execute(giorno.ListaFrequenze[1]);
            giorno.SelectItemCommand.Execute(giorno.ListaGiorniDaVisualizzare.Last());
            telefono.Attendi();
            var ora = telefono.ViewModel<PrenotazionePeriodicaOraViewModel>();
            var fasce = ora.ListaDaVisualizzare.Select(f => f.Descrizione).ToList();
            Assert.Equal(17, fasce.Count);
            Assert.Equal(new[] { "08:30", "12:30", "14:00", "17:30" }, new[] { fasce[0], fasce[8], fasce[9], fasce[16] });
            ora.ChipsCommand.Execute(ora.ListaDaVisualizzare[3]);
            telefono.Attendi();
            telefono.ViewModel<DateRangeViewModel>().DoActionCommand.Execute();
            telefono.Attendi();
            var conferma = telefono.ViewModel<PrenotazionePeriodicaConfermaViewModel>();
            var n = conferma.NPrenotazioniDaCreare;
            Assert.True(n >= 4);
            conferma.NMinutiNotifica = 60;
            telefono.SenzaReteUnAttimo(); // the series is sent again when the network comes back
            conferma.ConfermaCommand.Execute();
            telefono.Attendi();

            Assert.Contains(telefono.Schermo, r => r.StartsWith($"alert: Prenotazione periodica | Confermate {n} su {n} Prenotazioni!"));
            Assert.Equal(n, telefono.Schermo.Count(r => r.StartsWith("notification: ") && r.EndsWith("ti aspetta per Taglio")));
            Assert.Equal(n, telefono.Schermo.Count(r => r.StartsWith("calendar: Calendario ")));
            Assert.Equal(n.ToString(), telefono.Server.Chiama("ContaPrenotazioniCliente", $"{{\"id\":\"{App.ID_Cliente}\"}}"));
            var prossima = telefono.ViewModel<MainPageViewModel>().ProssimaPrenotazioneDataOra.DateTime;
            Assert.Equal(DayOfWeek.Saturday, prossima.DayOfWeek);
            Assert.Equal(10, prossima.Hour);
            Assert.True(prossima > DateTime.Today && prossima < DateTime.Today.AddDays(9));
        }

        static string Serie(DateTime inizio, DateTime fine, string giorno = "SAB", int frequenza = 7, string ora = "10", int postazione = 0, int prestazione = 1) =>
            $"{{\"id_cliente\":\"1\",\"id_barbiere\":\"271\",\"id_prestazione\":\"{prestazione}\",\"giorno\":\"{giorno}\",\"iniziogiorno\":\"{inizio.Day}\",\"iniziomese\":\"{inizio.Month}\",\"inizioanno\":\"{inizio.Year}\"," +
            $"\"finegiorno\":\"{fine.Day}\",\"finemese\":\"{fine.Month}\",\"fineanno\":\"{fine.Year}\",\"ora\":\"{ora}\",\"minuti\":\"30\",\"frequenza\":\"{frequenza}\"" +
            (postazione > 0 ? $",\"id_postazione\":\"{postazione}\"}}" : "}");

        [Fact]
        public void LaSerieContaLeDateDiOgniFrequenzaESaltaLeOreChiuseEQuellaGiaPresa()
        {
            var server = new Server(null);
            var sabato = DateTime.Today.AddDays(4 + ((int)DayOfWeek.Saturday - (int)DateTime.Today.AddDays(4).DayOfWeek + 7) % 7);
            var inizio = sabato.AddDays(-3);
            var fine = sabato.AddDays(49);
            string Conta(string json) => server.Chiama("ContaPossibiliPrenotazioni", json);

            Assert.Equal(new[] { "8", "8", "4", "3", "2" }, new[] { 0, 7, 14, 21, 28 }.Select(f => Conta(Serie(inizio, fine, frequenza: f))));
            Assert.Equal("8", Conta(Serie(inizio, fine, giorno: "SAT")));
            Assert.Equal("0", Conta(Serie(inizio, fine, ora: "13")));
            Assert.Equal("0", Conta(Serie(inizio, fine, ora: "12", prestazione: 3)));

            Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(server.Chiama("CreaPrenotazionePeriodica", Serie(sabato.AddDays(14), sabato.AddDays(14), postazione: 1))));
            Assert.Equal("8", Conta(Serie(inizio, fine)));
            Assert.Equal("7", Conta(Serie(inizio, fine, postazione: 1)));
            var create = Newtonsoft.Json.Linq.JArray.Parse(server.Chiama("CreaPrenotazionePeriodica", Serie(inizio, fine, postazione: 1)));
            Assert.Equal(7, create.Count);
            Assert.DoesNotContain(create, p => ((DateTimeOffset)p["DataOra"]).Date == sabato.AddDays(14));
            Assert.Equal("0", Conta(Serie(inizio, fine, postazione: 1)));
        }
    }
}
