/*
 * Builds in code one tappable item view for the ArticoloSuggerito page: a grid with a small dot
 * atop a centered label, framed by thin vertical bars on the left and right. Every binding
 * resolves against the item's own BindingContext, except the tap command, which is taken from the
 * enclosing ArticoloSuggeritoViewModel. Colors and font come from FindResource, which looks in
 * page resources before application resources.
 */
using Evdevio.Helpers;
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class ArticoloSuggerito : ContentPage
    {
        private View CreateOrdinamentoItem()
        {
            // The Auto edge columns size to the bars' widths (0.3 and 0.6), and the Star centre
            // column takes the rest of the 120 width. Row 0 fits the 5-unit dot, and row 1 takes
            // the remaining height.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = 120,
                HeightRequest = 0,
                Margin = new Thickness(0, 0, 0, 0),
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

            var tap = new TapGestureRecognizer();
            // FindAncestorBindingContext walks up to the nearest ancestor whose context is
            // ArticoloSuggeritoViewModel, so the command comes from the page's view model while
            // the grid's own context stays the item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectPagamentoMerceCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticoloSuggeritoViewModel))));
            // Path "." passes the whole item object as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // A corner radius of 2.5, half of the 5-unit size, makes the box a circle.
            var sfera = new BoxView
            {
                WidthRequest = 5,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = new CornerRadius(2.5)
            };
            // The row stays at the default 0, so the dot sits at the top of the centre column.
            Grid.SetColumn(sfera, 1);
            sfera.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColoreSfera"));
            grid.Children.Add(sfera);

            var stanghettaSinistra = new BoxView
            {
                WidthRequest = 0.3,
                Margin = new Thickness(0, 2, 0, 2)
            };
            // The column stays at the default 0, so the left bar spans the full height of the left
            // edge.
            Grid.SetRowSpan(stanghettaSinistra, 2);
            stanghettaSinistra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            // The color is read once when the item is built, while opacity follows the item
            // through its binding.
            stanghettaSinistra.Color = (Color)FindResource("ColoreStanghetta");
            grid.Children.Add(stanghettaSinistra);

            var descrizione = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(descrizione, 1);
            Grid.SetColumn(descrizione, 1);
            descrizione.FontFamily = (string)FindResource("HelveticaNeue");
            descrizione.SetBinding(Label.TextColorProperty, new Binding("ColorePeriodo"));
            // Binding paths are case-sensitive, so "descrizione" must match the item property's
            // exact casing.
            descrizione.SetBinding(Label.TextProperty, new Binding("descrizione"));
            grid.Children.Add(descrizione);

            var stanghettaDestra = new BoxView
            {
                WidthRequest = 0.6,
                Margin = new Thickness(0, 2, 0, 2)
            };
            Grid.SetRowSpan(stanghettaDestra, 2);
            Grid.SetColumn(stanghettaDestra, 2);
            stanghettaDestra.SetBinding(VisualElement.OpacityProperty, new Binding("Opacity"));
            stanghettaDestra.Color = (Color)FindResource("ColoreStanghetta");
            grid.Children.Add(stanghettaDestra);

            return grid;
        }

        /// <summary>
        /// Page resources are checked first, so they take precedence over application entries with
        /// the same key; null is returned when neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
