// Stand-in for the shop's backend (Azure Functions): the booking of an appointment (PrenotaViewModel,
// PrenotaDataViewModel, PrenotaOraViewModel, PrenotaConfermaViewModel, LeggiInformazioniMancanti): the shop's
// booking settings, the workstations of a service, the free days and slots, the booking.
// Slots: for each open segment of the weekday, starts every NMinutiFasciaOraria minutes where the services'
// minutes still fit, from now + NMinutiPreavviso up to the horizon (GiorniPrenotabili), on a workstation that
// does every service and has no booking in that time. A cell (Disponibilita) is a workstation, a day and a start:
// its id says all three.
namespace Server
{
    public static class FunzioniPrenotazione
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["LeggiMultiSelezioneBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.MultiSelezione == true);
            funzioni["LeggiBarbiereSceltaPostazione"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.SceltaPostazione == true);
            funzioni["LeggiSceltaPostazioneConFotoBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.SceltaPostazioneConFoto == true);
            funzioni["LeggiFEBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.FE == true);
            funzioni["LeggiOrdinePrenotazioneBarbiere"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.OrdinePrenotazione ?? "";
            funzioni["LeggiBarbiereTimerPrenotazione"] = (dati, r) => (dati.TrovaBarbiere(r.Intero("id"))?.TimerPrenotazione ?? 0).ToString();
            funzioni["LeggiUltimaDisponibilita"] = LeggiUltimaDisponibilita;
            funzioni["ListaPostazioniPerPrestazione"] = ListaPostazioniPerPrestazione;
            funzioni["ChiediDateDisponibili"] = ChiediDateDisponibili;
            funzioni["ContaDisponibilita"] = ContaDisponibilita;
            funzioni["ChiediFascieDisponibili"] = ChiediFascieDisponibili;
            funzioni["CreaPrenotazione"] = CreaPrenotazione;
            funzioni["CreaPrenotazionePacchetto"] = CreaPrenotazionePacchetto;
        }

        static readonly DateTime Origine = new DateTime(2020, 1, 1);

        public static int IDCella(int id_postazione, DateTime inizio) =>
            (int)(inizio.Date - Origine).TotalDays * 100000 + id_postazione * 1440 + (int)inizio.TimeOfDay.TotalMinutes;

        public static (int Postazione, DateTime Inizio) Cella(int id) =>
            (id % 100000 / 1440, Origine.AddDays(id / 100000).AddMinutes(id % 100000 % 1440));

        static DateTime Orizzonte(Barbiere barbiere) => Archivio.Adesso.Date.AddDays(barbiere.GiorniPrenotabili);

        // yyyy|M|d: the last bookable day.
        static object LeggiUltimaDisponibilita(Archivio dati, Richiesta r)
        {
            var barbiere = dati.TrovaBarbiere(r.Intero("id"));
            return barbiere == null ? "1|1|1" : Orizzonte(barbiere).ToString("yyyy|M|d");
        }

        // The services of a request: prestazioni "id|id" or id_prestazione.
        internal static List<int> Prestazioni(Richiesta r) =>
            (r.Ha("prestazioni") ? r["prestazioni"] : r["id_prestazione"]).Split('|').Select(s => int.TryParse(s, out var id) ? id : 0).Where(id => id != 0).ToList();

        // A negative id in a package's rows is a pause of that many minutes.
        internal static int Durata(Barbiere barbiere, List<int> prestazioni) =>
            prestazioni.Sum(id => id < 0 ? -id : barbiere.Prestazioni.FirstOrDefault(p => p.ID == id)?.NMinuti ?? 0);

        // The workstations (by NProg) that do every service, only id_postazione when given.
        internal static List<Postazione> Idonee(Barbiere barbiere, List<int> prestazioni, int id_postazione) =>
            barbiere.Postazioni.OrderBy(p => p.NProg)
                .Where(p => (id_postazione == 0 || p.ID == id_postazione) && prestazioni.All(id => id < 0 || FunzioniListino.Postazioni(barbiere, id).Contains(p.ID)))
                .ToList();

        public static bool Libera(Archivio dati, Barbiere barbiere, int id_postazione, DateTime inizio, int durata) =>
            !dati.Prenotazioni.Any(p => !p.Cancellata && p.ID_Barbiere == barbiere.ID && p.ID_Postazione == id_postazione
                && p.DataOra < inizio.AddMinutes(durata) && p.DataOraFine > inizio);

        // The starts of a day where durata minutes fit in an open segment, from now + notice up to the horizon.
        internal static IEnumerable<DateTime> Inizi(Barbiere barbiere, DateTime giorno, int durata, DateTime adesso)
        {
            var passo = barbiere.NMinutiFasciaOraria;
            if (durata <= 0 || passo <= 0 || giorno.Date > Orizzonte(barbiere))
            {
                yield break;
            }
            foreach (var (da, a) in barbiere.Orari.Fasce(giorno.DayOfWeek))
            {
                for (var t = da; t.Add(TimeSpan.FromMinutes(Math.Max(durata, passo))) <= a; t = t.Add(TimeSpan.FromMinutes(passo)))
                {
                    if (giorno.Date + t >= adesso.AddMinutes(barbiere.NMinutiPreavviso))
                    {
                        yield return giorno.Date + t;
                    }
                }
            }
        }

        // The app's FasciaConNPostazioni: free (or, with occupate, busy) slots with the cells of their workstations.
        public class Fascia
        {
            public List<int> ID_Disponibilita { get; set; } = new List<int>();
            public string Descrizione { get; set; } = "";
            public TimeSpan Inizio { get; set; }
            public TimeSpan Fine { get; set; }
            public bool InizioMezzaFascia { get; set; }
        }

        static List<Fascia> Fasce(Archivio dati, Barbiere barbiere, List<int> prestazioni, int id_postazione, DateTime giorno, DateTime adesso, bool occupate = false)
        {
            var durata = Durata(barbiere, prestazioni);
            var postazioni = Idonee(barbiere, prestazioni, id_postazione);
            var fasce = new List<Fascia>();
            foreach (var inizio in Inizi(barbiere, giorno, durata, adesso))
            {
                var libere = postazioni.Where(p => Libera(dati, barbiere, p.ID, inizio, durata)).ToList();
                var scelte = !occupate ? libere : libere.Count == 0 ? postazioni : new List<Postazione>();
                if (scelte.Count > 0)
                {
                    fasce.Add(new Fascia
                    {
                        ID_Disponibilita = scelte.Select(p => IDCella(p.ID, inizio)).ToList(),
                        Descrizione = inizio.ToString("HH:mm"),
                        Inizio = inizio.TimeOfDay,
                        Fine = inizio.TimeOfDay.Add(TimeSpan.FromMinutes(durata))
                    });
                }
            }
            return fasce;
        }

        // The phone's now from its keys (giornoattuale... or momentoattuale y|M|d|H|m), else the server's.
        static DateTime Adesso(Richiesta r)
        {
            var v = r.Ha("momentoattuale")
                ? r["momentoattuale"].Split('|').Select(s => int.TryParse(s, out var n) ? n : 0).ToArray()
                : new[] { r.Intero("annoattuale"), r.Intero("meseattuale"), r.Intero("giornoattuale"), r.Intero("oreattuale"), r.Intero("minutiattuale") };
            try
            {
                return new DateTime(v[0], v[1], v[2], v[3], v[4], 0);
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
            {
                return Archivio.Adesso;
            }
        }

        static Barbiere BarbiereDelCliente(Archivio dati, Richiesta r) =>
            dati.TrovaBarbiere(dati.TrovaCliente(r.Intero("id_cliente"))?.ID_Barbiere ?? 0);

        // prestazioni "id|id" (the workstations that do all of them) or id_prestazione: the app's PostazionePrestazione.
        static object ListaPostazioniPerPrestazione(Archivio dati, Richiesta r)
        {
            var prestazioni = Prestazioni(r);
            var barbiere = dati.Barbieri.FirstOrDefault(b => prestazioni.Count > 0 && b.Prestazioni.Any(p => p.ID == prestazioni[0]));
            if (barbiere == null)
            {
                return new List<object>();
            }
            var prestazione = barbiere.Prestazioni.FirstOrDefault(p => p.ID == prestazioni[0]);
            return Idonee(barbiere, prestazioni, 0).Select((p, i) => new
            {
                ID = i + 1,
                ID_Postazione = p.ID,
                ID_Prestazione = prestazione?.ID ?? 0,
                Attivo = true,
                Postazione = p.Descrizione,
                Prestazione = prestazione?.Descrizione ?? "",
                p.Colore,
                p.Descrizione
            }).ToList();
        }

        // [FirstDate|yyyy|MM|dd] (the first free day after the day after tomorrow, first in the body),
        // [Today] [Tomorrow] [DayAfterTomorrow] when they have a free slot, [Suggested|<the first of them>], [LastDate|d|M|yyyy].
        static object ChiediDateDisponibili(Archivio dati, Richiesta r)
        {
            var barbiere = BarbiereDelCliente(dati, r);
            if (barbiere == null)
            {
                return "Ci sono stati dei problemi";
            }
            var adesso = Adesso(r);
            var prestazioni = Prestazioni(r);
            bool Libero(DateTime giorno) => Fasce(dati, barbiere, prestazioni, r.Intero("id_postazione"), giorno, adesso).Count > 0;
            var oggi = adesso.Date;
            var risposta = "";
            for (var giorno = oggi.AddDays(3); giorno <= Orizzonte(barbiere); giorno = giorno.AddDays(1))
            {
                if (Libero(giorno))
                {
                    risposta = $"[FirstDate|{giorno:yyyy|MM|dd}]";
                    break;
                }
            }
            var nomi = new[] { "Today", "Tomorrow", "DayAfterTomorrow" };
            var liberi = nomi.Where((nome, i) => Libero(oggi.AddDays(i))).ToList();
            risposta += string.Concat(liberi.Select(nome => "[" + nome + "]"));
            if (liberi.Count > 0)
            {
                risposta += "[Suggested|" + liberi[0] + "]";
            }
            return risposta + $"[LastDate|{Orizzonte(barbiere):d|M|yyyy}]";
        }

        // id = the shop, a day: how many of its cells are still free.
        static object ContaDisponibilita(Archivio dati, Richiesta r)
        {
            var barbiere = dati.TrovaBarbiere(r.Intero("id"));
            if (r.Data("inizio") is not DateTime giorno || barbiere == null)
            {
                return "0";
            }
            var passo = barbiere.NMinutiFasciaOraria;
            return Inizi(barbiere, giorno, passo, Archivio.Adesso)
                .Sum(inizio => barbiere.Postazioni.Count(p => Libera(dati, barbiere, p.ID, inizio, passo))).ToString();
        }

        // The free slots of the chosen day (busy ones with occupate = X); none free: the app's "NESSUN ORARIO DISPONIBILE".
        static object ChiediFascieDisponibili(Archivio dati, Richiesta r)
        {
            var barbiere = BarbiereDelCliente(dati, r);
            if (r.Data("", "scelto") is not DateTime giorno)
            {
                return "Ci sono stati dei problemi: data NON VALIDA";
            }
            if (barbiere == null)
            {
                return "Ci sono stati dei problemi: cliente NON VALIDO";
            }
            var occupate = r["occupate"] == "X";
            var fasce = Fasce(dati, barbiere, Prestazioni(r), r.Intero("id_postazione"), giorno, Adesso(r), occupate);
            if (fasce.Count == 0 && !occupate)
            {
                fasce.Add(new Fascia { Descrizione = "NESSUN ORARIO DISPONIBILE" });
            }
            return fasce;
        }

        // The first cell of id_disponibilita (in order) whose workstation is still free for the services' minutes:
        // OK|<id of the booking>. None: GiaPresente (taken meanwhile).
        static object CreaPrenotazione(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id_cliente"));
            if (!dati.PuoPrenotare(cliente))
            {
                return "Prenotazione NON consentita";
            }
            var barbiere = dati.TrovaBarbiere(cliente.ID_Barbiere);
            var prestazioni = Prestazioni(r);
            var durata = Durata(barbiere, prestazioni);
            var idonee = Idonee(barbiere, prestazioni, 0);
            foreach (var id in r["id_disponibilita"].Split('|').Select(s => int.TryParse(s, out var n) ? n : 0).Where(n => n > 0))
            {
                var (postazione, inizio) = Cella(id);
                if (r["InizioMezzaFascia"] == "1")
                {
                    inizio = inizio.AddMinutes(barbiere.NMinutiFasciaOraria / 2);
                }
                var aperto = barbiere.Orari.Fasce(inizio.DayOfWeek).Any(f => f.Inizio <= inizio.TimeOfDay && inizio.TimeOfDay.Add(TimeSpan.FromMinutes(durata)) <= f.Fine);
                if (durata <= 0 || !aperto || inizio < Archivio.Adesso || inizio.Date > Orizzonte(barbiere)
                    || !idonee.Any(p => p.ID == postazione) || !Libera(dati, barbiere, postazione, inizio, durata))
                {
                    continue;
                }
                var prenotazione = new Prenotazione
                {
                    ID = Archivio.NuovoID(dati.Prenotazioni, p => p.ID),
                    ID_Barbiere = barbiere.ID,
                    ID_Cliente = cliente.ID,
                    ID_Postazione = postazione,
                    DataOra = inizio,
                    DataOraFine = inizio.AddMinutes(durata),
                    Prestazioni = prestazioni.Where(id => id > 0).ToList(),
                    Note = r["note"],
                    Tipo = r["tipo"] == "" ? "S" : r["tipo"],
                    Creatore = r["creatore"] == "" ? "C" : r["creatore"],
                    InizioMezzaFascia = r["InizioMezzaFascia"] == "1",
                    ID_PrenotazionePacchetto = r.Intero("id_prenotazionepacchetto")
                };
                dati.Prenotazioni.Add(prenotazione);
                if (barbiere.NCrediti > 0)
                {
                    barbiere.NCreditiUtilizzati++;
                }
                return "OK|" + prenotazione.ID;
            }
            return "GiaPresente";
        }

        // The header of a package's bookings: OK|<its id>.
        static object CreaPrenotazionePacchetto(Archivio dati, Richiesta r)
        {
            var pacchetto = new PrenotazionePacchetto
            {
                ID = Archivio.NuovoID(dati.PrenotazioniPacchetto, p => p.ID),
                ID_PrestazionePacchetto = r.Intero("id_prestazionepacchetto"),
                Creata = Archivio.Adesso
            };
            dati.PrenotazioniPacchetto.Add(pacchetto);
            return "OK|" + pacchetto.ID;
        }
    }
}
