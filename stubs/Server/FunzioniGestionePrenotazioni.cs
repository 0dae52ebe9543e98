// Stand-in for the shop's backend (Azure Functions): the customer's bookings (GestionePrenotazioni, the ChatBot's
// before/after diff), their cancellation (which tells the wait-list), the rating of a past booking (RatingPrenotazione),
// and the shop's chat page.
namespace Server
{
    public static class FunzioniGestionePrenotazioni
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["ListaPrenotazioni"] = ListaPrenotazioni;
            funzioni["CancellaPrenotazione"] = CancellaPrenotazione;
            funzioni["ScriviRating"] = ScriviRating;
        }

        // id_cliente, inizio*/fine* (day, month, year): his bookings of those days, by start.
        static object ListaPrenotazioni(Archivio dati, Richiesta r)
        {
            var inizio = r.Data("inizio") ?? Archivio.Adesso.Date;
            var fine = (r.Data("fine") ?? Archivio.Adesso.Date).AddDays(1);
            return dati.PrenotazioniDi(r.Intero("id_cliente"))
                .Where(p => p.DataOra >= inizio && p.DataOra < fine)
                .Select(dati.InChiaro)
                .ToList();
        }

        // id = ID_Prenotazione: "OK" once cancelled (its slot is free again); a locked booking stays.
        static object CancellaPrenotazione(Archivio dati, Richiesta r)
        {
            var prenotazione = dati.Prenotazioni.FirstOrDefault(p => p.ID == r.Intero("id") && !p.Cancellata);
            if (prenotazione == null)
            {
                return "NON TROVATA";
            }
            if (dati.InChiaro(prenotazione).Locked)
            {
                return "BLOCCATA";
            }
            prenotazione.Cancellata = true;
            dati.AvvisaSeSiLibera(prenotazione);
            return "OK";
        }

        // id = ID_Prenotazione and the four ratings (-1 = the customer declined): stored, the booking counts as rated.
        static object ScriviRating(Archivio dati, Richiesta r)
        {
            var prenotazione = dati.Prenotazioni.FirstOrDefault(p => p.ID == r.Intero("id") && !p.Cancellata);
            if (prenotazione == null)
            {
                return "Prenotazione non trovata";
            }
            prenotazione.RatingIgiene = r.Intero("ratingbarbiereigiene");
            prenotazione.RatingRispettoAppuntamenti = r.Intero("ratingbarbiererispettoappuntamenti");
            prenotazione.RatingDisponibilitaCortesia = r.Intero("ratingbarbieredisponibilitacortesia");
            prenotazione.RatingAttenzioneEsigenzeCliente = r.Intero("ratingbarbiereattenzioneesigenzecliente");
            prenotazione.ConRating = true;
            return "OK";
        }

        // The shop's chat page (an outside service): here a plain page with the shop's name, no chat logic.
        public static string PaginaChat(Archivio dati, int id_barbiere)
        {
            var nome = System.Net.WebUtility.HtmlEncode(dati.TrovaBarbiere(id_barbiere)?.Descrizione ?? "");
            return $"<html><body><h3>Chat {nome}</h3><p>Scrivi qui per prenotare.</p></body></html>";
        }
    }
}
