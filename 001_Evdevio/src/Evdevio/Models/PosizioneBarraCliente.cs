/*
 * One position identified by ID and NPosizione, with an Azione string. Only Immagine raises
 * PropertyChanged, so swapping the image updates a bound view while other changes do not.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    [System.Diagnostics.DebuggerDisplay("{Azione, nq}")]
    public class PosizioneBarraCliente : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public int NPosizione { get; set; }
        public string Azione { get; set; }
        string immagine { get; set; }
        public string Immagine
        {
            get { return immagine; }
            set
            {
                immagine = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Immagine"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
