// Stand-in for Xamarin.Forms.PancakeView: a content view with rounded corners and shadows (nothing is drawn).
using Xamarin.Forms;

namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get; set; }
    }
}
