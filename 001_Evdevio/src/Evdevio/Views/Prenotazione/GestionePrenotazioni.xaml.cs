/*
 * Builds the bookings page entirely in code and lets Prism attach its view model; the list and the
 * empty-state label share row 2 and swap visibility through the negated and plain ListaVuota
 * bindings, while the waiting animation covers all three rows.
 */
using Evdevio.Behaviors;
using Evdevio.Converters;
using Evdevio.Helpers;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionePrenotazioni : ContentPage
    {
        public GestionePrenotazioni()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DateTimeOffsetToWeekDayString", new DateTimeOffsetToWeekDayStringShortConverter() },
                { "DateTimeOffsetToDayString", new DateTimeOffsetToDayStringConverter() },
                { "DateTimeOffsetToMonthString", new DateTimeOffsetToMonthStringConverter() },
                { "DateTimeOffsetToTimeString", new DateTimeOffsetToTimeStringConverter() }
            };

            BackgroundColor = Risorsa<Color>("Nero");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var sfondo = new Grid { BackgroundColor = Risorsa<Color>("ColoreBgPagina") };
            sfondo.Children.Add(new SvgCachedImage { Style = Risorsa<Style>("Sfumatura") });

            var contenuto = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(100) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            var swipeIndietro = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right,
                Command = new Prism.Navigation.Xaml.NavigateToExtension { Name = "MainPage", SourcePage = this }
            };
            contenuto.GestureRecognizers.Add(swipeIndietro);

            var intestazione = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            var pulsanteIndietro = new Grid { HorizontalOptions = LayoutOptions.EndAndExpand };
            var tapIndietro = new ViewTappedButtonBehavior();
            tapIndietro.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            tapIndietro.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            pulsanteIndietro.Behaviors.Add(tapIndietro);
            var iconaIndietro = new SvgCachedImage { Style = Risorsa<Style>("Back") };
            iconaIndietro.SetValue(SvgCachedImage.SourceProperty, ImmagineSvg("resource://Evdevio.Resources.back.svg"));
            pulsanteIndietro.Children.Add(iconaIndietro);
            intestazione.Children.Add(pulsanteIndietro);

            var titolo = new Label { Style = Risorsa<Style>("Titolo") };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty, Traduci("LeMie"));
            intestazione.Children.Add(titolo);
            contenuto.Children.Add(intestazione);

            var sottotitolo = new Label
            {
                Style = Risorsa<Style>("Titolo"),
                Margin = new Thickness(0, -17, 0, 0)
            };
            Grid.SetRow(sottotitolo, 1);
            sottotitolo.SetBinding(Label.TextProperty, Traduci("Prenotazioni"));
            contenuto.Children.Add(sottotitolo);

            var listaPrenotazioni = new StackLayout { Margin = new Thickness(5, 0, 5, 0) };
            Grid.SetRow(listaPrenotazioni, 2);
            listaPrenotazioni.SetBinding(IsVisibleProperty, new Binding("ListaVuota", converter: new NotBooleanConverter()));

            var messaggioCancellazione = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Risorsa<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Risorsa<Color>("ColoreTesto")
            };
            messaggioCancellazione.SetBinding(Label.TextProperty, Traduci("CancellaPrenotazioneMsg"));
            listaPrenotazioni.Children.Add(messaggioCancellazione);

            var aggiornamento = new RefreshView
            {
                Margin = new Thickness(25, 25, 0, 0),
                RefreshColor = Risorsa<Color>("Giallo")
            };
            aggiornamento.SetBinding(RefreshView.IsRefreshingProperty, "IsWaiting");
            aggiornamento.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var elenco = new CollectionView
            {
                BackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.None,
                ItemTemplate = CreaTemplatePrenotazione()
            };
            elenco.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            aggiornamento.Content = elenco;
            listaPrenotazioni.Children.Add(aggiornamento);
            contenuto.Children.Add(listaPrenotazioni);

            var listaVuota = new StackLayout { Margin = new Thickness(5, 0, 0, 0) };
            Grid.SetRow(listaVuota, 2);
            listaVuota.SetBinding(IsVisibleProperty, "ListaVuota");
            var nessunaPrenotazione = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Risorsa<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Risorsa<Color>("Giallo")
            };
            nessunaPrenotazione.SetBinding(Label.TextProperty, Traduci("NessunaPrenotazione"));
            listaVuota.Children.Add(nessunaPrenotazione);
            contenuto.Children.Add(listaVuota);

            var pulsanteAggiungi = new SvgCachedImage
            {
                Style = Risorsa<Style>("Plus"),
                Margin = new Thickness(0, 0, 20, 20),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(pulsanteAggiungi, 2);
            pulsanteAggiungi.SetBinding(IsVisibleProperty, "IsVisiblePrenota");
            pulsanteAggiungi.SetValue(SvgCachedImage.SourceProperty, ImmagineSvg("resource://Evdevio.Resources.plus.svg"));
            var tapAggiungi = new ViewTappedButtonBehavior();
            tapAggiungi.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            tapAggiungi.SetBinding(ViewTappedButtonBehavior.CommandProperty, "AddCommand");
            pulsanteAggiungi.Behaviors.Add(tapAggiungi);
            contenuto.Children.Add(pulsanteAggiungi);

            var attesa = new AnimationView { Style = Risorsa<Style>("Waiting") };
            Grid.SetRowSpan(attesa, 3);
            attesa.SetBinding(IsVisibleProperty, "IsWaiting");
            attesa.SetBinding(IsEnabledProperty, "IsWaiting");
            contenuto.Children.Add(attesa);

            sfondo.Children.Add(contenuto);
            Content = sfondo;
        }

        private static T Risorsa<T>(string chiave)
        {
            var valore = Application.Current.Resources[chiave];
            // OnPlatform values convert implicitly to the current platform's value; other
            // resources are cast directly.
            if (valore is OnPlatform<T> perPiattaforma)
                return perPiattaforma;
            return (T)valore;
        }

        private static BindingBase Traduci(string chiave)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = chiave }).ProvideValue(null);
        }

        private static object ImmagineSvg(string percorso)
        {
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(percorso);
        }
    }
}
