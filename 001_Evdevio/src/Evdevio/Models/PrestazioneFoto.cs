/*
 * Wraps one ImageSource and raises PropertyChanged on every assignment, so a bound image updates
 * when the picture is replaced.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Evdevio.Models
{
    public class PrestazioneFoto : INotifyPropertyChanged
    {
        ImageSource photoImageSource { get; set; }
        public ImageSource PhotoImageSource
        {
            get
            {
                return photoImageSource;
            }
            // There is no check for an unchanged value, so assigning the same source still
            // notifies.
            set
            {
                photoImageSource = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("PhotoImageSource")); }
            }
        }       
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
