/*
 * Builds, in code, the view for one row of a list, showing an item's image, description, duration,
 * extra info, photo badge and price range, and wraps it in a DataTemplate.
 * CreatePrestazioneTemplate assembles the row from styled labels and tinted small icons made by
 * helper methods. Text comes either from item properties or from translated bindings. Colors,
 * fonts and converters are resolved first from the page's resources and then from the
 * application's. Tapping a row runs SelectItemCommand on the nearest ancestor
 * ListinoPrestazioniViewModel, passing the row's own item as the parameter.
 */
using Evdevio.Converters;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.ViewModels;
using FFImageLoading.Svg.Forms;
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        public ListinoPrestazioni()
        {
            // InitializeComponent loads the compiled XAML half of this partial class; the row
            // template is only built when CreatePrestazioneTemplate is called.
            InitializeComponent();
        }        

        DataTemplate CreatePrestazioneTemplate()
        {
            // The factory runs once for each row the list realizes, so every row gets its own view
            // tree and takes its item as BindingContext.
            return new DataTemplate(() =>
            {
                // Column 0 is fixed at 40 for the icon, column 1 takes the remaining width for the
                // details, and column 2 sizes to the price; row 1 is auto-sized and only holds the
                // separator.
                var itemGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 60,
                    Margin = new Thickness(0, 0, 0, 5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var tap = new TapGestureRecognizer();
                // The row's BindingContext is the item, so the command is found by walking up to
                // the first ancestor whose BindingContext is a ListinoPrestazioniViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ListinoPrestazioniViewModel))));
                // The "." path passes the bound item itself as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                itemGrid.GestureRecognizers.Add(tap);

                var icona = new SvgCachedImage
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleToViewSize = true
                };
                // Spanning both rows keeps the icon centered over the full row height, including
                // the separator row.
                Grid.SetRowSpan(icona, 2);
                IconTintColorEffect.SetTintColor(icona, GetResource<Color>("ColoreIcone"));
                // The image comes from the item's Immagine property, while the tint is shared by
                // all rows.
                icona.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Immagine");
                itemGrid.Children.Add(icona);

                var dettagliGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(5, 0, 2, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // The details grid sits in the middle column, and its default row 0 is the star
                // row of the outer grid.
                Grid.SetColumn(dettagliGrid, 1);

                var descrizione = CreateLabel(NamedSize.Small);
                descrizione.Margin = new Thickness(0, 5, 5, 0);
                descrizione.HorizontalOptions = LayoutOptions.StartAndExpand;
                descrizione.VerticalOptions = LayoutOptions.Center;
                descrizione.HorizontalTextAlignment = TextAlignment.Start;
                // Long descriptions are cut off with a trailing ellipsis after two lines.
                descrizione.LineBreakMode = LineBreakMode.TailTruncation;
                descrizione.MaxLines = 2;
                descrizione.SetBinding(Label.TextProperty, "Descrizione");
                dettagliGrid.Children.Add(descrizione);

                var infoStack = new StackLayout
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(infoStack, 1);

                var durataStack = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                // The clock and minutes are hidden unless NMinuti is greater than zero.
                durataStack.SetBinding(VisualElement.IsVisibleProperty, "NMinuti", converter: new MoreThanZeroToBoolConverter());
                durataStack.Children.Add(CreateSmallIcon("resource://Evdevio.Resources.clockmini.svg", LayoutOptions.Start));

                var durata = CreateLabel(NamedSize.Small);
                durata.VerticalOptions = LayoutOptions.Center;
                // For example, NMinuti = 30 renders " 30 min." beside the clock icon.
                durata.SetBinding(Label.TextProperty, "NMinuti", stringFormat: " {0} min.");
                durataStack.Children.Add(durata);
                infoStack.Children.Add(durataStack);

                var descrizioneLungaStack = new StackLayout
                {
                    Spacing = 2,
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                // The tag badge appears only when the NotEmptyStringToBool converter from
                // resources accepts DescrizioneLunga; its label shows translated text, not the
                // description itself.
                descrizioneLungaStack.SetBinding(VisualElement.IsVisibleProperty, "DescrizioneLunga",
                    converter: GetResource<IValueConverter>("NotEmptyStringToBool"));
                descrizioneLungaStack.Children.Add(CreateSmallIcon("resource://Evdevio.Resources.tag.svg", LayoutOptions.Start));

                var info = CreateLabel(NamedSize.Small);
                info.VerticalOptions = LayoutOptions.Center;
                info.SetBinding(Label.TextProperty, Translate("Info"));
                descrizioneLungaStack.Children.Add(info);
                infoStack.Children.Add(descrizioneLungaStack);

                // The container always stays visible; only the photo icon inside it is toggled.
                var fotoStack = new StackLayout
                {
                    IsVisible = true,
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                var foto = CreateSmallIcon("resource://Evdevio.Resources.photos.svg", LayoutOptions.End);
                // ConFoto is bound straight to IsVisible with no converter, so it has to yield a
                // bool.
                foto.SetBinding(VisualElement.IsVisibleProperty, "ConFoto");
                fotoStack.Children.Add(foto);
                infoStack.Children.Add(fotoStack);

                dettagliGrid.Children.Add(infoStack);
                itemGrid.Children.Add(dettagliGrid);

                var prezzoStack = new StackLayout
                {
                    Spacing = 2,
                    Margin = new Thickness(0, 0, 15, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(prezzoStack, 2);
                // The whole price area is hidden unless Prezzo is greater than zero.
                prezzoStack.SetBinding(VisualElement.IsVisibleProperty, "Prezzo", converter: new MoreThanZeroToBoolConverter());

                // The "Da" and "A" labels and the second amount are shown only when PrezzoMax is
                // greater than zero. With PrezzoMax 35 and Prezzo 20, the row reads as a range
                // from 20 to 35; with PrezzoMax 0, only the single price and the currency symbol
                // are shown.
                var daLabel = CreateLabel(NamedSize.Micro);
                daLabel.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
                daLabel.VerticalOptions = LayoutOptions.Center;
                daLabel.SetBinding(Label.TextProperty, Translate("Da"));
                prezzoStack.Children.Add(daLabel);

                var prezzo = CreateLabel(NamedSize.Medium);
                prezzo.SetBinding(VisualElement.IsVisibleProperty, "Prezzo", converter: new MoreThanZeroToBoolConverter());
                prezzo.SetBinding(Label.TextProperty, "Prezzo");
                prezzoStack.Children.Add(prezzo);

                var aLabel = CreateLabel(NamedSize.Micro);
                aLabel.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
                aLabel.VerticalTextAlignment = TextAlignment.Center;
                aLabel.SetBinding(Label.TextProperty, Translate("A"));
                prezzoStack.Children.Add(aLabel);

                var prezzoMax = CreateLabel(NamedSize.Medium);
                prezzoMax.SetBinding(VisualElement.IsVisibleProperty, "PrezzoMax", converter: new MoreThanZeroToBoolConverter());
                prezzoMax.SetBinding(Label.TextProperty, "PrezzoMax");
                prezzoStack.Children.Add(prezzoMax);

                var euro = CreateLabel(NamedSize.Medium);
                euro.SetBinding(VisualElement.IsVisibleProperty, "Prezzo");
                euro.SetBinding(Label.TextProperty, Translate("SimboloEuro"));
                prezzoStack.Children.Add(euro);

                itemGrid.Children.Add(prezzoStack);

                var separatore = new BoxView
                {
                    HeightRequest = 0.5,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Color = GetResource<Color>("ColoreBarraSeparazione")
                };
                // The separator sits in the auto row and spans all three columns, so it runs the
                // full width under the row's content.
                Grid.SetRow(separatore, 1);
                Grid.SetColumnSpan(separatore, 3);
                itemGrid.Children.Add(separatore);

                return itemGrid;
            });
        }

        SvgCachedImage CreateSmallIcon(string source, LayoutOptions horizontalOptions)
        {
            var image = new SvgCachedImage
            {
                WidthRequest = 10,
                HeightRequest = 10,
                Margin = new Thickness(0),
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.Center,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source)
            };
            IconTintColorEffect.SetTintColor(image, GetResource<Color>("ColoreIcone"));
            return image;
        }

        Label CreateLabel(NamedSize size)
        {
            // Every label shares the font family and text color from resources. Its size comes
            // from Device.GetNamedSize, so the platform decides the actual points for each
            // NamedSize.
            return new Label
            {
                FontFamily = GetResource<string>("HelveticaNeue"),
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                TextColor = GetResource<Color>("ColoreTesto")
            };
        }

        static BindingBase Translate(string text)
        {
            // Uses the markup extension outside XAML by calling ProvideValue directly with no
            // service provider. The result is a binding that yields the localized text for the
            // given key.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        T GetResource<T>(string key)
        {
            // Resources defined on the page take precedence over application-wide ones with the
            // same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // If the key is missing here too, the application dictionary's indexer throws rather
            // than returning a default.
            return (T)Application.Current.Resources[key];
        }
    }
}
