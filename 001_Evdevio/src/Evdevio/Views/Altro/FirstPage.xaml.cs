/*
 * Wires a registration page to its view model in code rather than XAML: it shows a personalized
 * greeting, supplies a platform-dependent shake command, and binds two switches and two buttons.
 * All wiring runs once in the constructor, after InitializeComponent has set the binding context.
 */
using Evdevio.ViewModels;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.Views
{
	public partial class FirstPage : ContentPage
	{
		#region CostruttoreD
		public FirstPage()
		{
			InitializeComponent();

			// Wiring happens only when InitializeComponent leaves a FirstPageViewModel as binding
			// context; any other context leaves every control unbound.
			if(BindingContext is FirstPageViewModel firstPageViewModel)
			{
				personalizedMessage.Text = firstPageViewModel.GetPersonalizedMessage();

				// Built here because it uses device vibration and page alerts, then handed to the
				// view model as ShakeCommandC.
				ICommand shakeCommand = new Command(() =>
				{
					string resultMessage = default;
					switch (Device.RuntimePlatform)
					{

						case "Android":
						case "iOS":
							Vibration.Vibrate(TimeSpan.FromMilliseconds(100));
							resultMessage = "Sei stato avvisato! :)";
							break;

						// UWP shares the default branch, so only Android and iOS vibrate.
						case "UWP":
						default:
							resultMessage = "Dispositivo non avvisabile, testalo su Iphone ed Android!";
							break;
					}
					App.Current.MainPage.DisplayAlert(title: "Indovina", resultMessage, cancel: "Ok");
				});

				firstPageViewModel.ShakeCommandC = shakeCommand;

				// Two-way binding keeps the switch and view model in sync, and each Toggled event
				// also runs the matching command.
				condGeneraliSw.Bind(Switch.IsToggledProperty, nameof(firstPageViewModel.CondizioniGenerali), BindingMode.TwoWay);
				condGeneraliSw.Behaviors.Add(new EventToCommandBehavior { EventName = nameof(Switch.Toggled) }
					.Bind(EventToCommandBehavior.CommandProperty, nameof(firstPageViewModel.CondizioniGeneraliCommand)));

				privacySw.Bind(Switch.IsToggledProperty, nameof(firstPageViewModel.Privacy), BindingMode.TwoWay);
				privacySw.Behaviors.Add(new EventToCommandBehavior { EventName = nameof(Switch.Toggled) }
					.Bind(EventToCommandBehavior.CommandProperty, nameof(firstPageViewModel.PrivacyCommand)));
				

				btnRegistra.Bind(Button.CommandProperty, nameof(firstPageViewModel.RegistraCommand));
				


				btnElencoBarbieri.Bind(Button.CommandProperty, nameof(firstPageViewModel.ElencoBarbieriCommand));

				// Both buttons are hidden while IsWaiting is true.
				btnRegistra.Bind(Button.IsVisibleProperty, nameof(firstPageViewModel.IsWaiting),
					convert: (bool isWaiting) => !isWaiting);
				btnElencoBarbieri.Bind(Button.IsVisibleProperty, nameof(firstPageViewModel.IsWaiting),
					convert: (bool isWaiting) => !isWaiting);


				// Binding IsEnabled to the button's own IsVisible keeps a hidden button disabled
				// too.
				btnRegistra.Bind(Button.IsEnabledProperty, nameof(Button.IsVisible),
					convert: (bool isVisible) => isVisible, source: RelativeBindingSource.Self);
				btnElencoBarbieri.Bind(Button.IsEnabledProperty, nameof(Button.IsVisible),
					convert: (bool isVisible) => isVisible, source: RelativeBindingSource.Self);

			}
		}
		#endregion CostruttoreD
	}
}
