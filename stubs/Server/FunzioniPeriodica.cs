// Stand-in for the shop's backend (Azure Functions): the endpoints of the recurring booking
// (PrenotazionePeriodicaGiornoViewModel, LeggiInformazioniMancanti, PrenotazionePeriodicaConfermaViewModel).
namespace Server
{
    public static class FunzioniPeriodica
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["LeggiBarbiereOrari"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.Orari;
            funzioni["LeggiBarbiereNMinutiFasciaOraria"] = (dati, r) => (dati.TrovaBarbiere(r.Intero("id"))?.NMinutiFasciaOraria ?? 0).ToString();
            funzioni["ContaPossibiliPrenotazioni"] = (dati, r) => Serie(dati, r).Count(d => d.Postazione != null).ToString();
            funzioni["CreaPrenotazionePeriodica"] = CreaPrenotazionePeriodica;
        }

        // The weekday of the app's code: the first three letters of the day's name in Italian, English or French.
        static readonly string[][] Giorni =
        {
            new[] { "DOM", "SUN", "DIM" }, new[] { "LUN", "MON" }, new[] { "MAR", "TUE" }, new[] { "MER", "WED" },
            new[] { "GIO", "THU", "JEU" }, new[] { "VEN", "FRI" }, new[] { "SAB", "SAT", "SAM" }
        };

        // The dates of the series: the first day from inizio on that is the weekday `giorno`, then every `frequenza`
        // days (0 = 7) up to fine, at ora:minuti; each with the first workstation free for it as a booking's slot
        // (FunzioniPrenotazione: open, after the notice, before the horizon), or null.
        public static List<(DateTime DataOra, Postazione Postazione)> Serie(Archivio dati, Richiesta r)
        {
            var serie = new List<(DateTime, Postazione)>();
            var barbiere = dati.TrovaBarbiere(r.Intero("id_barbiere"));
            var giorno = Array.FindIndex(Giorni, g => g.Contains(r["giorno"].ToUpperInvariant()));
            if (barbiere == null || giorno < 0)
            {
                return serie;
            }
            var frequenza = r.Intero("frequenza") > 0 ? r.Intero("frequenza") : 7;
            if (r.Data("inizio") is not DateTime inizio || r.Data("fine") is not DateTime fine)
            {
                return serie;
            }
            var prestazioni = FunzioniPrenotazione.Prestazioni(r);
            var durata = FunzioniPrenotazione.Durata(barbiere, prestazioni);
            var postazioni = FunzioniPrenotazione.Idonee(barbiere, prestazioni, r.Intero("id_postazione"));
            var data = inizio.AddDays((giorno - (int)inizio.DayOfWeek + 7) % 7);
            for (; data <= fine; data = data.AddDays(frequenza))
            {
                var dataOra = data.AddHours(r.Intero("ora")).AddMinutes(r.Intero("minuti"));
                var libera = FunzioniPrenotazione.Inizi(barbiere, data, durata, Archivio.Adesso).Contains(dataOra)
                    ? postazioni.FirstOrDefault(p => FunzioniPrenotazione.Libera(dati, barbiere, p.ID, dataOra, durata))
                    : null;
                serie.Add((dataOra, libera));
            }
            return serie;
        }

        // Books each date of the series that is free; answers the bookings made: [{ID, DataOra}].
        static object CreaPrenotazionePeriodica(Archivio dati, Richiesta r)
        {
            var create = new List<object>();
            var cliente = dati.TrovaCliente(r.Intero("id_cliente"));
            if (!dati.PuoPrenotare(cliente) || !cliente.AbilitatoPeriodiche || cliente.ID_Barbiere != r.Intero("id_barbiere"))
            {
                return create;
            }
            var barbiere = dati.TrovaBarbiere(cliente.ID_Barbiere);
            var prestazioni = FunzioniPrenotazione.Prestazioni(r);
            var serie = Archivio.NuovoID(dati.Prenotazioni, p => p.ID_PrenotazionePeriodica);
            foreach (var (dataOra, postazione) in Serie(dati, r).Where(d => d.Postazione != null))
            {
                var prenotazione = new Prenotazione
                {
                    ID = Archivio.NuovoID(dati.Prenotazioni, p => p.ID),
                    ID_Barbiere = barbiere.ID,
                    ID_Cliente = cliente.ID,
                    ID_Postazione = postazione.ID,
                    DataOra = dataOra,
                    DataOraFine = dataOra.AddMinutes(FunzioniPrenotazione.Durata(barbiere, prestazioni)),
                    Prestazioni = prestazioni,
                    Note = r["note"],
                    Tipo = "P",
                    Creatore = r["creatoda"] == "" ? "C" : r["creatoda"],
                    ID_PrenotazionePeriodica = serie
                };
                dati.Prenotazioni.Add(prenotazione);
                if (barbiere.NCrediti > 0)
                {
                    barbiere.NCreditiUtilizzati++;
                }
                create.Add(new { prenotazione.ID, DataOra = Archivio.ConOffset(dataOra) });
            }
            return create;
        }
    }
}
