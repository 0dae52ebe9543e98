/*
 * Builds in code the view for each document row: a five-column, four-row grid with quantity and
 * description on the left, three captioned lines for price, discount and amount, and a gold
 * divider underneath. Every label comes from CreaEtichetta, and the font family and gold colour
 * are looked up through Risorsa, which checks page resources before application resources. Text
 * bindings name RigaDocumento properties, so each row's binding context is expected to supply
 * them.
 */
using Evdevio.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioDocumento : ContentPage
    {

        public DettaglioDocumento()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read returns a new DataTemplate. The framework calls CreaRigaDocumento once for
        /// each item it renders, so no view is shared between rows.
        /// </summary>
        private DataTemplate RigaDocumentoTemplate => new DataTemplate(CreaRigaDocumento);

        /// <summary>
        /// Values are bound rather than copied in, so one method serves any row object set as
        /// binding context.
        /// </summary>
        private View CreaRigaDocumento()
        {
            // Named sizes are read each time a row is built and give the platform's Micro and
            // Small label sizes.
            double micro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            double piccolo = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // The cast requires the resource to hold a Color. Any other type fails here, before
            // the grid is built.
            Color oro = (Color)Risorsa("ColoreTestiOro");

            // Columns are 0 for quantity, 1 for description (taking the remaining width), 2 for
            // captions, 3 for symbols and 4 for values at a fixed 50 units. Rows 0 to 2 hold
            // price, discount and amount, and row 3 holds the divider.
            var griglia = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(50) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Quantity uses a fixed font size of 25 rather than a named size.
            var quantita = CreaEtichetta(25, Color.White);
            quantita.Margin = new Thickness(0);
            quantita.HorizontalOptions = LayoutOptions.Center;
            quantita.VerticalOptions = LayoutOptions.Center;
            quantita.SetBinding(Label.TextProperty, nameof(RigaDocumento.Quantita));
            griglia.Children.Add(quantita, 0, 0);
            // Spanning rows 0 to 2 centres the quantity vertically against the three value lines.
            Grid.SetRowSpan(quantita, 3);

            var descrizione = CreaEtichetta(piccolo, Color.White);
            descrizione.Margin = new Thickness(10, 0, 10, 0);
            descrizione.HorizontalOptions = LayoutOptions.StartAndExpand;
            descrizione.VerticalOptions = LayoutOptions.Center;
            descrizione.SetBinding(Label.TextProperty, nameof(RigaDocumento.Descrizione));
            griglia.Children.Add(descrizione, 1, 0);
            // Like quantity, the description spans the three value rows; in the star column it
            // gets whatever width the other columns leave.
            Grid.SetRowSpan(descrizione, 3);

            var titoloPrezzo = CreaEtichetta(micro, oro);
            titoloPrezzo.Margin = new Thickness(0);
            titoloPrezzo.HorizontalOptions = LayoutOptions.Start;
            titoloPrezzo.VerticalOptions = LayoutOptions.Center;
            titoloPrezzo.Text = "Prezzo";
            griglia.Children.Add(titoloPrezzo, 2, 0);

            var valutaPrezzo = CreaEtichetta(micro, Color.White);
            valutaPrezzo.Margin = new Thickness(5, 0, 0, 0);
            valutaPrezzo.VerticalOptions = LayoutOptions.Center;
            // Symbols sit in their own Auto column, so that column is as wide as the widest symbol
            // and every value in column 4 starts at the same position.
            valutaPrezzo.Text = "€";
            griglia.Children.Add(valutaPrezzo, 3, 0);

            var prezzo = CreaEtichetta(micro, Color.White);
            prezzo.Margin = new Thickness(5, 0, 5, 0);
            prezzo.VerticalOptions = LayoutOptions.Center;
            prezzo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Prezzo));
            griglia.Children.Add(prezzo, 4, 0);

            var titoloSconto = CreaEtichetta(micro, oro);
            titoloSconto.HorizontalOptions = LayoutOptions.Start;
            titoloSconto.VerticalOptions = LayoutOptions.Center;
            titoloSconto.Text = "Sconto";
            griglia.Children.Add(titoloSconto, 2, 1);

            var percentuale = CreaEtichetta(micro, Color.White);
            percentuale.Margin = new Thickness(5, 0, 0, 0);
            percentuale.VerticalOptions = LayoutOptions.Center;
            percentuale.Text = "%";
            griglia.Children.Add(percentuale, 3, 1);

            var sconto = CreaEtichetta(micro, Color.White);
            sconto.Margin = new Thickness(5, 0, 5, 0);
            sconto.VerticalOptions = LayoutOptions.Center;
            sconto.SetBinding(Label.TextProperty, nameof(RigaDocumento.Sconto));
            griglia.Children.Add(sconto, 4, 1);

            var titoloImporto = CreaEtichetta(micro, oro);
            titoloImporto.HorizontalOptions = LayoutOptions.Start;
            titoloImporto.VerticalOptions = LayoutOptions.Center;
            titoloImporto.Text = "Importo";
            griglia.Children.Add(titoloImporto, 2, 2);

            var valutaImporto = CreaEtichetta(micro, Color.White);
            valutaImporto.Margin = new Thickness(5, 0, 0, 0);
            valutaImporto.VerticalOptions = LayoutOptions.Center;
            valutaImporto.Text = "€";
            griglia.Children.Add(valutaImporto, 3, 2);

            var importo = CreaEtichetta(micro, Color.White);
            importo.Margin = new Thickness(5, 0, 5, 0);
            importo.HorizontalOptions = LayoutOptions.Start;
            importo.VerticalOptions = LayoutOptions.Center;
            importo.SetBinding(Label.TextProperty, nameof(RigaDocumento.Importo));
            griglia.Children.Add(importo, 4, 2);

            // A half-unit-high gold BoxView serves as the row divider, and its top margin keeps it
            // 5 units below the amount line.
            var separatore = new BoxView
            {
                HeightRequest = 0.5,
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Color = Color.FromHex("#C19556")
            };
            griglia.Children.Add(separatore, 0, 3);
            // Spanning all five columns makes the divider run the full row width, under quantity
            // and description too.
            Grid.SetColumnSpan(separatore, 5);

            return griglia;
        }

        /// <summary>
        /// Every label in the row gets the HelveticaNeue resource, cast to string, as its font
        /// family, plus the given size and colour.
        /// </summary>
        private Label CreaEtichetta(double dimensione, Color colore)
        {
            return new Label
            {
                FontFamily = (string)Risorsa("HelveticaNeue"),
                FontSize = dimensione,
                TextColor = colore
            };
        }

        private object Risorsa(string chiave)
        {
            // Page-level resources win, and the null check covers a page with no dictionary of its
            // own.
            if (Resources != null && Resources.TryGetValue(chiave, out var valore))
                return valore;
            // Otherwise the application dictionary's indexer is used, so a key missing there as
            // well is not handled in this method.
            return Application.Current.Resources[chiave];
        }
    }
}
