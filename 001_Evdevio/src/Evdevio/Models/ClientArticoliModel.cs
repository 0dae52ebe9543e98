/*
 * Defines RigaCarrello rows and a NuovoOrdine that groups them with totals and a
 * ClienteFatturazione. RigaCarrello announces changes to Quantita, Importo and Disponibile so
 * bound views refresh. NuovoOrdine keeps its rows in an ObservableCollection, which reports
 * additions and removals. No totals are computed here; Importo and the three NuovoOrdine totals
 * are set from outside.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Evdevio.Models
{
    public class RigaCarrello : INotifyPropertyChanged
    {
        public int ID_Articolo { get; set; }
        public string Descrizione { get; set; }
        int quantita { get; set; }
        public int Quantita { get { return quantita; } set { quantita = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Quantita")); } }
        public decimal Prezzo { get; set; }
        decimal importo { get; set; }
        /// <summary>
        /// Stored, not derived from Quantita times Prezzo, so changing Quantita leaves Importo as
        /// it was until a caller sets it too.
        /// </summary>
        public decimal Importo { get { return importo; } set { importo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Importo")); } }
        public string Immagine { get; set; }
        bool disponibile { get; set; }
        public bool Disponibile { get { return disponibile; } set { disponibile = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Disponibile")); } }
    
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class NuovoOrdine
    {
        public ObservableCollection<RigaCarrello> ElencoRighe { get; set; }
        public decimal TotaleArticoli { get; set; }
        public decimal SpeseTrasporto { get; set; }
        public decimal TotaleDocumento { get; set; }
        public ClienteFatturazione cliente { get; set; }
        public int id_barbiere { get; set; }
        public string nomeapp { get; set; }
    }
}
