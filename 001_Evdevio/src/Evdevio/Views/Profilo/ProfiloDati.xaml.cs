/*
 * Content page whose UI comes from compiled XAML, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.Extensions;
using Evdevio.ViewModels;
using Prism.Commands;

namespace Evdevio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfiloDati : ContentPage
	{
		public ProfiloDati ()
		{
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
		}
	}
}
