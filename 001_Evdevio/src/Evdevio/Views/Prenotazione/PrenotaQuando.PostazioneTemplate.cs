/*
 * Builds a Xamarin.Forms DataTemplate that shows one Postazione as a vertical stack: a small
 * coloured circle, then three labels. The colours, texts and one label's visibility all come from
 * bindings to the item's properties.
 */
using Evdevio.Models;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Unity;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        private static DataTemplate CreaTemplatePostazione()
        {
            // The factory lambda runs once per displayed item, so each cell gets its own controls.
            return new DataTemplate(() =>
            {
                // A corner radius of 8 on a 16×16 frame, which is half its side, makes it a
                // circle.
                var sfera = new Frame
                {
                    HasShadow = false,
                    Padding = 0,
                    CornerRadius = 8,
                    WidthRequest = 16,
                    HeightRequest = 16
                };
                sfera.SetBinding(VisualElement.BackgroundColorProperty, nameof(Postazione.ColoreSfera));

                var descrizione = new Label();
                descrizione.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
                descrizione.SetBinding(Label.TextProperty, nameof(Postazione.Descrizione));

                var descrizioneGiorno = new Label();
                descrizioneGiorno.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
                descrizioneGiorno.SetBinding(Label.TextProperty, nameof(Postazione.DescrizioneGiorno));
                // Only this label follows IsVisibleGiorno; the giorno label below stays visible
                // either way.
                descrizioneGiorno.SetBinding(VisualElement.IsVisibleProperty, nameof(Postazione.IsVisibleGiorno));

                var giorno = new Label();
                giorno.SetBinding(Label.TextColorProperty, nameof(Postazione.ColoreDescrizione));
                giorno.SetBinding(Label.TextProperty, nameof(Postazione.Giorno));

                // With no orientation set, the stack is vertical, and children appear in the order
                // listed.
                return new StackLayout
                {
                    Children = { sfera, descrizione, descrizioneGiorno, giorno }
                };
            });
        }
    }
}
