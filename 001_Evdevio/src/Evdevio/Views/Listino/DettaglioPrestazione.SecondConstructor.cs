/*
 * Sets up a XAML-compiled page and provides a data template that shows each bound photo item as an
 * aspect-fit image inside a thin border with a transparent background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfCarousel.XForms;
using Syncfusion.XForms.Border;
using Plugin.LocalNotifications;

using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Evdevio.ViewModels;
using Evdevio.Models;
using Microsoft.AppCenter.Crashes;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPrestazione : ContentPage
    {
        public DettaglioPrestazione()
        {
            InitializeComponent();
        }

        private DataTemplate CreaTemplateFoto()
        {
            // The factory runs each time the template creates a view, so every item gets its own
            // Image and SfBorder instead of sharing one.
            return new DataTemplate(() =>
            {
                var immagine = new Image
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    Aspect = Aspect.AspectFit
                };
                // Binds by name, so each item's binding context must expose a PhotoImageSource
                // property.
                immagine.SetBinding(Image.SourceProperty, nameof(PrestazioneFoto.PhotoImageSource));

                object coloreBordo;
                // Page resources come first; the application-wide dictionary is checked only when
                // the page lacks the key.
                if (!Resources.TryGetValue("ColoreBordoFrame", out coloreBordo))
                    Application.Current.Resources.TryGetValue("ColoreBordoFrame", out coloreBordo);

                return new SfBorder
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    BorderColor = (Color)coloreBordo,
                    BorderThickness = new Thickness(0.5),
                    Content = immagine
                };
            });
        }
    }
}
