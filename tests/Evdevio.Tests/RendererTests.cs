using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Evdevio.CustomControls;
using Prism;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class RendererTests
    {
        /// <summary>
        /// The element and all its logical descendants, depth first, the root before its children.
        /// </summary>
        static IEnumerable<Element> Elementi(Element radice) => new[] { radice }.Concat(radice.LogicalChildren.SelectMany(Elementi));

        // The Android head's exported renderers run on the native views of the pages that appear: the shop's search bar,
        // and an underlined CustomLabel.
        [Fact]
        public void IRendererDellaTestaAndroidPreparanoLeVisteNative()
        {
            var telefono = new Telefono().Avvia();
            // The page is opened through Prism's navigation service taken from the app's
            // container, as a navigation in the app would do.
            var navigazione = (INavigationService)((PrismApplicationBase)Application.Current).Container.Resolve(typeof(INavigationService));
            navigazione.NavigateAsync("ListinoArticoli");
            telefono.Attendi();

            var barre = Elementi(telefono.Pagina).OfType<SearchBarWithoutBorders>().ToList();
            // That page shows two search bars, and each must get the renderer's settings.
            Assert.Equal(2, barre.Count);
            var risorse = new Android.Content.Res.Resources();
            foreach (var barra in barre.Select(b => ((SearchBarRenderer)Platform.GetRenderer(b)).Control))
            {
                Assert.Equal(Android.Graphics.Color.Transparent.ToString(), barra.FindViewById(risorse.GetIdentifier("android:id/search_plate", null, null)).BackgroundColor.ToString());
                Assert.Equal(2131231084, ((ImageView)barra.FindViewById(risorse.GetIdentifier("android:id/search_mag_icon", null, null))).ImageResource);
                // The bar starts collapsed, but not by default, so it can still be opened.
                Assert.True(barra.Iconified);
                Assert.False(barra.IconifiedByDefault);
            }

            var sottolineata = new CustomLabel { IsUnderlined = true };
            var normale = new CustomLabel();
            // A modal page puts both labels on screen, so each gets a native renderer.
            telefono.Pagina.Navigation.PushModalAsync(new ContentPage { Content = new StackLayout { Children = { sottolineata, normale } } });
            telefono.Attendi();
            Assert.Equal(PaintFlags.UnderlineText, ((LabelRenderer)Platform.GetRenderer(sottolineata)).Control.PaintFlags);
            // Without IsUnderlined the renderer sets no paint flag.
            Assert.Equal(default(PaintFlags), ((LabelRenderer)Platform.GetRenderer(normale)).Control.PaintFlags);
        }
    }
}
