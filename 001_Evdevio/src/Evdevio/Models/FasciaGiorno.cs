/*
 * Display item with int inizio and fine bounds and a descrizione label. ColoreSfera, Opacity and
 * ColorePeriodo use Xamarin.Forms.Color or float and notify bound views on set. inizio, fine,
 * descrizione and IsActive are plain and send no notice.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    public class FasciaGiorno : INotifyPropertyChanged
    {
        public int inizio { get; set; }
        public int fine { get; set; }
        public string descrizione { get; set; }
        Xamarin.Forms.Color coloreSfera { get; set; }
        public Xamarin.Forms.Color ColoreSfera { get { return coloreSfera; } set { coloreSfera = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreSfera")); } }
        float opacity { get; set; }
        public float Opacity { get { return opacity; } set { opacity = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Opacity")); } }
        Xamarin.Forms.Color colorePeriodo { get; set; }
        public Xamarin.Forms.Color ColorePeriodo { get { return colorePeriodo; } set { colorePeriodo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorePeriodo")); } }
        /// <summary>
        /// Sends no PropertyChanged, so a view bound to it does not refresh when it changes.
        /// </summary>
        public bool IsActive { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
