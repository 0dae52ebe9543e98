/*
 * Display item tied to one Data value. Data, the two colours and Suggerito notify bound views on
 * set, while Descrizione, IsActive and the four TimeSpan bounds are plain. The TimeSpan properties
 * give a Mattina and a Pomeriggio range, and nothing here checks that each Inizio comes before its
 * Fine or that the ranges do not overlap.
 */
using System;
using System.ComponentModel;

namespace Evdevio.Models
{
    public class Giorno : INotifyPropertyChanged
    {
        public string Descrizione { get; set; }
        Xamarin.Forms.Color coloreDescrizione { get; set; }
        public Xamarin.Forms.Color ColoreDescrizione { get { return coloreDescrizione; } set { coloreDescrizione = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreDescrizione")); } }
        Xamarin.Forms.Color coloreBoxView { get; set; }
        public Xamarin.Forms.Color ColoreBoxView { get { return coloreBoxView; } set { coloreBoxView = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreBoxView")); } }
        public bool IsActive { get; set; }
        bool suggerito { get; set; }
        public bool Suggerito { get { return suggerito; } set { suggerito = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Suggerito")); } }
        DateTime data { get; set; }
        /// <summary>
        /// A DateTime that may carry a time part; the TimeSpan bounds are stored separately and are
        /// not combined with it here.
        /// </summary>
        public DateTime Data { get { return data; } set { data = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Data")); } }
        public TimeSpan MattinaInizio { get; set; }
        public TimeSpan MattinaFine { get; set; }
        public TimeSpan PomeriggioInizio { get; set; }
        public TimeSpan PomeriggioFine { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
