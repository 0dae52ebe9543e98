/*
 * Builds in code the row view for one drawer menu entry: a 50-unit-high grid holding an SVG icon
 * and a text label, both bound to the row's MenuDrawer item. Colours and the font are looked up
 * through FindResource, which prefers the page's own resources. Tapping anywhere on the row runs
 * the page view model's SelectVoceMenuCommand with the tapped item.
 */
using Evdevio.Models;
using Evdevio.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Prism.Events;
using Prism.Navigation;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class MainPage : ContentPage
    {
        private object FindResource(string key)
        {
            // A page-level entry with the same key wins over the application-wide one; otherwise
            // the application dictionary supplies it.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private View CreateVoceMenuTemplate()
        {
            var grid = new Grid
            {
                HeightRequest = 50d,
                Margin = new Thickness(0d, 0d, 0d, 0d),
                BackgroundColor = (Color)FindResource("ColoreDrawerUc"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var tap = new TapGestureRecognizer();
            // The row's binding context is the menu item, so the command is reached by walking up
            // to the nearest ancestor whose binding context is a MainPageViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectVoceMenuCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainPageViewModel))));
            // The "." path passes the row's whole item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            var icona = new SvgCachedImage
            {
                WidthRequest = 25d,
                HeightRequest = 25d,
                Margin = new Thickness(35d, 0d, 0d, 0d),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // The tint is applied as an effect, so the icon is recoloured regardless of the SVG's
            // own fill.
            IconTintColorEffect.SetTintColor(icona, (Color)FindResource("ColoreIcone"));
            icona.SetBinding(CachedImage.SourceProperty, new Binding(nameof(MenuDrawer.Icona)));
            grid.Children.Add(icona);

            var descrizione = new Label
            {
                Margin = new Thickness(20d, 0d, 0d, 0d),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = (Color)FindResource("ColoreDrawerUc"),
                FontFamily = (string)FindResource("HelveticaNeueThin"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)FindResource("ColoreTesto")
            };
            // The icon stays in the default column 0, sized to fit; the label fills the remaining
            // star-width column.
            Grid.SetColumn(descrizione, 1);
            descrizione.SetBinding(Label.TextProperty, new Binding(nameof(MenuDrawer.Descrizione)));
            grid.Children.Add(descrizione);

            return grid;
        }
    }
}
