/*
 * Plain record with start DataOra and end DataOraFine, Postazione by number and name, Cliente
 * details, flags, and a list of PrestazioneSemplice. Nothing here keeps Prestazione or
 * DescrizionePrestazioni in step with Prestazioni, or checks that DataOraFine follows DataOra.
 */
using System;
using System.Collections.Generic;

namespace Evdevio.Models
{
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
}
