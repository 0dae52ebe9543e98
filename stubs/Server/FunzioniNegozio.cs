// Stand-in for the shop's backend (Azure Functions): the shop's endpoints (articles, stock, shop settings for the cart,
// billing and shipping data, the order e-mail that stores the order as a document, the article suggested after a
// booking, the customer's orders and their rows).
using System.Text.Json;

namespace Server
{
    public static class FunzioniNegozio
    {
        public const int TipoOrdine = 28;

        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["ListaArticoli"] = (dati, r) => ArticoliInVendita(dati.TrovaBarbiere(r.Intero("id_barbiere"))).Select(InChiaro).ToList();
            funzioni["DisponibilitaArticoli"] = DisponibilitaArticoli;
            funzioni["LeggiBarbiereImpostazioni"] = LeggiBarbiereImpostazioni;
            funzioni["LeggiEcommerceBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.Ecommerce == true);
            funzioni["LeggiPayPalBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.PayPal == true);
            funzioni["LeggiRitiroInNegozioBarbiere"] = (dati, r) => Archivio.Si(dati.TrovaBarbiere(r.Intero("id"))?.RitiroInNegozio == true);
            funzioni["LeggiDatiFatturazioneCliente"] = LeggiDatiFatturazioneCliente;
            funzioni["ScriviDatiFatturazioneCliente"] = ScriviDatiFatturazioneCliente;
            funzioni["InvioEmailOrdine"] = InvioEmailOrdine;
            funzioni["SuggerisciArticoloDopoPrenotazione"] = SuggerisciArticoloDopoPrenotazione;
            funzioni["ListaDocumenti"] = ListaDocumenti;
            funzioni["LeggiRigheDocumento"] = (dati, r) => dati.Documenti.FirstOrDefault(d => d.ID == r.Intero("id"))?.Righe ?? new List<RigaDocumento>();
        }

        static IEnumerable<Articolo> ArticoliInVendita(Barbiere barbiere) =>
            barbiere == null ? Enumerable.Empty<Articolo>() : barbiere.Articoli.Where(a => a.Ecommerce).OrderBy(a => a.Descrizione);

        // The app's Articolo: Disponibilita is the stock.
        static object InChiaro(Articolo a) => new
        {
            a.ID, a.Descrizione, a.Colore, a.ID_Fornitore, a.ID_GruppoMerceologico, a.PrezzoVendita, a.InOfferta,
            a.PrezzoVenditaInOfferta, a.DescrizioneLunga, a.Immagine, a.Suggerimento, Disponibilita = a.Giacenza
        };

        // listaarticoli = ids "1|2": each with Disponibile = still sold online and in stock.
        static object DisponibilitaArticoli(Archivio dati, Richiesta r)
        {
            var articoli = ArticoliInVendita(dati.TrovaBarbiere(r.Intero("id_barbiere"))).ToList();
            return r["listaarticoli"].Split('|', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s, out var id) ? id : 0).Distinct()
                .Select(id => new { ID = id, Disponibile = articoli.Any(a => a.ID == id && a.Giacenza > 0) })
                .ToList();
        }

        // The shop's BarbiereImpostazioni as the cart reads them (shipping costs and the free-shipping threshold).
        static object LeggiBarbiereImpostazioni(Archivio dati, Richiesta r)
        {
            var b = dati.TrovaBarbiere(r.Intero("id"));
            if (b == null)
            {
                return null;
            }
            return new
            {
                b.ID, b.Descrizione, b.Indirizzo, b.CAP, b.Comune, b.Provincia, b.GUID, b.NMinutiFasciaOraria, b.NMinutiPreavviso,
                b.SceltaPostazione, b.Instagram, b.Facebook, b.NCellulare, b.SpeseTrasporto, b.NoSpeseTrasportoSuperato,
                b.AliquotaIVASpeseTrasporto, b.PayPal, b.RitiroInNegozio
            };
        }

        // id = ID_Cliente: the billing and shipping data of his account (empty strings when none).
        static object LeggiDatiFatturazioneCliente(Archivio dati, Richiesta r)
        {
            var cliente = dati.TrovaCliente(r.Intero("id"));
            return (cliente == null ? null : dati.TrovaClienteNeutro(cliente.ID_ClienteNeutro))?.Fatturazione ?? new Fatturazione();
        }

        // id = ID_ClienteNeutro: updates only the fields that the request holds.
        static object ScriviDatiFatturazioneCliente(Archivio dati, Richiesta r)
        {
            var neutro = dati.TrovaClienteNeutro(r.Intero("id"));
            if (neutro == null)
            {
                return "KO";
            }
            foreach (var campo in typeof(Fatturazione).GetProperties())
            {
                if (r.Ha(campo.Name))
                {
                    campo.SetValue(neutro.Fatturazione, r[campo.Name]);
                }
            }
            return "OK";
        }

        // nuovoordine = the app's NuovoOrdine as JSON: stored as an order document with its rows, the stock goes down,
        // the shop and the customer get the order e-mail.
        static object InvioEmailOrdine(Archivio dati, Richiesta r)
        {
            var ordine = JsonSerializer.Deserialize<NuovoOrdine>(r["nuovoordine"], Archivio.OpzioniJson);
            var barbiere = dati.TrovaBarbiere(ordine?.id_barbiere ?? 0);
            var righe = ordine?.ElencoRighe?.Where(riga => riga.Quantita > 0).ToList() ?? new List<RigaOrdine>();
            if (barbiere == null || ordine.cliente == null || righe.Count == 0)
            {
                return "KO";
            }
            var documento = new Documento
            {
                ID = Archivio.NuovoID(dati.Documenti, d => d.ID),
                ID_TipoDocumento = TipoOrdine,
                ID_Barbiere = barbiere.ID,
                ID_Cliente = ordine.cliente.ID,
                Data = Archivio.Adesso,
                TotaleDocumento = ordine.TotaleDocumento
            };
            foreach (var riga in righe)
            {
                var articolo = barbiere.Articoli.FirstOrDefault(a => a.ID == riga.ID_Articolo);
                if (articolo != null)
                {
                    articolo.Giacenza = Math.Max(0, articolo.Giacenza - riga.Quantita);
                }
                documento.Righe.Add(new RigaDocumento
                {
                    ID = documento.ID * 1000 + documento.Righe.Count + 1,
                    NProg = documento.Righe.Count + 1,
                    ID_Articolo = riga.ID_Articolo,
                    Descrizione = riga.Descrizione,
                    Quantita = riga.Quantita,
                    Prezzo = riga.Prezzo,
                    Importo = riga.Prezzo * riga.Quantita,
                    AliquotaIVA = articolo?.AliquotaIVA ?? 0,
                    Fotografia = articolo?.Immagine ?? ""
                });
            }
            dati.Documenti.Add(documento);

            var c = ordine.cliente;
            var consegna = c.RitiroInNegozio
                ? "ritiro in negozio"
                : $"spedizione a {c.Destinatario}, {c.DestinatarioIndirizzo}, {c.DestinatarioCAP} {c.DestinatarioComune} ({c.DestinatarioProvincia})";
            var testo = $"Ordine n. {documento.ID} di {$"{c.Cognome?.Trim()} {c.Nome}".Trim()} ({c.NCellulare}): "
                + string.Join("; ", documento.Righe.Select(riga => $"{riga.Quantita} x {riga.Descrizione} a {riga.Prezzo:0.00}"))
                + $"; articoli {ordine.TotaleArticoli:0.00}, spese di trasporto {ordine.SpeseTrasporto:0.00}, totale {ordine.TotaleDocumento:0.00}; {consegna}.";
            Outbox.Invia("e-mail", barbiere.Email, testo);
            if (!string.IsNullOrEmpty(c.email))
            {
                Outbox.Invia("e-mail", c.email, testo);
            }
            return "OK";
        }

        // listaprestazioni = booked service ids "1|2": the first article on sale online, in stock, that goes with one of them.
        static object SuggerisciArticoloDopoPrenotazione(Archivio dati, Richiesta r)
        {
            var prestazioni = r["listaprestazioni"].Split('|', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s, out var id) ? id : 0).ToList();
            var articolo = dati.Barbieri.SelectMany(ArticoliInVendita)
                .FirstOrDefault(a => a.Giacenza > 0 && a.Prestazioni.Any(prestazioni.Contains));
            return articolo == null ? "" : InChiaro(articolo);
        }

        // The customer's documents of one type between two dates (the app's DocumentoPerElenco), newest first.
        static object ListaDocumenti(Archivio dati, Richiesta r)
        {
            var inizio = r.Data("inizio") ?? DateTime.MinValue;
            var fine = r.Data("fine") ?? DateTime.MaxValue;
            return dati.Documenti
                .Where(d => d.ID_Cliente == r.Intero("id_cliente") && d.ID_TipoDocumento == r.Intero("id_tipodocumento") && d.Data >= inizio && d.Data <= fine)
                .OrderByDescending(d => d.Data)
                .Select(d => new
                {
                    d.ID, Data = d.Data, TipoDocumento = "Ordine", Cliente = dati.TrovaCliente(d.ID_Cliente)?.Descrizione ?? "",
                    ID_TipoDOcumento = d.ID_TipoDocumento, d.TotaleDocumento, Quantita = d.Righe.Sum(riga => riga.Quantita)
                })
                .ToList();
        }
    }

    // A document (an order: ID_TipoDocumento 28) with its rows.
    public class Documento
    {
        public int ID { get; set; }
        public int ID_TipoDocumento { get; set; }
        public int ID_Barbiere { get; set; }
        public int ID_Cliente { get; set; }
        public DateTime Data { get; set; }
        public decimal TotaleDocumento { get; set; }
        public List<RigaDocumento> Righe { get; set; } = new List<RigaDocumento>();
    }

    public class RigaDocumento
    {
        public int ID { get; set; }
        public int NProg { get; set; }
        public int ID_Articolo { get; set; }
        public string Descrizione { get; set; } = "";
        public int Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public int Sconto { get; set; }
        public decimal Importo { get; set; }
        public int AliquotaIVA { get; set; }
        public bool IsEvaso { get; set; }
        public string Fotografia { get; set; } = "";
    }

    // The order the app sends (NuovoOrdine, RigaCarrello, ClienteFatturazione).
    public class NuovoOrdine
    {
        public List<RigaOrdine> ElencoRighe { get; set; }
        public decimal TotaleArticoli { get; set; }
        public decimal SpeseTrasporto { get; set; }
        public decimal TotaleDocumento { get; set; }
        public ClienteOrdine cliente { get; set; }
        public int id_barbiere { get; set; }
    }

    public class RigaOrdine
    {
        public int ID_Articolo { get; set; }
        public string Descrizione { get; set; } = "";
        public int Quantita { get; set; }
        public decimal Prezzo { get; set; }
    }

    public class ClienteOrdine : Fatturazione
    {
        public int ID { get; set; }
        public bool RitiroInNegozio { get; set; }
        public string NCellulare { get; set; } = "";
    }
}
