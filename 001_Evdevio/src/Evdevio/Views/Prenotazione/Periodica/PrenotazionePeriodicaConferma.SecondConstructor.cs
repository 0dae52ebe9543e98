/*
 * Defines a page whose constructor loads its XAML, plus a shared template that builds one progress
 * step in code: a two-row grid with a thin coloured bar on top and a short caption below. Each
 * view the template creates takes a Step as its binding context, which supplies the bar's opacity
 * and colour and the caption text.
 */
using Evdevio.Models;
using Evdevio.Services.Pagamento;
using Evdevio.Services.Prenotazione;
using Evdevio.Services.Prenotazione.Periodica;
using Evdevio.Services.Profilo;
using Evdevio.ViewModels;
using Evdevio.ViewModels.Pagamento;
using Evdevio.ViewModels.Prenotazione;
using Evdevio.ViewModels.Profilo;
using Evdevio.Views.Pagamento;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrenotazionePeriodicaConferma : ContentPage
    {
        /// <summary>
        /// The factory runs once for each templated item, so every step gets its own new grid
        /// rather than sharing one.
        /// </summary>
        internal static readonly DataTemplate StepTemplate = new DataTemplate(CreateStepView);

        public PrenotazionePeriodicaConferma ()
		{
			InitializeComponent ();
		}

        private static object CreateStepView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = 100,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The Auto row fits the 2-high bar, and the star row gives the caption the rest of the
            // height.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var barra = new BoxView { HeightRequest = 2 };
            Grid.SetRow(barra, 0);
            // These bindings give only property names, so they resolve against whatever Step
            // becomes the grid's binding context.
            barra.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
            barra.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
            grid.Children.Add(barra);

            // Two lines at most, truncated at the end, keep long captions within the 100-wide
            // column.
            var descrizione = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            Grid.SetRow(descrizione, 1);
            // Dynamic resources pick up later changes to these keys in the resource dictionaries.
            descrizione.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
            descrizione.SetDynamicResource(Label.TextColorProperty, "Giallo");
            descrizione.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
            grid.Children.Add(descrizione);

            return grid;
        }
	}
}
