/*
 * Points the page's web view at the view model's main address and clears the view model's waiting
 * flag after navigation, using the view model set during InitializeComponent.
 */
using Evdevio.ViewModels;
using Prism.Commands;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CondizioniGenerali : ContentPage
	{
		/// <summary>
		/// Costruttore della pagina
		/// </summary>
		public CondizioniGenerali()
		{
			InitializeComponent();
			// If the binding context isn't this view model, nothing is wired.
			if (BindingContext is CondizioniGeneraliViewModel c)
			{
				{
					if (c?.BackCommand is DelegateCommand cmd)
					{
						Report.ReportUsuage(this.GetType(), cmd);
					}
				}
				if ((c != null))
				{
					Browser.Source = c.MainWebUri;
					if (c != null)
					{
						// Fires after every completed navigation, not just the first.
						Browser.Navigated += (object? s, WebNavigatedEventArgs e) =>
						{
							if ((c != null))
							{
								c.IsWaiting = false;
							}
						};
					}
				}
			}
		}
	}
}
