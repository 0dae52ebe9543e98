// Stand-in for the shop's backend (Azure Functions) database: the data in memory, seeded from dati.json.
// Times are the shop's wall-clock times (this machine's local time); JSON answers carry its offset.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Server
{
    public partial class Archivio
    {
        public List<Barbiere> Barbieri { get; set; } = new List<Barbiere>();
        public List<ClienteNeutro> ClientiNeutri { get; set; } = new List<ClienteNeutro>();
        public List<Cliente> Clienti { get; set; } = new List<Cliente>();
        public List<Prenotazione> Prenotazioni { get; set; } = new List<Prenotazione>();
        public List<Suggerimento> Suggerimenti { get; set; } = new List<Suggerimento>();
        public List<PrenotazionePacchetto> PrenotazioniPacchetto { get; set; } = new List<PrenotazionePacchetto>();
        public List<Documento> Documenti { get; set; } = new List<Documento>();

        // Exact C# names both ways (no camelCase); è, à stay readable.
        public static readonly JsonSerializerOptions OpzioniJson = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static Archivio Carica(string percorso)
        {
            return JsonSerializer.Deserialize<Archivio>(File.ReadAllText(percorso), OpzioniJson);
        }

        public static DateTime Adesso => DateTime.Now;

        public static DateTimeOffset ConOffset(DateTime momento)
        {
            momento = DateTime.SpecifyKind(momento, DateTimeKind.Unspecified);
            return new DateTimeOffset(momento, TimeZoneInfo.Local.GetUtcOffset(momento));
        }

        public static int NuovoID<T>(IEnumerable<T> elenco, Func<T, int> id) => elenco.Select(id).DefaultIfEmpty(0).Max() + 1;

        // Answer of the BOOL endpoints: "True"/"False" (read both by bool.TryParse and by the "0/1/true/false" pattern).
        public static string Si(bool valore) => valore ? "True" : "False";

        public Barbiere TrovaBarbiere(int id) => Barbieri.FirstOrDefault(b => b.ID == id);

        public Cliente TrovaCliente(int id) => Clienti.FirstOrDefault(c => c.ID == id);

        public ClienteNeutro TrovaClienteNeutro(int id) => ClientiNeutri.FirstOrDefault(n => n.ID == id);

        public ClienteNeutro TrovaClienteNeutro(string prefisso, string ncellulare) =>
            ClientiNeutri.FirstOrDefault(n => n.PrefissoNCellulare == prefisso && n.NCellulare == ncellulare);

        public Cliente TrovaCliente(int id_clienteneutro, int id_barbiere) =>
            Clienti.FirstOrDefault(c => c.ID_ClienteNeutro == id_clienteneutro && c.ID_Barbiere == id_barbiere);

        // The bookings of a customer that still count (not cancelled), by start.
        public IEnumerable<Prenotazione> PrenotazioniDi(int id_cliente) =>
            Prenotazioni.Where(p => p.ID_Cliente == id_cliente && !p.Cancellata).OrderBy(p => p.DataOra);

        // The messages of the customer's shop meant for all its customers or for him.
        public IEnumerable<Messaggio> MessaggiDi(int id_cliente)
        {
            var cliente = TrovaCliente(id_cliente);
            var barbiere = cliente == null ? null : TrovaBarbiere(cliente.ID_Barbiere);
            return barbiere == null ? Enumerable.Empty<Messaggio>() : barbiere.Messaggi.Where(m => m.ID_Cliente == 0 || m.ID_Cliente == cliente.ID);
        }

        // May the customer book? Customer known and not blocked, within his own limit and the shop's credits.
        public bool PuoPrenotare(Cliente cliente)
        {
            if (cliente == null || cliente.Bloccato)
            {
                return false;
            }
            var barbiere = TrovaBarbiere(cliente.ID_Barbiere);
            if (barbiere == null)
            {
                return false;
            }
            if (cliente.MaxPrenotazioni > 0 && PrenotazioniDi(cliente.ID).Count(p => p.DataOra >= Adesso) >= cliente.MaxPrenotazioni)
            {
                return false;
            }
            return barbiere.NCrediti == 0 || barbiere.NCreditiUtilizzati < barbiere.NCrediti;
        }

        // A booking as the app reads it (PrenotazioneInChiaro).
        public PrenotazioneInChiaro InChiaro(Prenotazione p)
        {
            var barbiere = TrovaBarbiere(p.ID_Barbiere);
            var cliente = TrovaCliente(p.ID_Cliente);
            var postazione = barbiere?.Postazioni.FirstOrDefault(s => s.ID == p.ID_Postazione);
            var prestazioni = p.Prestazioni
                .Select(id => barbiere?.Prestazioni.FirstOrDefault(s => s.ID == id))
                .Where(s => s != null)
                .ToList();
            var descrizione = string.Join(", ", prestazioni.Select(s => s.Descrizione));
            var preavviso = barbiere?.NMinutiPreavviso ?? 0;
            return new PrenotazioneInChiaro
            {
                ID = p.ID,
                DataOra = ConOffset(p.DataOra),
                DataOraFine = ConOffset(p.DataOraFine),
                NPostazione = postazione?.NProg ?? 0,
                Postazione = postazione?.Descrizione ?? "",
                Cliente = cliente?.Descrizione ?? "",
                ID_Cliente = p.ID_Cliente,
                Foto = cliente?.Foto ?? "",
                Prestazione = descrizione,
                DescrizionePrestazioni = descrizione,
                Colore = prestazioni.FirstOrDefault()?.Colore ?? "",
                Immagine = prestazioni.FirstOrDefault()?.Immagine ?? "",
                Prestazioni = prestazioni.Select(s => new PrestazioneSemplice { Descrizione = s.Descrizione, Colore = s.Colore, Immagine = s.Immagine }).ToList(),
                Note = p.Note ?? "",
                Assente = p.Assente,
                Locked = p.Locked || p.Pagata || p.DataOra <= Adesso.AddMinutes(preavviso)
            };
        }
    }

    // The shop: its data, settings and catalogue.
    public class Barbiere
    {
        public int ID { get; set; }
        public string GUID { get; set; } = "";
        public string Descrizione { get; set; } = "";
        public string Indirizzo { get; set; } = "";
        public string CAP { get; set; } = "";
        public string Comune { get; set; } = "";
        public string Provincia { get; set; } = "";
        public decimal Latitudine { get; set; }
        public decimal Longitudine { get; set; }
        public string NCellulare { get; set; } = "";
        public string Email { get; set; } = "";

        public bool Ecommerce { get; set; }
        public bool FE { get; set; }
        public bool PayPal { get; set; }
        public string PayPalBusiness { get; set; } = "";
        public bool RitiroInNegozio { get; set; }
        public bool MultiSelezione { get; set; }
        public bool SceltaPostazione { get; set; }
        public bool SceltaPostazioneConFoto { get; set; }
        public bool ConGalleriaFoto { get; set; }
        public bool AppPersonalizzata { get; set; }
        public string OrdinePrenotazione { get; set; } = "";
        public int NMinutiFasciaOraria { get; set; } = 30;
        public int NMinutiPreavviso { get; set; }
        public int TimerPrenotazione { get; set; }
        public int GiorniPrenotabili { get; set; } = 60;
        public string TestoAggiuntivoLocalNotification { get; set; } = "";
        public string MessaggioClienti { get; set; } = "";
        public string Instagram { get; set; } = "";
        public string Facebook { get; set; } = "";
        public bool Rating { get; set; }
        public bool RatingIgiene { get; set; }
        public bool RatingRispettoAppuntamenti { get; set; }
        public bool RatingDisponibilitaCortesia { get; set; }
        public bool RatingAttenzioneEsigenzeCliente { get; set; }
        public bool BuonCompleanno { get; set; }
        public string BuonCompleannoTesto { get; set; } = "";
        public decimal SpeseTrasporto { get; set; }
        public decimal NoSpeseTrasportoSuperato { get; set; }
        public int AliquotaIVASpeseTrasporto { get; set; }
        public int NCrediti { get; set; }
        public int NCreditiUtilizzati { get; set; }
        public string Bacheca { get; set; } = "";

        public int MinVersionIos { get; set; }
        public int MinVersionAndroid { get; set; }
        public string StoreAndroid { get; set; } = "";
        public string StoreIos { get; set; } = "";
        public string BundleId { get; set; } = "";

        public Orari Orari { get; set; } = new Orari();
        public List<GruppoPrestazione> GruppiPrestazioni { get; set; } = new List<GruppoPrestazione>();
        public List<Prestazione> Prestazioni { get; set; } = new List<Prestazione>();
        public List<Postazione> Postazioni { get; set; } = new List<Postazione>();
        public List<PostazionePrestazione> PostazioniPrestazioni { get; set; } = new List<PostazionePrestazione>();
        public List<Articolo> Articoli { get; set; } = new List<Articolo>();
        public List<PosizioneBarraCliente> PosizioniBarra { get; set; } = new List<PosizioneBarraCliente>();
        public List<Messaggio> Messaggi { get; set; } = new List<Messaggio>();
    }

    // Opening hours, in the app's BarbiereOrari shape: "HH:mm", "00:00" = closed.
    public class Orari
    {
        public int ID { get; set; }
        public string LunMattinaInizio { get; set; } = "00:00";
        public string LunMattinaFine { get; set; } = "00:00";
        public string LunPomeriggioInizio { get; set; } = "00:00";
        public string LunPomeriggioFine { get; set; } = "00:00";
        public string MarMattinaInizio { get; set; } = "00:00";
        public string MarMattinaFine { get; set; } = "00:00";
        public string MarPomeriggioInizio { get; set; } = "00:00";
        public string MarPomeriggioFine { get; set; } = "00:00";
        public string MerMattinaInizio { get; set; } = "00:00";
        public string MerMattinaFine { get; set; } = "00:00";
        public string MerPomeriggioInizio { get; set; } = "00:00";
        public string MerPomeriggioFine { get; set; } = "00:00";
        public string GioMattinaInizio { get; set; } = "00:00";
        public string GioMattinaFine { get; set; } = "00:00";
        public string GioPomeriggioInizio { get; set; } = "00:00";
        public string GioPomeriggioFine { get; set; } = "00:00";
        public string VenMattinaInizio { get; set; } = "00:00";
        public string VenMattinaFine { get; set; } = "00:00";
        public string VenPomeriggioInizio { get; set; } = "00:00";
        public string VenPomeriggioFine { get; set; } = "00:00";
        public string SabMattinaInizio { get; set; } = "00:00";
        public string SabMattinaFine { get; set; } = "00:00";
        public string SabPomeriggioInizio { get; set; } = "00:00";
        public string SabPomeriggioFine { get; set; } = "00:00";
        public string DomMattinaInizio { get; set; } = "00:00";
        public string DomMattinaFine { get; set; } = "00:00";
        public string DomPomeriggioInizio { get; set; } = "00:00";
        public string DomPomeriggioFine { get; set; } = "00:00";
        public bool OrarioUnico { get; set; }

        // The open segments [inizio, fine) of a weekday: morning and afternoon, "00:00" = closed.
        public List<(TimeSpan Inizio, TimeSpan Fine)> Fasce(DayOfWeek giorno)
        {
            var nome = new[] { "Dom", "Lun", "Mar", "Mer", "Gio", "Ven", "Sab" }[(int)giorno];
            string Leggi(string parte) => (string)GetType().GetProperty(nome + parte).GetValue(this);
            var fasce = new List<(TimeSpan, TimeSpan)>();
            foreach (var (inizio, fine) in new[] { ("MattinaInizio", "MattinaFine"), ("PomeriggioInizio", "PomeriggioFine") })
            {
                var da = TimeSpan.Parse(Leggi(inizio));
                var a = TimeSpan.Parse(Leggi(fine));
                if (a > da)
                {
                    fasce.Add((da, a));
                }
            }
            return fasce;
        }
    }

    public class GruppoPrestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; } = "";
        public int NProg { get; set; }
    }

    // A service. A package has Pacchetto = true and Righe: ids of its services, negative = pause minutes.
    public class Prestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; } = "";
        public string DescrizioneLunga { get; set; } = "";
        public decimal Prezzo { get; set; }
        public decimal PrezzoMax { get; set; }
        public decimal Caparra { get; set; }
        public int NMinuti { get; set; }
        public string Colore { get; set; } = "";
        public string Immagine { get; set; } = "";
        public int ID_Immagine { get; set; }
        public int NProg { get; set; }
        public bool NonPrenotabile { get; set; }
        public bool UsoInterno { get; set; }
        public int ID_GruppoPrestazione { get; set; }
        public bool ConFoto { get; set; }
        public bool Pacchetto { get; set; }
        public List<int> Righe { get; set; } = new List<int>();
        public bool ChiediPerOgniRigaPostazione { get; set; }
    }

    // A workstation (chair, operator).
    public class Postazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; } = "";
        public string Colore { get; set; } = "FFFFFF";
        public string Orario { get; set; } = "";
        public int NProg { get; set; }
        public bool NonVisualizzareInAgenda { get; set; }
    }

    // Which workstation does which service (none at all = every workstation does every service).
    public class PostazionePrestazione
    {
        public int ID { get; set; }
        public int ID_Postazione { get; set; }
        public int ID_Prestazione { get; set; }
        public bool Attivo { get; set; } = true;
    }

    public class Articolo
    {
        public int ID { get; set; }
        public string Descrizione { get; set; } = "";
        public string DescrizioneLunga { get; set; } = "";
        public string Colore { get; set; } = "";
        public int ID_Fornitore { get; set; }
        public int ID_GruppoMerceologico { get; set; }
        public decimal PrezzoVendita { get; set; }
        public bool InOfferta { get; set; }
        public decimal PrezzoVenditaInOfferta { get; set; }
        public string Immagine { get; set; } = "";
        public string Suggerimento { get; set; } = "";
        public int AliquotaIVA { get; set; }
        public int Giacenza { get; set; }
        public bool Ecommerce { get; set; }
        public List<int> Prestazioni { get; set; } = new List<int>();
    }

    // An entry of the home page: 0-3 bottom bar, 4+ drawer menu. Immagine = svg file of Evdevio.Resources.
    public class PosizioneBarraCliente
    {
        public int ID { get; set; }
        public int NPosizione { get; set; }
        public string Azione { get; set; } = "";
        public string Immagine { get; set; } = "";
    }

    // A message of the shop to its customers (ID_Cliente 0 = to all).
    public class Messaggio
    {
        public int ID { get; set; }
        public int ID_Cliente { get; set; }
        public string Titolo { get; set; } = "";
        public string Testo { get; set; } = "";
        public DateTime DataOra { get; set; }
    }

    // The account: phone number + 6-digit password, valid with every shop.
    public class ClienteNeutro
    {
        public int ID { get; set; }
        public string GUID { get; set; } = "";
        public string PrefissoNCellulare { get; set; } = "";
        public string NCellulare { get; set; } = "";
        public string Password { get; set; } = "";
        public bool NCellulareConfermato { get; set; }
        public string Descrizione { get; set; } = "";
        public string ReferralCode { get; set; } = "";
        public string PayPalID { get; set; } = "";
        public List<string> Dispositivi { get; set; } = new List<string>();
        public Fatturazione Fatturazione { get; set; } = new Fatturazione();
    }

    // Billing and shipping data of an account (the app's ClienteFatturazione).
    public class Fatturazione
    {
        public string Cognome { get; set; } = "";
        public string Nome { get; set; } = "";
        public string Indirizzo { get; set; } = "";
        public string Comune { get; set; } = "";
        public string CAP { get; set; } = "";
        public string Provincia { get; set; } = "";
        public string CodiceFiscale { get; set; } = "";
        public string email { get; set; } = "";
        public string Destinatario { get; set; } = "";
        public string DestinatarioIndirizzo { get; set; } = "";
        public string DestinatarioComune { get; set; } = "";
        public string DestinatarioCAP { get; set; } = "";
        public string DestinatarioProvincia { get; set; } = "";
    }

    // A customer of one shop (the account's record with that shop).
    public class Cliente
    {
        public int ID { get; set; }
        public int ID_Barbiere { get; set; }
        public int ID_ClienteNeutro { get; set; }
        public string Descrizione { get; set; } = "";
        public bool Bloccato { get; set; }
        public int Rating { get; set; }
        public string GUID { get; set; } = "";
        public string NCellulare { get; set; } = "";
        public string Foto { get; set; } = "";
        public string Colore { get; set; } = "";
        public bool VisualizzaNCellulare { get; set; }
        public int GiornoNascita { get; set; }
        public int MeseNascita { get; set; }
        public int AnnoNascita { get; set; }
        public bool AbilitatoPeriodiche { get; set; } = true;
        public int MaxPrenotazioni { get; set; }
    }

    // A booking. DataOra/DataOraFine: the shop's wall-clock time. Rating values: -1 = declined.
    public class Prenotazione
    {
        public int ID { get; set; }
        public int ID_Barbiere { get; set; }
        public int ID_Cliente { get; set; }
        public int ID_Postazione { get; set; }
        public DateTime DataOra { get; set; }
        public DateTime DataOraFine { get; set; }
        public List<int> Prestazioni { get; set; } = new List<int>();
        public string Note { get; set; } = "";
        public string Tipo { get; set; } = "S";
        public string Creatore { get; set; } = "C";
        public bool InizioMezzaFascia { get; set; }
        public int ID_PrenotazionePacchetto { get; set; }
        public int ID_PrenotazionePeriodica { get; set; }
        public bool Locked { get; set; }
        public bool Assente { get; set; }
        public bool Pagata { get; set; }
        public decimal Importo { get; set; }
        public bool ConRating { get; set; }
        public int RatingIgiene { get; set; }
        public int RatingRispettoAppuntamenti { get; set; }
        public int RatingDisponibilitaCortesia { get; set; }
        public int RatingAttenzioneEsigenzeCliente { get; set; }
        public bool Cancellata { get; set; }
    }

    // The header of the bookings of one package (each service of it is a Prenotazione with its ID).
    public class PrenotazionePacchetto
    {
        public int ID { get; set; }
        public int ID_PrestazionePacchetto { get; set; }
        public DateTime Creata { get; set; }
    }

    // Answer shapes that are not the stored classes.
    public class PrenotazioneInChiaro
    {
        public int ID { get; set; }
        public DateTimeOffset DataOra { get; set; }
        public int NPostazione { get; set; }
        public string Cliente { get; set; }
        public string Prestazione { get; set; }
        public string Colore { get; set; }
        public bool Locked { get; set; }
        public int ID_Cliente { get; set; }
        public bool Assente { get; set; }
        public string Foto { get; set; }
        public string Immagine { get; set; }
        public string Note { get; set; }
        public string Postazione { get; set; }
        public List<PrestazioneSemplice> Prestazioni { get; set; }
        public DateTimeOffset DataOraFine { get; set; }
        public string DescrizionePrestazioni { get; set; }
    }

    public class PrestazioneSemplice
    {
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public string Immagine { get; set; }
    }
}
