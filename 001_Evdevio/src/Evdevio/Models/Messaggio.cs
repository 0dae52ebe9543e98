/*
 * Record with Testo, Titolo and a DataOra timestamp, where only Letto notifies bound views on set.
 */
using System;
using System.ComponentModel;

namespace Evdevio.Models
{
    public class Messaggio : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Testo { get; set; }
        public string Titolo { get; set; }
        public DateTimeOffset DataOra { get; set; }
        /// <summary>
        /// Public auto-property backing Letto; writing letto directly changes the value without a
        /// PropertyChanged notice.
        /// </summary>
        public bool letto { get; set; }
        public bool Letto { get { return letto; } set { letto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Letto")); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
