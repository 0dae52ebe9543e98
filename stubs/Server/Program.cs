// Stand-in for the shop's backend (Azure Functions at https://<host>/api/<Name>): one route POST /api/{name}
// serves the endpoints of every host; the data live in memory, seeded from dati.json (or --dati <file>).
// Arguments: --urls http://127.0.0.1:5271   --dati <file.json>   --blob <Azurite blob endpoint or connection string>
using System.Text.Json;
using Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5271");
}

var percorsoDati = builder.Configuration["dati"] ?? Path.Combine(AppContext.BaseDirectory, "dati.json");
var archivio = Archivio.Carica(percorsoDati);
FunzioniBlob.Collegamento = builder.Configuration["blob"] ?? "http://127.0.0.1:10000/devstoreaccount1";

// Nome della funzione -> gestore. Ogni file Funzioni*.cs aggiunge i suoi.
var funzioni = new Dictionary<string, Funzione>(StringComparer.OrdinalIgnoreCase);
FunzioniAccount.Aggiungi(funzioni);
FunzioniHome.Aggiungi(funzioni);
FunzioniBlob.Aggiungi(funzioni);
FunzioniGestionePrenotazioni.Aggiungi(funzioni);
FunzioniPeriodica.Aggiungi(funzioni);
FunzioniPrenotazione.Aggiungi(funzioni);
FunzioniListino.Aggiungi(funzioni);
FunzioniAltro.Aggiungi(funzioni);
FunzioniPrenotaExtra.Aggiungi(funzioni);
FunzioniProfilo.Aggiungi(funzioni);
FunzioniNegozio.Aggiungi(funzioni);

var app = builder.Build();

app.MapPost("/api/{name}", async (string name, HttpRequest request) =>
{
    if (!funzioni.TryGetValue(name, out var funzione))
    {
        return Results.NotFound();
    }
    using var lettore = new StreamReader(request.Body);
    var richiesta = Richiesta.Da(await lettore.ReadToEndAsync());
    object risposta;
    lock (archivio)
    {
        risposta = funzione(archivio, richiesta);
    }
    return risposta is string testo
        ? Results.Text(testo, "text/plain; charset=utf-8")
        : Results.Text(JsonSerializer.Serialize(risposta, Archivio.OpzioniJson), "application/json; charset=utf-8");
});

// The shop's chat page that the app's ChatBot opens in a WebView.
app.MapGet("/chat", (int id_barbiere) => Results.Content(FunzioniGestionePrenotazioni.PaginaChat(archivio, id_barbiere), "text/html; charset=utf-8"));

await app.StartAsync();
Console.WriteLine($"Server BarberShop in ascolto su {string.Join(", ", app.Urls)} (dati: {percorsoDati}, blob: {FunzioniBlob.Collegamento})");
await app.WaitForShutdownAsync();

namespace Server
{
    // A handler: reads the request and the data, answers plain text (a string) or an object sent as JSON.
    public delegate object Funzione(Archivio dati, Richiesta richiesta);

    // The JSON body the app sends: an object whose values are all strings.
    public class Richiesta
    {
        readonly Dictionary<string, string> valori = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static Richiesta Da(string corpo)
        {
            var richiesta = new Richiesta();
            if (string.IsNullOrWhiteSpace(corpo))
            {
                return richiesta;
            }
            using var documento = JsonDocument.Parse(corpo);
            if (documento.RootElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var proprieta in documento.RootElement.EnumerateObject())
                {
                    richiesta.valori[proprieta.Name] = proprieta.Value.ValueKind switch
                    {
                        JsonValueKind.String => proprieta.Value.GetString(),
                        JsonValueKind.Null => "",
                        _ => proprieta.Value.GetRawText()
                    };
                }
            }
            return richiesta;
        }

        public string this[string chiave] => valori.TryGetValue(chiave, out var valore) ? valore ?? "" : "";

        public bool Ha(string chiave) => valori.ContainsKey(chiave);

        public int Intero(string chiave) => int.TryParse(this[chiave].Trim(), out var numero) ? numero : 0;

        // The day of the keys <prefisso>anno<suffisso>, ...mese..., ...giorno...; null when it is no date.
        public DateTime? Data(string prefisso, string suffisso = "")
        {
            try
            {
                return new DateTime(Intero(prefisso + "anno" + suffisso), Intero(prefisso + "mese" + suffisso), Intero(prefisso + "giorno" + suffisso));
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
    }

    // SMS and e-mails that the real backend would send: printed, one line each.
    public static class Outbox
    {
        public static void Invia(string tipo, string destinatario, string testo)
        {
            Console.WriteLine($"outbox: {tipo} a {destinatario}: {testo.ReplaceLineEndings(" ")}");
        }
    }
}
