/*
 * Links one Postazione to one Prestazione by their IDs and carries their names, a colour, a photo
 * and Descrizione for display. Only Attivo raises PropertyChanged, so toggling it updates a bound
 * view while other edits do not.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class PostazionePrestazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public int ID_Postazione { get; set; }
        public int ID_Prestazione { get; set; }
        bool attivo { get; set; }
        public bool Attivo { get { return attivo; } set { attivo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Attivo")); } }
        public string Postazione { get; set; }
        public string Prestazione { get; set; }
        public string Colore { get; set; }
        public string Descrizione { get; set; }
        public string Foto { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
