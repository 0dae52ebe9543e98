/*
 * Builds the item template that draws each Ordinamento as a 120-unit-wide tile, with a small
 * coloured dot on top, a centred label below, and thin white vertical lines at the left and right
 * edges. The dot colour, text, text colour and line opacity all bind to properties of the item. A
 * tap runs OrdinamentoCommand on the nearest ancestor whose binding context is a PrenotaViewModel,
 * passing the tapped item. The factory lambda runs once for each item the template creates, so
 * every tile gets its own controls and tap recognizer.
 */
using Xamarin.Forms;
using Evdevio.Models;
using Evdevio.ViewModels;

namespace Evdevio.Views
{
    public partial class Prenota : ContentPage
    {
        private DataTemplate CreaTemplateOrdinamento()
        {
            return new DataTemplate(() =>
            {
                // The two Auto columns hold only the separators, so the Star middle column takes
                // the rest of the 120 width. Row 0 sizes to the dot and row 1 fills the remaining
                // height with the label.
                var griglia = new Grid
                {
                    RowSpacing = 0d,
                    ColumnSpacing = 0d,
                    WidthRequest = 120d,
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var tocco = new TapGestureRecognizer();
                // The item's binding context is the Ordinamento, not the view model. So the source
                // walks up to the first ancestor whose BindingContext is a PrenotaViewModel to
                // find the command.
                tocco.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("OrdinamentoCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaViewModel))));
                // The "." path passes this tile's whole Ordinamento as the command parameter.
                tocco.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                griglia.GestureRecognizers.Add(tocco);

                var sfera = new BoxView
                {
                    WidthRequest = 5d,
                    HeightRequest = 5d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5)
                };
                // Column 1 with the default row 0 puts the dot above the label. A 2.5 corner
                // radius on a 5x5 box makes it round.
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(Ordinamento.ColoreSfera)));
                griglia.Children.Add(sfera);

                var separatoreSinistro = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0d, 2d, 0d, 2d),
                    Color = Color.White
                };
                // The left line keeps the default column 0 and spans both rows, so it runs the
                // tile's full height less 2 units at the top and bottom.
                Grid.SetRowSpan(separatoreSinistro, 2);
                // Both lines bind to the same Opacity, so they fade together.
                separatoreSinistro.SetBinding(VisualElement.OpacityProperty, new Binding(nameof(Ordinamento.Opacity)));
                griglia.Children.Add(separatoreSinistro);

                var etichetta = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Row 1, column 1 places the text under the dot, in the stretching middle area.
                Grid.SetRow(etichetta, 1);
                Grid.SetColumn(etichetta, 1);
                etichetta.SetBinding(Label.TextColorProperty, new Binding(nameof(Ordinamento.ColorePeriodo)));
                etichetta.SetBinding(Label.TextProperty, new Binding(nameof(Ordinamento.descrizione)));
                griglia.Children.Add(etichetta);

                var separatoreDestro = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0d, 2d, 0d, 2d),
                    Color = Color.White
                };
                // This line sits in column 2 and is 0.6 wide, against 0.3 for the left one.
                Grid.SetRowSpan(separatoreDestro, 2);
                Grid.SetColumn(separatoreDestro, 2);
                separatoreDestro.SetBinding(VisualElement.OpacityProperty, new Binding(nameof(Ordinamento.Opacity)));
                griglia.Children.Add(separatoreDestro);

                return griglia;
            });
        }
    }
}
