/*
 * Holds one row's values as plain properties. Importo is stored as given and is not computed here
 * from Quantita, Prezzo and Sconto.
 */
namespace Evdevio.Models
{
    public class RigaDocumento
    {
        public int ID { get; set; }
        public int NProg { get; set; }
        public int ID_Articolo { get; set; }
        public int Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public int Sconto { get; set; }
        public decimal Importo { get; set; }
        public string Descrizione { get; set; }
        public int AliquotaIVA { get; set; }
        public bool IsEvaso { get; set; }
        public string Fotografia { get; set; }
    }
}
