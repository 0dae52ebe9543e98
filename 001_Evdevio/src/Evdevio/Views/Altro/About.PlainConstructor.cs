/*
 * Builds the About page, loading its XAML-declared layout through InitializeComponent.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
	public partial class About : ContentPage
	{
        public About ()
		{
			InitializeComponent();
		}
	}
}
