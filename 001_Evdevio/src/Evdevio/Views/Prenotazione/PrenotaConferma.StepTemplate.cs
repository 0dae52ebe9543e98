/*
 * Builds the per-item visual for a row of steps: a thin bar above a centered caption. The bar's
 * opacity and color and the caption's text are bound to each item's Step properties. The caption's
 * font and color are looked up in the page's resources first, then in the application's.
 */
using Evdevio.Models;
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class PrenotaConferma : ContentPage
    {
        private DataTemplate CreateStepTemplate()
        {
            // The factory runs each time the template is applied, so every item gets its own grid,
            // and the bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The Auto row fits the 2-unit bar, and the star row gives all remaining height to
                // the caption.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var bar = new BoxView
                {
                    HeightRequest = 2
                };
                Grid.SetRow(bar, 0);
                bar.SetBinding(VisualElement.OpacityProperty, nameof(Step.Opacity));
                bar.SetBinding(BoxView.ColorProperty, nameof(Step.Colore));
                grid.Children.Add(bar);

                // The resource lookups are cast directly, so a value of the wrong type throws
                // here.
                var descrizione = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)FindResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    TextColor = (Color)FindResource("Giallo")
                };
                Grid.SetRow(descrizione, 1);
                descrizione.SetBinding(Label.TextProperty, nameof(Step.Descrizione));
                grid.Children.Add(descrizione);

                return grid;
            });
        }

        /// <summary>
        /// A key found on the page overrides the application-level value.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
