/*
 * Builds a page from compiled XAML and defines in code the view for each row of a list.
 * `LoadDataTemplate` lays out a two-column grid for each item. The left column holds an image
 * centred over a coloured square. The right column shows description, price, quantity and amount,
 * with a transparent spacer row below. Tapping a row runs the `SelectItemCommand` of the nearest
 * ancestor whose binding context is a `CarrelloViewModel`, passing the row's own item. Labels get
 * font, size and colour from one helper, and fixed captions come from a translation binding
 * helper.
 */
using Evdevio.Helpers;
using Evdevio.ViewModels;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    /// <summary>
    /// Cart page for the e-commerce section
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\ecommerce\\Carrello.xaml")]
    public partial class Carrello : ContentPage
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Carrello()
        {
            // Loads the compiled XAML for this page; named elements from the markup are not set
            // until this call has run.
            this.InitializeComponent();
        }

        #endregion

        #region Templates

        /// <summary>
        /// Item template for a single cart row
        /// </summary>
        private sealed partial class TemplateRigaCarrello
        {
            /// <summary>
            /// Builds the view for a cart row
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Column 0 is 80 wide to match the 80x80 background square. The first three rows
                // add up to 40 + 20 + 20 = 80, so the text lines sit beside that square. The Auto
                // row only holds the spacer.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 80 },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 40 },
                        new RowDefinition { Height = 20 },
                        new RowDefinition { Height = 20 },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // The recognizer sits on the whole grid, so a tap anywhere in the row, spacer
                // included, triggers it.
                var tap = new TapGestureRecognizer();
                // The relative source climbs to an ancestor whose binding context is a
                // `CarrelloViewModel`, because the row's own context is the item and has no such
                // command.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CarrelloViewModel))));
                // The "." path binds the parameter to the row's binding context, so the command
                // receives the tapped item itself.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // Only the top-left corner is rounded (20). The colour comes from a dynamic
                // resource, so a change to "ColoreBoxArticolo" repaints existing rows.
                var sfondo = new BoxView
                {
                    WidthRequest = 80,
                    HeightRequest = 80,
                    CornerRadius = new CornerRadius(20, 0, 0, 0)
                };
                // Spanning rows 0 to 2 gives the square the full 80 height of the text rows, in
                // the default column 0.
                Grid.SetRowSpan(sfondo, 3);
                sfondo.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColoreBoxArticolo");
                grid.Children.Add(sfondo);

                // A 65x65 image centred in the 80-wide cell leaves 7.5 on each side.
                // `DownsampleToViewSize` decodes the SVG at view size rather than its native size.
                var immagine = new SvgCachedImage
                {
                    WidthRequest = 65,
                    HeightRequest = 65,
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true
                };
                Grid.SetRowSpan(immagine, 3);
                immagine.SetBinding(SvgCachedImage.SourceProperty, new Binding("Immagine"));
                grid.Children.Add(immagine);

                // Row 0, column 1, with a 10 left margin so the text clears the square; `Start`
                // keeps it at the top of the 40-high row.
                var descrizione = CreaEtichetta(NamedSize.Medium, "ColoreTesto");
                Grid.SetColumn(descrizione, 1);
                descrizione.Margin = new Thickness(10, 0, 0, 0);
                descrizione.VerticalOptions = LayoutOptions.Start;
                descrizione.SetBinding(Label.TextProperty, new Binding("Descrizione"));
                grid.Children.Add(descrizione);

                // Spacing 0 puts value and currency symbol next to each other; the caption gets
                // its gap from its own 5 right margin.
                var rigaPrezzo = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(10, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(rigaPrezzo, 1);
                Grid.SetColumn(rigaPrezzo, 1);

                var etichettaPrezzo = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaPrezzo.Margin = new Thickness(0, 0, 5, 0);
                etichettaPrezzo.VerticalOptions = LayoutOptions.Start;
                etichettaPrezzo.SetBinding(Label.TextProperty, Traduci("Prezzo"));
                rigaPrezzo.Children.Add(etichettaPrezzo);

                var valorePrezzo = CreaEtichetta(NamedSize.Small, "Giallo");
                valorePrezzo.SetBinding(Label.TextProperty, new Binding("Prezzo"));
                rigaPrezzo.Children.Add(valorePrezzo);

                var euroPrezzo = CreaEtichetta(NamedSize.Small, "Giallo");
                euroPrezzo.SetBinding(Label.TextProperty, Traduci("SimboloEuro"));
                rigaPrezzo.Children.Add(euroPrezzo);

                grid.Children.Add(rigaPrezzo);

                // No `Spacing` is set here, so the default stack spacing, added to the amount
                // caption's 10 left margin, separates the quantity group from the amount group.
                var rigaDettagli = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(rigaDettagli, 2);
                Grid.SetColumn(rigaDettagli, 1);

                var gruppoQuantita = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(10, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };

                var etichettaQuantita = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaQuantita.SetBinding(Label.TextProperty, Traduci("QuantitaBreve"));
                gruppoQuantita.Children.Add(etichettaQuantita);

                var valoreQuantita = CreaEtichetta(NamedSize.Small, "Giallo");
                valoreQuantita.Margin = new Thickness(5, 0, 0, 0);
                valoreQuantita.SetBinding(Label.TextProperty, new Binding("Quantita"));
                gruppoQuantita.Children.Add(valoreQuantita);

                rigaDettagli.Children.Add(gruppoQuantita);

                var gruppoImporto = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };

                var etichettaImporto = CreaEtichetta(NamedSize.Small, "ColoreTesto");
                etichettaImporto.Margin = new Thickness(10, 0, 5, 0);
                etichettaImporto.SetBinding(Label.TextProperty, Traduci("Importo"));
                gruppoImporto.Children.Add(etichettaImporto);

                var valoreImporto = CreaEtichetta(NamedSize.Small, "Giallo");
                valoreImporto.SetBinding(Label.TextProperty, new Binding("Importo"));
                gruppoImporto.Children.Add(valoreImporto);

                var euroImporto = CreaEtichetta(NamedSize.Small, "Giallo");
                euroImporto.SetBinding(Label.TextProperty, Traduci("SimboloEuro"));
                gruppoImporto.Children.Add(euroImporto);

                rigaDettagli.Children.Add(gruppoImporto);

                grid.Children.Add(rigaDettagli);

                // The spacer spans both columns in the Auto row, whose height it sets to 20 and
                // which separates one item from the next.
                var separatore = new BoxView
                {
                    HeightRequest = 20,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(separatore, 3);
                Grid.SetColumnSpan(separatore, 2);
                grid.Children.Add(separatore);

                return grid;
            }

            /// <summary>
            /// Creates a label with the common font and the given size and colour resource
            /// </summary>
            private static Label CreaEtichetta(NamedSize dimensione, string chiaveColore)
            {
                // Font family and colour are dynamic resources, so they follow later changes to
                // the resource dictionary. Font size is read once from the named size when the
                // label is created.
                var etichetta = new Label();
                etichetta.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
                etichetta.FontSize = Device.GetNamedSize(dimensione, typeof(Label));
                etichetta.SetDynamicResource(Label.TextColorProperty, chiaveColore);
                return etichetta;
            }

            /// <summary>
            /// Returns the binding for a translated text
            /// </summary>
            private static BindingBase Traduci(string chiave)
            {
                // The translation key goes into `Text`. The returned binding is used directly as a
                // label's text binding, the same way the markup extension would be in XAML.
                var traduzione = new TranslateExtension { Text = chiave };
                // `ProvideValue` receives a null service provider, so this works only while the
                // extension's `ProvideValue` does not use the provider.
                return ((IMarkupExtension<BindingBase>)traduzione).ProvideValue(null);
            }
        }

        #endregion
    }
}
