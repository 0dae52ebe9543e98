using Xamarin.Forms;

namespace Evdevio.Views
{
    /// <summary>
    /// Pagina Condizioni Generali
    /// </summary>
    public partial class CondizioniGenerali : ContentPage
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public CondizioniGenerali()
        {
            // Loads the XAML layout; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
