/*
 * Two plain data shapes. ArticoloVerificato pairs an ID with a Disponibile flag.
 * ClienteFatturazione holds identity and contact fields plus a separate set of Destinatario
 * fields, and NuovoOrdine carries one of them.
 */
namespace Evdevio.Models
{
    public class ArticoloVerificato
    {
        public int ID { get; set; }
        public bool Disponibile { get; set; }
    }

    public class ClienteFatturazione
    {
        public int ID { get; set; }
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string Indirizzo { get; set; }
        public string Comune { get; set; }
        public string CAP { get; set; }
        public string Provincia { get; set; }
        public string CodiceFiscale { get; set; }
        public string email { get; set; }
        public string Destinatario { get; set; }
        public string DestinatarioIndirizzo { get; set; }
        public string DestinatarioComune { get; set; }
        public string DestinatarioCAP { get; set; }
        public string DestinatarioProvincia { get; set; }
        /// <summary>
        /// Stored independently of the Destinatario fields; nothing here empties or ignores them
        /// when RitiroInNegozio is true.
        /// </summary>
        public bool RitiroInNegozio { get; set; }
        public string NCellulare { get; set; }
    }
}
