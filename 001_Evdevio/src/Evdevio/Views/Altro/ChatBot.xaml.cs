/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ChatBot : ContentPage
    {
        public ChatBot()
        {
            InitializeComponent();
        }
    }
}
