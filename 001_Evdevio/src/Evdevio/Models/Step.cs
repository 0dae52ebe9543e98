/*
 * Holds the state of one step for binding: a description, an active flag, an opacity and a colour.
 * Each of these raises PropertyChanged with its own name on every assignment, even when the value
 * is unchanged. Colore uses System.Drawing.Color, not the Xamarin.Forms type.
 */
using System.ComponentModel;
using System.Drawing;

namespace Evdevio.Models
{
    public class Step : INotifyPropertyChanged
    {
        string descrizione { get; set; }
        public string Descrizione
        {
            get
            {
                return descrizione;
            }
            set
            {
                descrizione = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("Descrizione")); }
            }
        }

        bool isActive { get; set; }
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("IsActive")); }
            }
        }
        /// <summary>
        /// Stored as a float with no range check, so any value reaches the binding.
        /// </summary>
        float opacity { get; set; }
        public float Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("Opacity")); }
            }
        }
        /// <summary>
        /// This backing property is public, so writing colore instead of Colore changes the value
        /// without notifying bindings.
        /// </summary>
        public System.Drawing.Color colore { get; set; }
        public System.Drawing.Color Colore
        {
            get
            {
                return colore;
            }
            set
            {
                colore = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("Colore")); }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
