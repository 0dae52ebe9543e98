using Android.Graphics;
using Android.Widget;
using Evdevio.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Evdevio.Tests
{
    [Collection("Telefono")]
    public class RendererTests
    {
        // The Android head's exported renderers run on the native views of a page that appears.
        [Fact]
        public void IRendererDellaTestaAndroidPreparanoLeVisteNative()
        {
            var telefono = new Telefono().Avvia();
            var sottolineata = new CustomLabel { IsUnderlined = true };
            var normale = new CustomLabel();
            var ricerca = new SearchBarWithoutBorders();
            var pagina = new ContentPage { Content = new StackLayout { Children = { sottolineata, normale, ricerca } } };

            Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            telefono.Attendi();

            Assert.Equal(PaintFlags.UnderlineText, ((LabelRenderer)Platform.GetRenderer(sottolineata)).Control.PaintFlags);
            Assert.Equal(default(PaintFlags), ((LabelRenderer)Platform.GetRenderer(normale)).Control.PaintFlags);
            var barra = ((SearchBarRenderer)Platform.GetRenderer(ricerca)).Control;
            var risorse = new Android.Content.Res.Resources();
            Assert.Equal(Android.Graphics.Color.Transparent.ToString(), barra.FindViewById(risorse.GetIdentifier("android:id/search_plate", null, null)).BackgroundColor.ToString());
            Assert.Equal(2131231084, ((ImageView)barra.FindViewById(risorse.GetIdentifier("android:id/search_mag_icon", null, null))).ImageResource);
            Assert.True(barra.Iconified);
            Assert.False(barra.IconifiedByDefault);
        }
    }
}
