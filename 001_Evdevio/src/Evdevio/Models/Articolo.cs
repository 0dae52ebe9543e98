/*
 * Holds one Articolo record as plain settable properties, plus a computed Prezzo that picks
 * between two stored prices. Only IsVisibleActivityIndicator raises PropertyChanged, so a bound
 * view sees changes to that flag alone and not to any other property.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]

    public class Articolo : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public int ID_Fornitore { get; set; }
        public int ID_GruppoMerceologico { get; set; }
        public decimal PrezzoVendita { get; set; }
        public bool InOfferta { get; set; }
        public decimal PrezzoVenditaInOfferta { get; set; }
        public string DescrizioneLunga { get; set; }
        public string Immagine { get; set; }
        bool isVisibleActivityIndicator { get; set; }
        public bool IsVisibleActivityIndicator
        {
            get { return isVisibleActivityIndicator; }
            set
            {
                isVisibleActivityIndicator = value;
                // Fires on every set, even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleActivityIndicator"));
            }
        }
        public string Suggerimento { get; set; }
        public int Disponibilita { get; set; }
        /// <summary>
        /// Recomputed on each read: with InOfferta true, PrezzoVendita 10 and
        /// PrezzoVenditaInOfferta 8 it yields 8. No notice is sent when its inputs change.
        /// </summary>
        public decimal Prezzo => InOfferta ? PrezzoVenditaInOfferta : PrezzoVendita;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
