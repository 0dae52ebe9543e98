/*
 * A Xamarin.Forms resource dictionary filled from its paired XAML.
 */
using Xamarin.Forms;

namespace Evdevio.ThemeResources
{
    public partial class BarbiereTheme : ResourceDictionary
    {
        public BarbiereTheme()
        {
            // Without this call, the dictionary stays empty.
            InitializeComponent();
        }
    }
}
