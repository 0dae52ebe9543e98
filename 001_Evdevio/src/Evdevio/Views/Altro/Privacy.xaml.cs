/*
 * Builds the page's content in code: a header row whose button and tap gesture both bind to a back
 * command, plus a centred activity indicator tied to a waiting flag. Bindings use property names
 * only and resolve against whatever BindingContext the page gets.
 */
using Evdevio.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.Views
{
	public partial class Privacy : ContentPage
	{
		public Privacy()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the Content set here replaces any content the
			// XAML assigned.
			BuildLayout();
		}

		private void BuildLayout()
		{
			var backButton = new Button();
			backButton.SetBinding(Button.CommandProperty, nameof(PrivacyViewModel.BackCommand));

			var backGesture = new TapGestureRecognizer();
			// Tapping anywhere in the header, not only the button, runs the same back command.
			backGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PrivacyViewModel.BackCommand));

			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { backButton }
			};
			header.GestureRecognizers.Add(backGesture);

			var waitingIndicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			waitingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PrivacyViewModel.IsWaiting));
			// The indicator is hidden entirely when not waiting, rather than merely stopped.
			waitingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PrivacyViewModel.IsWaiting));

			// Neither child sets a row or column, so both share cell 0,0 and the indicator
			// overlays the header.
			Content = new Grid
			{
				Children =
				{
					new StackLayout { Children = { header } },
					waitingIndicator
				}
			};
		}
	}
}
