/*
 * Builds one tappable list row in code for the Prenota page: a Grid whose children bind to the
 * row's data item, plus a tap that sends that item to SelectItemCommand on the enclosing
 * PrenotaViewModel. Pairs of views bound to "Attivo", one directly and one through
 * NotBooleanConverter, switch the row between a neutral look and an accent-tinted look. Price
 * labels show or hide depending on "Prezzo" and "PrezzoMax". The helpers below supply a shared
 * label style, resource lookup that falls back from the page to the application, translated text
 * bindings and SVG images loaded from embedded resources.
 */
using Evdevio.Converters;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.ViewModels;
using FFImageLoading.Svg.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// Hex colour for the active dot and the tint of the active image.
        /// </summary>
        private const string AccentColor = "#C19556";

        /// <summary>
        /// Every binding uses a path relative to the grid's BindingContext, so the row shows data
        /// only once it receives a context exposing Attivo, Pacchetto, Immagine, Descrizione,
        /// ColoreTesto, NMinuti, Prezzo and PrezzoMax.
        /// </summary>
        private Grid CreatePrestazioneItem()
        {
            // Column widths are 5 for the dot, 50 for the image, star for the description and auto
            // for the price. A child given no Grid.SetColumn lands in column 0.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 5 },
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var tap = new TapGestureRecognizer();
            // The grid's own BindingContext is the item, so the command is looked up on the
            // nearest ancestor whose BindingContext is a PrenotaViewModel. The "." parameter then
            // passes the item itself to that command.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // The dot and the package icon both sit in column 0. The dot is centred, and the icon
            // is pinned to the top with a 10-unit margin.
            var activeDot = new Ellipse
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Fill = new SolidColorBrush(Color.FromHex(AccentColor))
            };
            activeDot.SetBinding(VisualElement.IsVisibleProperty, "Attivo");
            grid.Children.Add(activeDot);

            var packageIcon = new SvgCachedImage
            {
                WidthRequest = 10,
                HeightRequest = 10,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Source = LoadResourceSvg("package.svg")
            };
            packageIcon.SetBinding(VisualElement.IsVisibleProperty, "Pacchetto");
            grid.Children.Add(packageIcon);

            // This image and activeImage share column 1 and the same "Immagine" source. Their
            // opposite "Attivo" bindings make only one of them visible at a time, so the visible
            // difference is the tint.
            var inactiveImage = new SvgCachedImage
            {
                WidthRequest = 55,
                HeightRequest = 55,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(inactiveImage, 1);
            inactiveImage.SetBinding(VisualElement.IsVisibleProperty, "Attivo", converter: new NotBooleanConverter());
            // Uses the "ColoreIcone" resource, whereas the active image uses AccentColor.
            IconTintColorEffect.SetTintColor(inactiveImage, FindResource<Color>("ColoreIcone"));
            inactiveImage.SetBinding(SvgCachedImage.SourceProperty, "Immagine");
            grid.Children.Add(inactiveImage);

            var activeImage = new SvgCachedImage
            {
                WidthRequest = 55,
                HeightRequest = 55,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(activeImage, 1);
            activeImage.SetBinding(VisualElement.IsVisibleProperty, "Attivo");
            IconTintColorEffect.SetTintColor(activeImage, Color.FromHex(AccentColor));
            activeImage.SetBinding(SvgCachedImage.SourceProperty, "Immagine");
            grid.Children.Add(activeImage);

            var descriptionStack = new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 15),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(descriptionStack, 2);

            // Long descriptions are cut to two lines, with the ellipsis at the end.
            var descriptionLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = FindResource<string>("HelveticaNeue"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            descriptionLabel.SetBinding(Label.TextColorProperty, "ColoreTesto");
            descriptionLabel.SetBinding(Label.TextProperty, "Descrizione");
            descriptionStack.Children.Add(descriptionLabel);

            var durationStack = new StackLayout
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // This clock pair works like the image pair above. clockGoldIcon gets no tint effect
            // and uses its own SVG instead.
            var clockIcon = new SvgCachedImage
            {
                WidthRequest = 10,
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.Start,
                Source = LoadResourceSvg("clock.svg")
            };
            clockIcon.SetBinding(VisualElement.IsVisibleProperty, "Attivo", converter: new NotBooleanConverter());
            IconTintColorEffect.SetTintColor(clockIcon, FindResource<Color>("ColoreIcone"));
            durationStack.Children.Add(clockIcon);

            var clockGoldIcon = new SvgCachedImage
            {
                WidthRequest = 10,
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.Start,
                Source = LoadResourceSvg("clockgold.svg")
            };
            clockGoldIcon.SetBinding(VisualElement.IsVisibleProperty, "Attivo");
            durationStack.Children.Add(clockGoldIcon);

            var durationLabel = CreateStyledLabel(NamedSize.Micro);
            durationLabel.VerticalTextAlignment = TextAlignment.Start;
            // An NMinuti of 30, for example, displays as "30 min.".
            durationLabel.SetBinding(Label.TextProperty, "NMinuti", stringFormat: "{0} min.");
            durationStack.Children.Add(durationLabel);

            descriptionStack.Children.Add(durationStack);
            grid.Children.Add(descriptionStack);

            var priceStack = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(0, 15, 0, 15),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(priceStack, 3);
            // Visibility of the whole price block depends on Prezzo. The "Da", "A" and
            // maximum-price labels depend on PrezzoMax. Together they give either "Da Prezzo A
            // PrezzoMax" or just "Prezzo", each followed by the translated currency symbol.
            priceStack.SetBinding(VisualElement.IsVisibleProperty, "Prezzo", converter: new MoreThanZeroToBoolConverter());

            var fromLabel = CreateStyledLabel(NamedSize.Small);
            fromLabel.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
            // Translate returns a binding rather than a string, so the text is set through
            // SetBinding.
            fromLabel.SetBinding(Label.TextProperty, Translate("Da"));
            priceStack.Children.Add(fromLabel);

            var priceLabel = CreateStyledLabel(NamedSize.Medium);
            priceLabel.SetBinding(Label.TextProperty, "Prezzo");
            priceStack.Children.Add(priceLabel);

            var toLabel = CreateStyledLabel(NamedSize.Small);
            toLabel.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
            toLabel.SetBinding(Label.TextProperty, Translate("A"));
            priceStack.Children.Add(toLabel);

            var maxPriceLabel = CreateStyledLabel(NamedSize.Medium);
            maxPriceLabel.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
            maxPriceLabel.SetBinding(Label.TextProperty, "PrezzoMax");
            priceStack.Children.Add(maxPriceLabel);

            var currencyLabel = CreateStyledLabel(NamedSize.Medium);
            currencyLabel.SetBinding(Label.TextProperty, Translate("SimboloEuro"));
            priceStack.Children.Add(currencyLabel);

            grid.Children.Add(priceStack);

            return grid;
        }

        /// <summary>
        /// The font size comes from the platform's value for the named size. Text colour binds to
        /// "ColoreTesto", so these labels need the same item context as the rest of the row.
        /// </summary>
        private Label CreateStyledLabel(NamedSize size)
        {
            var label = new Label
            {
                FontFamily = FindResource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(size, typeof(Label))
            };
            label.SetBinding(Label.TextColorProperty, "ColoreTesto");
            return label;
        }

        /// <summary>
        /// Looks in the page's own Resources first, then in the application's. The application
        /// indexer throws when the key is in neither dictionary, and the cast throws when the
        /// stored value is not a T.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        private static BindingBase Translate(string key)
        {
            // Calls the markup extension outside XAML and passes no service provider to
            // ProvideValue.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static ImageSource LoadResourceSvg(string fileName)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter()
                .ConvertFromInvariantString("resource://Evdevio.Resources." + fileName);
        }
    }
}
