/*
 * Combines stored data (ID, Descrizione, Colore, Orario, NProg, NonVisualizzareInAgenda) with view
 * state that notifies on set: three Xamarin.Forms colours, Opacity, IsActive, IsVisibleGiorno,
 * Foto and IsVisibleActivityIndicator. Giorno and DescrizioneGiorno are plain and send no notice,
 * so a view bound to them refreshes only when the item is rebound.
 */
using System;
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Descrizione, nq}")]
    public class Postazione : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// A string, while ColoreDescrizione, ColoreSfera and ColoreBoxView are
        /// Xamarin.Forms.Color; nothing here converts between them, so each is set independently.
        /// </summary>
        public string Colore { get; set; }
        public string Orario { get; set; }
        public int NProg { get; set; }
        public bool NonVisualizzareInAgenda { get; set; }
        Xamarin.Forms.Color coloreDescrizione { get; set; }
        public Xamarin.Forms.Color ColoreDescrizione { get { return coloreDescrizione; } set { coloreDescrizione = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreDescrizione")); } }
        Xamarin.Forms.Color coloreSfera { get; set; }
        public Xamarin.Forms.Color ColoreSfera { get { return coloreSfera; } set { coloreSfera = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreSfera")); } }
        float opacity { get; set; }
        public float Opacity { get { return opacity; } set { opacity = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Opacity")); } }
        Xamarin.Forms.Color coloreBoxView { get; set; }
        public Xamarin.Forms.Color ColoreBoxView { get { return coloreBoxView; } set { coloreBoxView = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreBoxView")); } }
        bool isActive { get; set; }
        /// <summary>
        /// Unlike the IsActive of FasciaGiorno and Giorno, this one raises PropertyChanged, so
        /// toggling it refreshes a bound view.
        /// </summary>
        public bool IsActive { get { return isActive; } set { isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive")); } }
        bool isVisibleGiorno { get; set; }
        public bool IsVisibleGiorno { get { return isVisibleGiorno; } set { isVisibleGiorno = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleGiorno")); } }
        string foto { get; set; }
        public string Foto { get { return foto; } set { foto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Foto")); } }
        bool isVisibleActivityIndicator { get; set; }
        public bool IsVisibleActivityIndicator { get { return isVisibleActivityIndicator; } set { isVisibleActivityIndicator = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleActivityIndicator")); } }
        /// <summary>
        /// Sends no notice, unlike IsVisibleGiorno; DescrizioneGiorno is likewise stored as given
        /// and not derived from Giorno.
        /// </summary>
        public DateTime Giorno { get; set; }
        public string DescrizioneGiorno { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
