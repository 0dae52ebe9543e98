/*
 * Display item shaped like FasciaGiorno but without inizio or fine. ColoreSfera, Opacity and
 * ColorePeriodo raise PropertyChanged on set, while descrizione and IsActive are plain.
 */
using System.ComponentModel;

namespace Evdevio.Models
{
    public class Frequenza : INotifyPropertyChanged
    {
        public string descrizione { get; set; }
        /// <summary>
        /// System.Drawing.Color is a different type from the Xamarin.Forms.Color used by
        /// FasciaGiorno, so colours cannot be assigned between the two classes directly.
        /// </summary>
        System.Drawing.Color coloreSfera { get; set; }
        public System.Drawing.Color ColoreSfera { get { return coloreSfera; } set { coloreSfera = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColoreSfera")); } }
        float opacity { get; set; }
        public float Opacity { get { return opacity; } set { opacity = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Opacity")); } }
        System.Drawing.Color colorePeriodo { get; set; }
        public System.Drawing.Color ColorePeriodo { get { return colorePeriodo; } set { colorePeriodo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorePeriodo")); } }
        public bool IsActive { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
