/*
 * Builds the item template for a step indicator, where each item is a 100-wide grid with a thin
 * bar above a centered caption. The bindings read Opacity, Colore and Descrizione from each item's
 * binding context, and the font and text color come from FindResource.
 */
namespace Evdevio.Views {
    using Xamarin.Forms;
    
    
    public partial class PrenotaQuando : ContentPage {
        
        private DataTemplate CreateStepTemplate() {
            // The factory runs once per item, so each item gets its own grid and bindings.
            return new DataTemplate(() => {
                Grid grid = new Grid {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    WidthRequest = 100,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The auto row fits the 2-high bar, and the star row gives the label the remaining
                // height.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                BoxView boxView = new BoxView {
                    HeightRequest = 2
                };
                Grid.SetRow(boxView, 0);
                boxView.SetBinding(BoxView.OpacityProperty, "Opacity");
                boxView.SetBinding(BoxView.ColorProperty, "Colore");
                grid.Children.Add(boxView);

                Label label = new Label {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label, 1);
                // If the resource is missing or isn't a string, `as` yields null and the default
                // font applies.
                label.FontFamily = FindResource("HelveticaNeue") as string;
                label.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.MaxLines = 2;
                // When the resource is missing or isn't a Color, the label keeps its default text
                // color.
                if (FindResource("Giallo") is Color textColor)
                    label.TextColor = textColor;
                label.SetBinding(Label.TextProperty, "Descrizione");
                grid.Children.Add(label);

                return grid;
            });
        }
        
        /// <summary>
        /// Page resources take precedence over application resources, and the method returns null
        /// when neither has the key.
        /// </summary>
        private object FindResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
