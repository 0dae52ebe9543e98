/*
 * Code-behind for a XAML-compiled Xamarin.Forms page, with no logic beyond building its UI.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrenotazionePeriodicaGiorno : ContentPage
	{
		public PrenotazionePeriodicaGiorno()
		{
			// Builds the page from its compiled XAML; this must run before any named element is
			// used.
			InitializeComponent();
		}
	}
}
