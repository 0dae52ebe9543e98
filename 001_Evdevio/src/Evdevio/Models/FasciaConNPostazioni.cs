/*
 * Describes one slot between the TimeSpan values Inizio and Fine, with NMinutiLiberi and lists of
 * IDs. Attiva, ID_DisponibilitaPacchetto and InizioMezzaFasciaPacchetto notify bound views when
 * assigned; the other properties do not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class FasciaConNPostazioni : INotifyPropertyChanged
    {
        public List<int> ID_Disponibilita { get; set; }
        public int NMinutiLiberi { get; set; }
        public string Descrizione { get; set; }
        public TimeSpan Inizio { get; set; }
        public TimeSpan Fine { get; set; }
        public bool InizioMezzaFascia { get; set; }
        bool attiva { get; set; }
        public bool Attiva { get { return attiva; } set { attiva = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Attiva")); } }
        List<int> id_disponibilitapacchetto { get; set; }
        /// <summary>
        /// Notification fires only when a whole list is assigned. Adding to or removing from the
        /// existing List&lt;int&gt; raises nothing, so a bound view refreshes only after
        /// reassignment.
        /// </summary>
        public List<int> ID_DisponibilitaPacchetto { get { return id_disponibilitapacchetto; } set { id_disponibilitapacchetto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ID_DisponibilitaPacchetto")); } }
        List<bool> iniziomezzafasciapacchetto { get; set; }
        /// <summary>
        /// A separate list from ID_DisponibilitaPacchetto; nothing here keeps the two the same
        /// length or index-aligned.
        /// </summary>
        public List<bool> InizioMezzaFasciaPacchetto { get { return iniziomezzafasciapacchetto; } set { iniziomezzafasciapacchetto = value;  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InizioMezzaFasciaPacchetto")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
