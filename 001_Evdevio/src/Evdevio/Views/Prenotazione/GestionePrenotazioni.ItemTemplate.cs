/*
 * Builds in code the row view for one booking in the bookings list. Each row is a five-column,
 * four-row grid whose controls are bound to the item in its BindingContext: Locked, DataOra,
 * Immagine, Prestazione, Note and Postazione. A tap anywhere on the row runs SelectItemCommand
 * from the page's view model, with the item as the parameter. Colors, fonts and converters come
 * through Risorsa, which looks in the page's resources first and then in the application's.
 */
using Evdevio.Converters;
using Evdevio.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Evdevio.Views
{
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Prenotazione\\GestionePrenotazioni.xaml")]
    public partial class GestionePrenotazioni : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// No control exists until the list instantiates the template. Each call of the lambda
        /// builds a separate set of controls, so no row shares views with another.
        /// </summary>
        private DataTemplate CreaTemplatePrenotazione()
        {
            return new DataTemplate(() =>
            {
                var griglia = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The star columns split 1:2:2.5:5 whatever width is left after the 40-unit column
                // 3, since spacing is zero. For example, with 345 units, 305 remain over 10.5
                // parts, about 29 each. That gives columns 0, 1, 2 and 4 roughly 29, 58, 73 and
                // 145 units.
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                griglia.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                // Rows 0-2 are auto-sized and hold the content, whose controls all span those
                // three rows. Row 3 is reserved for the separator.
                for (int riga = 0; riga < 4; riga++)
                {
                    griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var tocco = new TapGestureRecognizer();
                // The row's own BindingContext is the booking item, so the command is sought
                // upward on the first ancestor whose BindingContext is a
                // GestionePrenotazioniViewModel. Without that relative source, the binding would
                // look for SelectItemCommand on the item itself.
                tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(GestionePrenotazioniViewModel))));
                // Binding to "." passes the whole item bound to the row as the command parameter.
                tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                griglia.GestureRecognizers.Add(tocco);

                // Icona lucchetto per le prenotazioni bloccate
                var lucchetto = new SvgCachedImage
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // The padlock and the trash icon both sit in column 0 across rows 0-2, in the same
                // cell. Which one appears depends only on the visibility bindings below.
                Grid.SetRowSpan(lucchetto, 3);
                // Visible when the item's Locked value is true.
                lucchetto.SetBinding(VisualElement.IsVisibleProperty, new Binding("Locked"));
                // The tint is set through the toolkit effect's attached property. The cast throws
                // if the resource found under that key is not a Color.
                lucchetto.SetValue(IconTintColorEffect.TintColorProperty, (Color)Risorsa("ColoreIcone"));
                lucchetto.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Evdevio.Resources.lock.svg");
                griglia.Children.Add(lucchetto);

                // Icona cestino per le prenotazioni eliminabili
                var cestino = new SvgCachedImage
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRowSpan(cestino, 3);
                // Uses the same Locked flag as the padlock, passed through NotBooleanConverter, so
                // the two icons are driven by one property.
                cestino.SetBinding(VisualElement.IsVisibleProperty, new Binding("Locked", converter: new NotBooleanConverter()));
                cestino.SetValue(IconTintColorEffect.TintColorProperty, (Color)Risorsa("ColoreIcone"));
                cestino.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Evdevio.Resources.garbage.svg");
                griglia.Children.Add(cestino);

                // Data: giorno della settimana, giorno e mese
                var data = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The date stack fills column 1 and is vertically centered across rows 0-2.
                Grid.SetRowSpan(data, 3);
                Grid.SetColumn(data, 1);

                var giornoSettimana = new Label
                {
                    Margin = new Thickness(5, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                // The weekday, day and month labels all bind the same DataOra value. Each one
                // applies a different converter taken from the resources.
                giornoSettimana.SetBinding(Label.TextProperty,
                    new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToWeekDayString")));
                data.Children.Add(giornoSettimana);

                var giorno = new Label
                {
                    Margin = new Thickness(5, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                giorno.SetBinding(Label.TextProperty,
                    new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToDayString")));
                data.Children.Add(giorno);

                var mese = new Label
                {
                    Margin = new Thickness(5, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                mese.SetBinding(Label.TextProperty,
                    new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToMonthString")));
                data.Children.Add(mese);
                griglia.Children.Add(data);

                // Orario
                var cornice = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };
                // The Frame is transparent, shadowless and unpadded. It only hosts the time label
                // in column 2, centered vertically across the three rows.
                Grid.SetRowSpan(cornice, 3);
                Grid.SetColumn(cornice, 2);

                var orario = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                orario.SetBinding(Label.TextProperty,
                    new Binding("DataOra", converter: (IValueConverter)Risorsa("DateTimeOffsetToTimeString")));
                cornice.Content = orario;
                griglia.Children.Add(cornice);

                // Immagine della prestazione
                var immagine = new SvgCachedImage
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true
                };
                // Column 3 is the fixed 40-unit column. The 30x30 image is centered in it, leaving
                // about 5 units on each side.
                Grid.SetRowSpan(immagine, 3);
                Grid.SetColumn(immagine, 3);
                immagine.SetValue(IconTintColorEffect.TintColorProperty, (Color)Risorsa("ColoreIcone"));
                // SourceProperty is declared on CachedImage, which SvgCachedImage inherits. The
                // image therefore changes with the item's Immagine property.
                immagine.SetBinding(CachedImage.SourceProperty, new Binding("Immagine"));
                griglia.Children.Add(immagine);

                // Dettagli: prestazione, note e postazione
                var dettagli = new StackLayout();
                // The details stack takes column 4, the widest star column.
                Grid.SetRowSpan(dettagli, 3);
                Grid.SetColumn(dettagli, 4);

                // MaxLines = 1 keeps each detail label to a single line, so the row height stays
                // bounded by the three stacked lines.
                var prestazione = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    MaxLines = 1,
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                prestazione.SetBinding(Label.TextProperty, new Binding("Prestazione"));
                dettagli.Children.Add(prestazione);

                var note = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                note.SetBinding(Label.TextProperty, new Binding("Note"));
                dettagli.Children.Add(note);

                var postazione = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = (string)Risorsa("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    TextColor = (Color)Risorsa("ColoreTesto")
                };
                postazione.SetBinding(Label.TextProperty, new Binding("Postazione"));
                dettagli.Children.Add(postazione);
                griglia.Children.Add(dettagli);

                // Barra di separazione
                var separatore = new BoxView
                {
                    HeightRequest = 0.5,
                    Margin = new Thickness(0, 10, 0, 5),
                    BackgroundColor = (Color)Risorsa("ColoreBarraSeparazione")
                };
                // The separator sits alone in row 3 and spans all five columns, drawing a 0.5-high
                // line under every row. Its 10 top and 5 bottom margins also space consecutive
                // rows.
                Grid.SetRow(separatore, 3);
                Grid.SetColumnSpan(separatore, 5);
                griglia.Children.Add(separatore);

                // The grid is the root view of the row, so the tap recognizer added earlier covers
                // every cell.
                return griglia;
            });
        }

        /// <summary>
        /// Resolves a resource key in two tiers, page first and then application, so the page can
        /// override an application-wide value. Callers cast the result directly, so a value of the
        /// wrong type throws at the cast.
        /// </summary>
        private object Risorsa(string chiave)
        {
            // The page dictionary can be null, and the null check skips straight to the
            // application lookup in that case.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
            {
                return valore;
            }
            // This requires Application.Current to be set. The ResourceDictionary indexer throws
            // KeyNotFoundException when the key is missing here too, so a missing key fails while
            // the row is being built.
            return Application.Current.Resources[chiave];
        }
    }
}
