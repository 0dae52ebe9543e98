/*
 * Constructs the page and loads its XAML-defined content through InitializeComponent.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
	public partial class ArticoloSuggerito : Xamarin.Forms.ContentPage
	{
		public ArticoloSuggerito()
		{
			InitializeComponent();
		}
	}
}
