// Stand-in for the shop's backend (Azure Functions): the catalogue the price list and the booking read
// (ListinoPrestazioniViewModel, PrenotaViewModel, LeggiInformazioniMancanti): services and their groups.
namespace Server
{
    public static class FunzioniListino
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["ListaPrestazioni"] = ListaPrestazioni;
            funzioni["ListaGruppiPrestazioni"] = ListaGruppiPrestazioni;
        }

        // Three shapes: {id_barbiere, id_cliente} the price list; {id_cliente, soloprenotabili, conrighe, [conpostazioni]}
        // the booking (the shop is the customer's); {id, id_barbiere, ancheusointerno, [conpostazioni]} one service.
        // Internal-use services only with ancheusointerno; soloprenotabili drops the ones not bookable.
        // Numero / DataUltimaPrenotazione: how many times and when last the customer booked the service.
        static object ListaPrestazioni(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id_cliente"));
            var barbiere = dati.TrovaBarbiere(r.Ha("id_barbiere") ? r.Intero("id_barbiere") : cliente?.ID_Barbiere ?? 0);
            if (barbiere == null)
            {
                return new List<object>();
            }
            var prenotazioni = cliente == null || cliente.ID_Barbiere != barbiere.ID ? new List<Prenotazione>() : dati.PrenotazioniDi(cliente.ID).ToList();
            var elenco = barbiere.Prestazioni.Where(p => !r.Ha("id") || p.ID == r.Intero("id"));
            if (r["ancheusointerno"] != "1")
            {
                elenco = elenco.Where(p => !p.UsoInterno);
            }
            if (r["soloprenotabili"] == "1")
            {
                elenco = elenco.Where(p => !p.NonPrenotabile);
            }
            return elenco.OrderBy(p => p.NProg).ThenBy(p => p.Descrizione).Select(p =>
            {
                var sue = prenotazioni.Where(s => s.Prestazioni.Contains(p.ID)).ToList();
                return new
                {
                    p.ID,
                    p.Descrizione,
                    p.Prezzo,
                    p.NMinuti,
                    p.Colore,
                    p.Immagine,
                    p.ID_Immagine,
                    p.DescrizioneLunga,
                    p.NProg,
                    DataUltimaPrenotazione = sue.Count == 0 ? DateTimeOffset.MinValue : Archivio.ConOffset(sue.Max(s => s.DataOra)),
                    Numero = sue.Count,
                    p.PrezzoMax,
                    p.NonPrenotabile,
                    p.ID_GruppoPrestazione,
                    Gruppo = barbiere.GruppiPrestazioni.FirstOrDefault(g => g.ID == p.ID_GruppoPrestazione)?.Descrizione ?? "",
                    p.ConFoto,
                    Postazioni = r["conpostazioni"] == "1" ? Postazioni(barbiere, p.ID) : null,
                    p.Pacchetto,
                    Righe = r["conrighe"] == "1" ? p.Righe : null,
                    p.ChiediPerOgniRigaPostazione,
                    p.Caparra
                };
            }).ToList();
        }

        // The workstations enabled for a service; with no link rows at all, every workstation.
        public static List<int> Postazioni(Barbiere barbiere, int id_prestazione)
        {
            if (barbiere.PostazioniPrestazioni.Count == 0)
            {
                return barbiere.Postazioni.OrderBy(s => s.NProg).Select(s => s.ID).ToList();
            }
            return barbiere.PostazioniPrestazioni.Where(pp => pp.ID_Prestazione == id_prestazione && pp.Attivo).Select(pp => pp.ID_Postazione).ToList();
        }

        static object ListaGruppiPrestazioni(Archivio dati, Richiesta r)
        {
            var barbiere = dati.TrovaBarbiere(r.Intero("id_barbiere"));
            return barbiere == null ? new List<GruppoPrestazione>() : barbiere.GruppiPrestazioni.OrderBy(g => g.NProg).ToList();
        }
    }
}
