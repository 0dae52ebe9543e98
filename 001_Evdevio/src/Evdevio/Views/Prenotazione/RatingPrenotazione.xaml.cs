/*
 * Builds in code a page showing a service's image, name, date and time, up to four star ratings,
 * Annulla/Conferma buttons and a grid-overlaid busy indicator, all bound by name to
 * RatingPrenotazioneViewModel through the BindingContext.
 */
using Evdevio.ViewModels;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingPrenotazione : ContentPage
    {
        public RatingPrenotazione()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var immagine = new Image { HeightRequest = 120, Aspect = Aspect.AspectFit };
            immagine.SetBinding(Image.SourceProperty, nameof(RatingPrenotazioneViewModel.ImmaginePrestazione));

            var prestazione = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            prestazione.SetBinding(Label.TextProperty, nameof(RatingPrenotazioneViewModel.Prestazione));

            var data = new Label { HorizontalTextAlignment = TextAlignment.Center };
            data.SetBinding(Label.TextProperty, nameof(RatingPrenotazioneViewModel.DataOra), stringFormat: "{0:dd/MM/yyyy}");

            var ora = new Label { HorizontalTextAlignment = TextAlignment.Center };
            ora.SetBinding(Label.TextProperty, nameof(RatingPrenotazioneViewModel.DataOra), stringFormat: "{0:HH:mm}");

            var contenuto = new StackLayout { Padding = 20, Spacing = 10 };
            contenuto.Children.Add(immagine);
            contenuto.Children.Add(prestazione);
            contenuto.Children.Add(data);
            contenuto.Children.Add(ora);

            AggiungiRating(contenuto, "Igiene",
                nameof(RatingPrenotazioneViewModel.IsVisibleRatingIgiene),
                nameof(RatingPrenotazioneViewModel.RatingIgiene));
            AggiungiRating(contenuto, "Rispetto appuntamenti",
                nameof(RatingPrenotazioneViewModel.IsVisibleRatingRispettoAppuntamenti),
                nameof(RatingPrenotazioneViewModel.RatingRispettoAppuntamenti));
            AggiungiRating(contenuto, "Disponibilità e cortesia",
                nameof(RatingPrenotazioneViewModel.IsVisibleRatingDisponibilitaCortesia),
                nameof(RatingPrenotazioneViewModel.RatingDisponibilitaCortesia));
            AggiungiRating(contenuto, "Attenzione alle esigenze del cliente",
                nameof(RatingPrenotazioneViewModel.IsVisibleRatingAttenzioneEsigenzeCliente),
                nameof(RatingPrenotazioneViewModel.RatingAttenzioneEsigenzeCliente));

            var conferma = new Button { Text = "Conferma" };
            conferma.SetBinding(Button.CommandProperty, nameof(RatingPrenotazioneViewModel.ConfermaCommand));

            var annulla = new Button { Text = "Annulla" };
            annulla.SetBinding(Button.CommandProperty, nameof(RatingPrenotazioneViewModel.AnnullaCommand));

            var pulsanti = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            pulsanti.Children.Add(annulla);
            pulsanti.Children.Add(conferma);
            contenuto.Children.Add(pulsanti);

            var attesa = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            attesa.SetBinding(ActivityIndicator.IsRunningProperty, nameof(RatingPrenotazioneViewModel.IsWaiting));
            attesa.SetBinding(VisualElement.IsVisibleProperty, nameof(RatingPrenotazioneViewModel.IsWaiting));

            var griglia = new Grid();
            griglia.Children.Add(new ScrollView { Content = contenuto });
            griglia.Children.Add(attesa);

            Content = griglia;
        }

        private static void AggiungiRating(StackLayout contenitore, string titolo, string proprietaVisibile, string proprietaRating)
        {
            var etichetta = new Label { Text = titolo };
            etichetta.SetBinding(VisualElement.IsVisibleProperty, proprietaVisibile);

            var rating = new SfRating { ItemCount = 5, Precision = Precision.Standard };
            // Label and stars bind the same flag, so a hidden criterion hides both.
            rating.SetBinding(VisualElement.IsVisibleProperty, proprietaVisibile);
            // TwoWay writes the user's chosen stars back to the view model.
            rating.SetBinding(SfRating.ValueProperty, proprietaRating, BindingMode.TwoWay);

            contenitore.Children.Add(etichetta);
            contenitore.Children.Add(rating);
        }
    }
}
