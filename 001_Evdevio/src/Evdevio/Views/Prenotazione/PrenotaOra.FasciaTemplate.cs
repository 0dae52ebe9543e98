/*
 * Builds, in code, the visual for one item: a small coloured dot above a centred label, between
 * thin white vertical lines on the left and right, all bound to the item's own properties. Tapping
 * anywhere on the grid runs a command on the page's view model and passes it the tapped item. Each
 * call creates a new element tree, so no elements are shared between items.
 */
using Xamarin.Forms;
using Evdevio.ViewModels;

namespace Evdevio.Views
{
   public partial class PrenotaOra : ContentPage
   {
      private object LoadDataTemplate()
      {
         Grid grid = new Grid
         {
            RowSpacing = 0.0,
            ColumnSpacing = 0.0,
            WidthRequest = 100.0,
            HeightRequest = 0.0,
            Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
            ColumnDefinitions = new ColumnDefinitionCollection
            {
               new ColumnDefinition { Width = GridLength.Auto },
               new ColumnDefinition { Width = GridLength.Star },
               new ColumnDefinition { Width = GridLength.Auto }
            },
            RowDefinitions = new RowDefinitionCollection
            {
               new RowDefinition { Height = GridLength.Auto },
               new RowDefinition { Height = GridLength.Star }
            }
         };

         TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
         // FindAncestorBindingContext walks up the visual tree to the first ancestor whose
         // BindingContext is a PrenotaOraViewModel, because the grid's own BindingContext is the
         // item, not the view model.
         RelativeBindingSource viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaOraViewModel));
         gestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("FasciaGiornoCommand", source: viewModelSource));
         // The "." path binds to the whole item, so the command receives the tapped item itself.
         gestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
         grid.GestureRecognizers.Add(gestureRecognizer);

         // A corner radius of 2.5, half the 5-unit size, turns the box into a circle; it stays in
         // row 0, column 1, above the label.
         BoxView boxView = new BoxView
         {
            WidthRequest = 5.0,
            HeightRequest = 5.0,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            CornerRadius = new CornerRadius(2.5)
         };
         Grid.SetColumn(boxView, 1);
         boxView.SetBinding(VisualElement.BackgroundColorProperty, "ColoreSfera");
         grid.Children.Add(boxView);

         // With no column set, this line goes into column 0, and spanning both rows makes it full
         // height; it is 0.3 wide, against 0.6 for the right-hand line.
         BoxView element1 = new BoxView
         {
            WidthRequest = 0.3,
            Margin = new Thickness(0.0, 2.0, 0.0, 2.0),
            Color = Color.White
         };
         Grid.SetRowSpan(element1, 2);
         element1.SetBinding(VisualElement.OpacityProperty, "Opacity");
         grid.Children.Add(element1);

         Label element2 = new Label
         {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
         };
         // Row 1 is Star-sized, so the label fills the height left below the Auto row holding the
         // dot.
         Grid.SetRow(element2, 1);
         Grid.SetColumn(element2, 1);
         element2.SetBinding(Label.TextColorProperty, "ColorePeriodo");
         element2.SetBinding(Label.TextProperty, "descrizione");
         grid.Children.Add(element2);

         BoxView element3 = new BoxView
         {
            WidthRequest = 0.6,
            Margin = new Thickness(0.0, 2.0, 0.0, 2.0),
            Color = Color.White
         };
         Grid.SetRowSpan(element3, 2);
         Grid.SetColumn(element3, 2);
         element3.SetBinding(VisualElement.OpacityProperty, "Opacity");
         grid.Children.Add(element3);

         return grid;
      }
   }
}
