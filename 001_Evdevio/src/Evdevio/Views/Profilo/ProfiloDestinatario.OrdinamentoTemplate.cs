/*
 * Builds, in code, the visual tree for one item of an ordering list on the recipient profile page:
 * a tappable Grid holding a small coloured dot, a description label and two thin vertical bars.
 * LoadDataTemplate creates the views, binds them to the item's properties, and routes taps to a
 * command on the page's view model. Static resources are resolved through FindResource, which
 * searches parentValues, when set, before falling back to application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        private sealed partial class OrdinamentoTemplateLoader
        {
            internal ProfiloDestinatario root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var selectTap = new TapGestureRecognizer();
                // The command is taken from the nearest ancestor whose binding context is
                // ProfiloDestinatarioViewModel, because the Grid's own context is the list item,
                // which does not carry the command.
                selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPagamentoMerceCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(Evdevio.ViewModels.ProfiloDestinatarioViewModel))));
                // The path "." passes the tapped item itself as the command parameter.
                selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                // A corner radius of 2.5 is half of the 5-unit size, so the box draws as a circle.
                var sfera = new BoxView
                {
                    WidthRequest = 5,
                    HeightRequest = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = new CornerRadius(2.5)
                };
                Grid.SetColumn(sfera, 1);
                sfera.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");

                var stanghettaSinistra = new BoxView
                {
                    WidthRequest = 0.3,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = (Color)FindResource("ColoreStanghetta")
                };
                // Spanning both rows makes the bar run the full item height; it stays in column 0
                // by default.
                Grid.SetRowSpan(stanghettaSinistra, 2);
                stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, "Opacity");

                var descrizione = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)FindResource("HelveticaNeue")
                };
                Grid.SetRow(descrizione, 1);
                Grid.SetColumn(descrizione, 1);
                descrizione.SetBinding(Label.TextColorProperty, "ColorePeriodo");
                // The lowercase path must match the item's property name exactly, or the label
                // stays empty.
                descrizione.SetBinding(Label.TextProperty, "descrizione");

                var stanghettaDestra = new BoxView
                {
                    WidthRequest = 0.6,
                    Margin = new Thickness(0, 2, 0, 2),
                    Color = (Color)FindResource("ColoreStanghetta")
                };
                Grid.SetRowSpan(stanghettaDestra, 2);
                Grid.SetColumn(stanghettaDestra, 2);
                stanghettaDestra.SetBinding(VisualElement.OpacityProperty, "Opacity");

                // Columns Auto, Star, Auto let the two bars take only their own width, and the
                // label column takes the rest of the 120 units; row 0 holds the dot above row 1's
                // label.
                return new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 120,
                    HeightRequest = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
                    GestureRecognizers = { selectTap },
                    Children =
                    {
                        sfera,
                        stanghettaSinistra,
                        descrizione,
                        stanghettaDestra
                    }
                };
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The first entry in parentValues that holds the key wins; entries that
                        // are not VisualElement are skipped.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // A missing key throws while the template is being built.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
