/*
 * Builds the data template that renders each persona as a centered vertical stack: an SVG image,
 * then a name label, then a job label, each bound to properties of the item. The text font and
 * color come from FindStaticResource, which checks the page's own resources before the
 * application's, so a page can override the shared styling.
 */
using Essential.Interfaces;
using Acr.UserDialogs;
using Evdevio.ViewModels;
using Xamarin.Forms;
using Evdevio.Helpers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
namespace Evdevio.Views
{
    public partial class About : ContentPage
    {
        private DataTemplate CreatePersonaTemplate()
        {
            // The factory lambda runs for each item the template is realized for, so every item
            // gets its own stack, image and labels, and the resource lookups repeat each time.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10)
                };

                var image = new SvgCachedImage
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Binding paths are resolved against the item used as binding context; "Image"
                // supplies the SVG source.
                image.SetBinding(CachedImage.SourceProperty, "Image");
                layout.Children.Add(image);

                var nameLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontFamily = (string)FindStaticResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindStaticResource("GrigioChiarissimo")
                };
                nameLabel.SetBinding(Label.TextProperty, "Nome");
                // The order of the Children.Add calls sets the vertical order: image, name, then
                // job.
                layout.Children.Add(nameLabel);

                var jobLabel = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)FindStaticResource("HelveticaNeue"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindStaticResource("GrigioChiarissimo")
                };
                jobLabel.SetBinding(Label.TextProperty, "Lavoro");
                layout.Children.Add(jobLabel);

                return layout;
            });
        }

        private object FindStaticResource(string key)
        {
            // Resources is checked for null first, and a page-level key wins over an application
            // key with the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // No further fallback exists, so the key must be present in the application resources.
            return Application.Current.Resources[key];
        }
    }
}
