/*
 * Creates the Privacy content page and loads its controls from markup.
 */
using Xamarin.Forms;

namespace Evdevio.Views {
    public partial class Privacy : ContentPage {
        public Privacy() {
            InitializeComponent();
        }
    }
}
