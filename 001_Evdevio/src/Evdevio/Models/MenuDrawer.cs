/*
 * Entry with text, icon and line strings. Only Descrizione raises PropertyChanged on set, so
 * changing Icona or LineaColorata after binding does not refresh the view.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    public class MenuDrawer : INotifyPropertyChanged
    {
        string descrizione { get; set; }
        public string Descrizione { get { return descrizione; } set { descrizione = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Descrizione")); } }
        public string Icona { get; set; }
        public string LineaColorata { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
