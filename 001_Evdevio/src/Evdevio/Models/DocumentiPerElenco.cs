/*
 * Flat row that repeats document-level data (Data, type, parties, TotaleDocumento) alongside one
 * row's ID_Articolo, Quantita, Prezzo, Sconto and Importo. Nothing here relates Importo to the
 * other three or sums rows into TotaleDocumento; all values are stored as given.
 */
using System;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{TipoDocumento, nq}")]
    public class DocumentoPerElenco
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }
        public string TipoDocumento { get; set; }
        public string Cliente { get; set; }
        public string Fornitore { get; set; }
        public string Colore { get; set; }
        public int ID_Articolo { get; set; }
        public string Descrizione{ get; set; }
        public int Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public int Sconto { get; set; }
        public decimal Importo { get; set; }
        public int ID_TipoDOcumento { get; set; }
        public decimal TotaleDocumento { get; set; }
    }
}
