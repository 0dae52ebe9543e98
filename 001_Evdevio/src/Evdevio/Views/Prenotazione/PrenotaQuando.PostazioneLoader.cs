/*
 * Builds in code the visual tree for one postazione item of a data template. The tree is a
 * horizontal ScrollView holding a three-column, two-row Grid, whose dot and labels bind to
 * properties of the item's binding context. A tap on the grid runs SelectPostazioneCommand, taken
 * from the nearest ancestor binding context of type PrenotaQuandoViewModel, and passes the item
 * itself. Font names come from FindStaticResource, which searches parentValues before the
 * application resources and throws when neither has the key. Each call to LoadDataTemplate creates
 * new controls, so items never share them.
 */
using System;
using Xamarin.Forms;

namespace Evdevio.Views {

    [global::Xamarin.Forms.Xaml.XamlFilePath("Views\\Prenotazione\\PrenotaQuando.xaml")]
    public partial class PrenotaQuando : global::Xamarin.Forms.ContentPage {
        private sealed partial class PostazioneTemplateLoader {
            internal object LoadDataTemplate() {
                var scrollView = new ScrollView();
                scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
                scrollView.Orientation = ScrollOrientation.Horizontal;

                var view = new Grid();
                view.RowSpacing = 0;
                view.WidthRequest = 100;
                view.HeightRequest = 0;
                view.Margin = new Thickness(0, 15, 0, 15);
                // The outer Auto columns size to the thin separators (boxView1 in column 0,
                // boxView2 in column 2), and the Star column takes the rest of the 100 width. Row
                // 0 (Auto) holds the dot and row 1 (Star) holds the text stack.
                view.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}};
                view.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}, new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}};

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The item's own binding context is the postazione, not the page view model.
                // FindAncestorBindingContext therefore walks up the tree to the first ancestor
                // whose BindingContext is a PrenotaQuandoViewModel and takes the command from it.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPostazioneCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::Evdevio.ViewModels.PrenotaQuandoViewModel))));
                // The path "." binds to the whole binding context, so the command receives the
                // tapped item as its parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                view.GestureRecognizers.Add(tapGestureRecognizer);

                var boxView = new BoxView();
                boxView.SetValue(Grid.ColumnProperty, 1);
                boxView.SetValue(VisualElement.WidthRequestProperty, 5d);
                boxView.SetValue(VisualElement.HeightRequestProperty, 5d);
                boxView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                boxView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                boxView.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
                // A radius of 2.5 is half the 5 by 5 size, which turns the box into a round dot
                // coloured by ColoreSfera.
                boxView.SetValue(BoxView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("2.5"));
                view.Children.Add(boxView);

                var boxView1 = new BoxView();
                // With no column set it sits in column 0 and spans both rows, giving a 0.3-wide
                // white vertical line at half opacity.
                boxView1.SetValue(Grid.RowSpanProperty, 2);
                boxView1.SetValue(VisualElement.WidthRequestProperty, .3);
                boxView1.SetValue(VisualElement.OpacityProperty, .5);
                boxView1.SetValue(BoxView.ColorProperty, Color.White);
                view.Children.Add(boxView1);

                var stackLayout = new StackLayout();
                stackLayout.SetValue(Grid.RowProperty, 1);
                stackLayout.SetValue(Grid.ColumnProperty, 1);
                stackLayout.SetValue(StackLayout.SpacingProperty, 0d);
                stackLayout.SetValue(View.MarginProperty, new Thickness(0, 10, 0, 0));

                var label = new Label();
                label.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
                label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
                label.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                // The cast to string fails if the resource under this key is another type. A
                // missing key makes FindStaticResource throw instead.
                label.FontFamily = (string)FindStaticResource("HelveticaNeue");
                label.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                // Limits the description to one line and cuts longer text at the end.
                label.SetValue(Label.MaxLinesProperty, 1);
                label.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
                label.SetBinding(Label.TextProperty, "Descrizione");
                stackLayout.Children.Add(label);

                var label1 = new Label();
                label1.SetValue(View.MarginProperty, new Thickness(0, 10, 0, 0));
                label1.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                label1.FontFamily = (string)FindStaticResource("HelveticaNeue");
                label1.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
                label1.SetBinding(Label.TextProperty, "DescrizioneGiorno");
                stackLayout.Children.Add(label1);

                var label2 = new Label();
                // Shown only while IsVisibleGiorno is true, so the formatted date can be hidden
                // per item.
                label2.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGiorno");
                label2.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
                label2.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                label2.FontFamily = (string)FindStaticResource("HelveticaNeue");
                label2.SetBinding(Label.TextColorProperty, "ColoreDescrizione");
                // Shows the abbreviated day name followed by day and month as two digits each; a
                // Giorno of 5 March gives the day name and then "05/03".
                label2.SetBinding(Label.TextProperty, new Binding("Giorno", stringFormat: "{0:ddd dd/MM}"));
                stackLayout.Children.Add(label2);
                view.Children.Add(stackLayout);

                var boxView2 = new BoxView();
                boxView2.SetValue(Grid.RowSpanProperty, 2);
                boxView2.SetValue(Grid.ColumnProperty, 2);
                boxView2.SetValue(VisualElement.WidthRequestProperty, .3);
                boxView2.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
                boxView2.SetValue(VisualElement.OpacityProperty, .5);
                boxView2.SetValue(BoxView.ColorProperty, Color.White);
                view.Children.Add(boxView2);

                // The grid becomes the scroll view's only content, and the scroll view is the
                // template's root.
                scrollView.Content = view;
                return scrollView;
            }

            /// <summary>
            /// Checks each entry of parentValues in enumeration order and returns the value from
            /// the first VisualElement whose Resources contain the key. Entries that are not
            /// VisualElements, or that have null Resources, are skipped.
            /// </summary>
            private object FindStaticResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                // Falls back to the application-level dictionary only when no parent supplied the
                // key, so a parent's resource overrides an application one with the same key.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new InvalidOperationException("StaticResource not found for key " + key);
            }
        }
    }
}
