/*
 * Builds the page in code: a back-button header, a horizontal sort strip, and a pull-to-refresh
 * list with a waiting animation over it, all bound to the view model.
 */
using Evdevio.Behaviors;
using Evdevio.Converters;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.ViewModels;
using FFImageLoading.Svg.Forms;
using Lottie.Forms;
using Prism.Mvvm;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DecimalToCurrency", new DecimalToCurrencyConverter() },
                { "DecimalToIntPart", new DecimalToIntPartConverter() },
                { "DecimalToDecimalPart", new DecimalToDecimalPartConverter() },
                { "NotEmptyStringToBool", new NotEmptyStringToBoolConverter() }
            };

            BackgroundColor = (Color)Application.Current.Resources["Nero"];
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var grigliaPagina = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["ColoreBgPagina"]
            };

            var sfumatura = new SvgCachedImage
            {
                Style = (Style)Application.Current.Resources["Sfumatura"],
                Margin = new Thickness(0, -1, 0, 0)
            };
            grigliaPagina.Children.Add(sfumatura);

            var grigliaContenuto = new Grid();
            grigliaContenuto.SetValue(Grid.RowDefinitionsProperty,
                new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("100, Auto, Auto, *"));

            // Intestazione con pulsante indietro e titolo
            var intestazione = new Grid();
            intestazione.SetValue(Grid.ColumnDefinitionsProperty,
                new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 50"));

            var pulsanteIndietro = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var comportamentoIndietro = new ViewTappedButtonBehavior();
            comportamentoIndietro.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            comportamentoIndietro.SetBinding(ViewTappedButtonBehavior.CommandProperty, "BackCommand");
            pulsanteIndietro.Behaviors.Add(comportamentoIndietro);

            var iconaIndietro = new SvgCachedImage
            {
                Style = (Style)Application.Current.Resources["Back"],
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Evdevio.Resources.back.svg")
            };
            pulsanteIndietro.Children.Add(iconaIndietro);
            intestazione.Children.Add(pulsanteIndietro);

            var titolo = new Label
            {
                Style = (Style)Application.Current.Resources["Titolo"]
            };
            Grid.SetColumn(titolo, 1);
            titolo.SetBinding(Label.TextProperty,
                ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Listino" }).ProvideValue(null));
            intestazione.Children.Add(titolo);
            grigliaContenuto.Children.Add(intestazione);

            // Scelta dell'ordinamento
            var scrollOrdinamenti = new ScrollView
            {
                HeightRequest = 50,
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = ScrollOrientation.Horizontal
            };
            Grid.SetRow(scrollOrdinamenti, 2);

            var listaOrdinamenti = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            listaOrdinamenti.SetBinding(BindableLayout.ItemsSourceProperty, "ListaOrdinamenti");
            BindableLayout.SetItemTemplate(listaOrdinamenti, new DataTemplate(CreaElementoOrdinamento));
            scrollOrdinamenti.Content = listaOrdinamenti;
            grigliaContenuto.Children.Add(scrollOrdinamenti);

            // Elenco delle prestazioni
            var aggiornamento = new RefreshView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RefreshColor = (Color)Application.Current.Resources["Giallo"]
            };
            Grid.SetRow(aggiornamento, 3);
            aggiornamento.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            aggiornamento.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var listaPrestazioni = new CollectionView
            {
                Margin = new Thickness(20, 20, 0, 0),
                SelectionMode = SelectionMode.None,
                ItemTemplate = CreatePrestazioneTemplate()
            };
            Grid.SetRow(listaPrestazioni, 2);
            listaPrestazioni.SetBinding(ItemsView.ItemsSourceProperty, "ListaDaVisualizzare");
            aggiornamento.Content = listaPrestazioni;
            grigliaContenuto.Children.Add(aggiornamento);

            // Animazione di attesa
            var attesa = new AnimationView
            {
                Style = (Style)Application.Current.Resources["Waiting"],
                WidthRequest = 250,
                HeightRequest = 250,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(attesa, 2);
            Grid.SetRowSpan(attesa, 2);
            attesa.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");
            attesa.SetBinding(VisualElement.IsEnabledProperty, "IsWaiting");
            grigliaContenuto.Children.Add(attesa);

            grigliaPagina.Children.Add(grigliaContenuto);
            Content = grigliaPagina;
        }
    }
}
