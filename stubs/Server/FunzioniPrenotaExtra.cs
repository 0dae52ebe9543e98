// Stand-in for the shop's backend (Azure Functions): the booking extras (PrenotaQuando, PrenotaConferma, PopUpSeSiLibera):
// the shop's workstations, reminder text and rating settings, the shop's PayPal account, a booking marked paid, and the wait-list of
// customers who asked to be told by SMS when a busy slot frees up.
using System.Globalization;

namespace Server
{
    public static class FunzioniPrenotaExtra
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["LeggiBarbiereTestoAggiuntivoLocalNotification"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.TestoAggiuntivoLocalNotification ?? "";
            funzioni["LeggiRatingBarbiere"] = LeggiRatingBarbiere;
            funzioni["LeggiPayPalBusinessBarbiere"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id")) is Barbiere b && b.PayPal ? b.PayPalBusiness : "";
            funzioni["PrenotazionePagata"] = PrenotazionePagata;
            funzioni["ScriviDisponibilitaRichieste"] = ScriviDisponibilitaRichieste;
            funzioni["ListaPostazioni"] = (dati, r) => dati.TrovaBarbiere(r.Intero("id"))?.Postazioni.OrderBy(p => p.NProg).ToList() ?? new List<Postazione>();
        }

        // id = ID_Barbiere: "Rating|RatingIgiene|RatingRispettoAppuntamenti|RatingDisponibilitaCortesia|RatingAttenzioneEsigenzeCliente".
        static object LeggiRatingBarbiere(Archivio dati, Richiesta r)
        {
            var b = dati.TrovaBarbiere(r.Intero("id"));
            if (b == null)
            {
                return "";
            }
            return string.Join("|", new[] { b.Rating, b.RatingIgiene, b.RatingRispettoAppuntamenti, b.RatingDisponibilitaCortesia, b.RatingAttenzioneEsigenzeCliente }.Select(Archivio.Si));
        }

        // id = ID_Prenotazione, importo as the phone writes a decimal ("15,5" or "15.5"): the booking is paid.
        static object PrenotazionePagata(Archivio dati, Richiesta r)
        {
            var p = dati.Prenotazioni.FirstOrDefault(x => x.ID == r.Intero("id") && !x.Cancellata);
            if (p == null || !decimal.TryParse(r["importo"].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var importo))
            {
                return "KO";
            }
            p.Pagata = true;
            p.Importo = importo;
            return "OK";
        }

        // id_cliente, id_prestazione, id_disponibilita "id|id": the busy cells the customer would like.
        static object ScriviDisponibilitaRichieste(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id_cliente"));
            var celle = r["id_disponibilita"].Split('|').Select(s => int.TryParse(s, out var id) ? id : 0).Where(id => id > 0).ToList();
            if (cliente == null || celle.Count == 0)
            {
                return "";
            }
            dati.DisponibilitaRichieste.Add(new DisponibilitaRichiesta
            {
                ID = Archivio.NuovoID(dati.DisponibilitaRichieste, d => d.ID),
                ID_Cliente = cliente.ID,
                ID_Prestazione = r.Intero("id_prestazione"),
                ID_Disponibilita = celle,
                Creata = Archivio.Adesso
            });
            return "OK";
        }
    }

    public partial class Archivio
    {
        public List<DisponibilitaRichiesta> DisponibilitaRichieste { get; set; } = new List<DisponibilitaRichiesta>();

        // A booking was cancelled (call it once the booking is marked Cancellata): each customer who asked for a cell
        // of its workstation that overlaps it, is still to come and is now free for his service, and was not told
        // yet, gets the SMS that the slot is free again.
        public void AvvisaSeSiLibera(Prenotazione liberata)
        {
            var barbiere = TrovaBarbiere(liberata.ID_Barbiere);
            if (barbiere == null)
            {
                return;
            }
            foreach (var richiesta in DisponibilitaRichieste.Where(d => d.Avvisata == null))
            {
                var prestazione = barbiere.Prestazioni.FirstOrDefault(s => s.ID == richiesta.ID_Prestazione);
                var durata = prestazione?.NMinuti ?? barbiere.NMinutiFasciaOraria;
                var cella = richiesta.ID_Disponibilita.Select(FunzioniPrenotazione.Cella)
                    .FirstOrDefault(c => c.Postazione == liberata.ID_Postazione && c.Inizio > Adesso
                        && c.Inizio < liberata.DataOraFine && c.Inizio.AddMinutes(durata) > liberata.DataOra
                        && FunzioniPrenotazione.Libera(this, barbiere, c.Postazione, c.Inizio, durata));
                var neutro = TrovaCliente(richiesta.ID_Cliente) is Cliente cliente ? TrovaClienteNeutro(cliente.ID_ClienteNeutro) : null;
                if (cella.Postazione == 0 || neutro == null)
                {
                    continue;
                }
                Outbox.Invia("SMS", neutro.PrefissoNCellulare + neutro.NCellulare, $"{barbiere.Descrizione}: si è liberato l'orario delle {cella.Inizio:HH:mm} del {cella.Inizio:dd/MM/yyyy} ({prestazione?.Descrizione}). Prenota dall'app!");
                richiesta.Avvisata = Adesso;
            }
        }
    }

    // A wait-list request: the cells (workstation and start, FunzioniPrenotazione.Cella) the customer would like, and when he was told.
    public class DisponibilitaRichiesta
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Prestazione { get; set; }
        public List<int> ID_Disponibilita { get; set; } = new List<int>();
        public DateTime Creata { get; set; }
        public DateTime? Avvisata { get; set; }
    }
}
