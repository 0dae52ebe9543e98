/*
 * Code-behind for a XAML view compiled at build time; its constructor only loads the markup.
 */
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FineOrdine
    {
        public FineOrdine()
        {
            InitializeComponent();
        }
    }
}
