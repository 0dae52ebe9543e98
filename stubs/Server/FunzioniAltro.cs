// Stand-in for the shop's backend (Azure Functions at feedback-api): InviaSuggerimento, the feedback of the app's
// "Suggerimento" page (FeedBackViewModel), kept in the feedback log and sent to the app maker's outbox.
namespace Server
{
    public static class FunzioniAltro
    {
        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["InviaSuggerimento"] = InviaSuggerimento;
        }

        // suggerimento = "<Suggerimento|Problema|Domanda>|<testo>|ver <versione> (<build>)|<piattaforma>", tipo = sender.
        static object InviaSuggerimento(Archivio dati, Richiesta r)
        {
            var parti = r["suggerimento"].Split('|');
            var suggerimento = new Suggerimento
            {
                ID = Archivio.NuovoID(dati.Suggerimenti, s => s.ID), Testo = r["suggerimento"], Mittente = r["tipo"], NomeApp = r["nomeapp"],
                ID_Cliente = r.Intero("id_cliente"), ID_ClienteNeutro = r.Intero("id_clienteneutro"), ID_Barbiere = r.Intero("id_barbiere"), DataOra = Archivio.Adesso
            };
            dati.Suggerimenti.Add(suggerimento);
            Outbox.Invia("e-mail", "produttore " + suggerimento.NomeApp, $"{parti[0]} da {suggerimento.Mittente} {suggerimento.ID_Cliente} (barbiere {suggerimento.ID_Barbiere}): {string.Join(" | ", parti.Skip(1))}");
            return "OK";
        }
    }

    public class Suggerimento
    {
        public int ID { get; set; }
        public string Testo { get; set; } = "";
        public string Mittente { get; set; } = "";
        public string NomeApp { get; set; } = "";
        public int ID_Cliente { get; set; }
        public int ID_ClienteNeutro { get; set; }
        public int ID_Barbiere { get; set; }
        public DateTime DataOra { get; set; }
    }
}
