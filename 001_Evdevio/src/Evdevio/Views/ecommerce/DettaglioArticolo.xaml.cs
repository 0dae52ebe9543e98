/*
 * Builds a product detail page in code: after XAML initialization the constructor lays out a
 * header, a photo with an offer badge, name, colour, prices, a long description, a quantity
 * selector and add-to-cart buttons inside a scroll view. Data and actions are bound by property
 * name to a DettaglioArticoloViewModel expected as the BindingContext, and the page itself keeps
 * no product state. InOfferta and IsVisibleQuantita switch between alternative layouts through
 * bindings and data triggers. The page also creates a shake animation command and pushes it into
 * the view model, so the view model can animate the quantity label.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Evdevio.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioArticolo : ContentPage
    {
        /// <summary>
        /// Bindable so it can take part in a OneWayToSource binding, which carries the command set
        /// on the page into the view model's ShakeCommandQ.
        /// </summary>
        public static readonly BindableProperty ShakeCommandProperty =
            BindableProperty.Create(nameof(ShakeCommand), typeof(ICommand), typeof(DettaglioArticolo));

        public ICommand ShakeCommand
        {
            get => (ICommand)GetValue(ShakeCommandProperty);
            set => SetValue(ShakeCommandProperty, value);
        }

        /// <summary>
        /// Kept as a field because ScuotiQuantita animates it later; it is null until CreaLayout
        /// assigns it.
        /// </summary>
        private Label quantitaLabel;

        public DettaglioArticolo()
        {
            InitializeComponent();
            // CreaLayout sets Content at its end, so it replaces any page content that
            // InitializeComponent set up.
            CreaLayout();
        }

        private void CreaLayout()
        {
            var contenuto = new StackLayout { Padding = new Thickness(20), Spacing = 12 };

            // Intestazione con pulsante indietro e titolo
            var intestazione = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var indietro = new Label { Text = "‹", FontSize = 32, VerticalOptions = LayoutOptions.Center };
            var tapIndietro = new TapGestureRecognizer();
            // Bindings name only the path, so they resolve against whatever BindingContext the
            // page inherits or receives later.
            tapIndietro.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DettaglioArticoloViewModel.BackCommand));
            indietro.GestureRecognizers.Add(tapIndietro);
            intestazione.Children.Add(indietro, 0, 0);

            var titolo = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            titolo.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.Descrizione));
            intestazione.Children.Add(titolo, 1, 0);
            contenuto.Children.Add(intestazione);

            // Foto con indicatore di offerta
            var fotoGrid = new Grid();
            // AspectFit inside a fixed 260 height shows the whole image, scaled down, without
            // cropping.
            var foto = new Image { Aspect = Aspect.AspectFit, HeightRequest = 260 };
            foto.SetBinding(Image.SourceProperty, nameof(DettaglioArticoloViewModel.FotoArticolo));
            fotoGrid.Children.Add(foto);

            var badgeOfferta = new Label
            {
                Text = "In offerta",
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                Padding = new Thickness(8, 4),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            // The badge shares the photo's grid cell and aligns top-right, so it overlays the
            // image only while InOfferta is true.
            badgeOfferta.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioArticoloViewModel.InOfferta));
            fotoGrid.Children.Add(badgeOfferta);
            contenuto.Children.Add(fotoGrid);

            var nome = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
            nome.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.Descrizione));
            contenuto.Children.Add(nome);

            var colore = new Label { FontSize = 14 };
            colore.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.Colore));
            contenuto.Children.Add(colore);

            // Prezzi
            var prezzo = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
            prezzo.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.PrezzoVendita));
            // When InOfferta is true the trigger hides the plain price; when it turns false the
            // setter is undone and the label is visible again.
            var nascondiSeInOfferta = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(DettaglioArticoloViewModel.InOfferta)),
                Value = true
            };
            nascondiSeInOfferta.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            prezzo.Triggers.Add(nascondiSeInOfferta);
            contenuto.Children.Add(prezzo);

            var offerta = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
            // The offer row covers the opposite case to the plain price, so exactly one price
            // presentation is visible for a given InOfferta value.
            offerta.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioArticoloViewModel.InOfferta));

            var prezzoBarrato = new Label
            {
                FontSize = 16,
                TextColor = Color.Gray,
                TextDecorations = TextDecorations.Strikethrough,
                VerticalOptions = LayoutOptions.Center
            };
            prezzoBarrato.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.PrezzoVendita));
            prezzoBarrato.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioArticoloViewModel.InOfferta));
            offerta.Children.Add(prezzoBarrato);

            var prezzoOfferta = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center
            };
            // The offer row shows the original PrezzoVendita struck through beside
            // PrezzoVenditaInOfferta in red.
            prezzoOfferta.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.PrezzoVenditaInOfferta));
            offerta.Children.Add(prezzoOfferta);
            contenuto.Children.Add(offerta);

            // Descrizione estesa
            var titoloDescrizione = new Label { Text = "Descrizione", FontSize = 16, FontAttributes = FontAttributes.Bold };
            // The trigger matches only an empty string, so the heading is hidden when
            // DescrizioneLunga is empty but not when it is null.
            var nascondiSeVuota = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(DettaglioArticoloViewModel.DescrizioneLunga)),
                Value = string.Empty
            };
            nascondiSeVuota.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            titoloDescrizione.Triggers.Add(nascondiSeVuota);
            contenuto.Children.Add(titoloDescrizione);

            var descrizioneLunga = new Label { FontSize = 14 };
            descrizioneLunga.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.DescrizioneLunga));
            contenuto.Children.Add(descrizioneLunga);

            // Selezione quantità
            var quantita = new StackLayout { Spacing = 10 };
            // The whole quantity block, with its minus/plus row and its own add button, appears
            // only when IsVisibleQuantita is true.
            quantita.SetBinding(VisualElement.IsVisibleProperty, nameof(DettaglioArticoloViewModel.IsVisibleQuantita));

            var rigaQuantita = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 20
            };

            var meno = new SfButton { Text = "-", WidthRequest = 44, HeightRequest = 44, CornerRadius = 22 };
            // The page never changes the quantity itself; MinusCommand and PlusCommand act in the
            // view model, and the label shows the result through the Quantita binding.
            meno.SetBinding(SfButton.CommandProperty, nameof(DettaglioArticoloViewModel.MinusCommand));
            rigaQuantita.Children.Add(meno);

            quantitaLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            quantitaLabel.SetBinding(Label.TextProperty, nameof(DettaglioArticoloViewModel.Quantita));
            rigaQuantita.Children.Add(quantitaLabel);

            var piu = new SfButton { Text = "+", WidthRequest = 44, HeightRequest = 44, CornerRadius = 22 };
            piu.SetBinding(SfButton.CommandProperty, nameof(DettaglioArticoloViewModel.PlusCommand));
            rigaQuantita.Children.Add(piu);
            quantita.Children.Add(rigaQuantita);

            var aggiungiQuantita = new SfButton { Text = "Aggiungi al carrello", HeightRequest = 48, CornerRadius = 24 };
            aggiungiQuantita.SetBinding(SfButton.CommandProperty, nameof(DettaglioArticoloViewModel.AddCommand));
            quantita.Children.Add(aggiungiQuantita);
            contenuto.Children.Add(quantita);

            // This add button is the fallback when the quantity block is hidden; its trigger hides
            // it when IsVisibleQuantita is true, so only one of the two add buttons is visible,
            // and both invoke AddCommand.
            var aggiungi = new SfButton { Text = "Aggiungi al carrello", HeightRequest = 48, CornerRadius = 24 };
            aggiungi.SetBinding(SfButton.CommandProperty, nameof(DettaglioArticoloViewModel.AddCommand));
            var nascondiSeQuantita = new DataTrigger(typeof(SfButton))
            {
                Binding = new Binding(nameof(DettaglioArticoloViewModel.IsVisibleQuantita)),
                Value = true
            };
            nascondiSeQuantita.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            aggiungi.Triggers.Add(nascondiSeQuantita);
            contenuto.Children.Add(aggiungi);

            // Il comando di scuotimento viene passato al view model
            ShakeCommand = new Command(async () => await ScuotiQuantita());
            // ShakeCommand is assigned before the binding so that OneWayToSource pushes this
            // command into ShakeCommandQ whenever the binding applies, including when the
            // BindingContext is set after construction.
            this.SetBinding(ShakeCommandProperty, nameof(DettaglioArticoloViewModel.ShakeCommandQ), BindingMode.OneWayToSource);

            // Wrapping in a ScrollView lets a long description or a small screen scroll rather
            // than clip the buttons.
            Content = new ScrollView { Content = contenuto };
        }

        private async Task ScuotiQuantita()
        {
            // Returns without animating if the label has not been created yet.
            if (quantitaLabel == null)
                return;

            // Each step takes 50 ms and is awaited, so the five moves run in sequence for 250 ms
            // in all: left 10, right 10, left 6, right 6, then back to 0, a damped shake that ends
            // at the label's original position.
            const uint durata = 50;
            await quantitaLabel.TranslateTo(-10, 0, durata);
            await quantitaLabel.TranslateTo(10, 0, durata);
            await quantitaLabel.TranslateTo(-6, 0, durata);
            await quantitaLabel.TranslateTo(6, 0, durata);
            await quantitaLabel.TranslateTo(0, 0, durata);
        }
    }
}
