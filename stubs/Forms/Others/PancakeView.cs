// Stand-in for Xamarin.Forms.PancakeView: a content view with rounded corners (nothing is drawn here).
using Xamarin.Forms;

namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public CornerRadius CornerRadius { get; set; }
    }
}
