/*
 * Builds priced article records from the page's article list and starts a checkout flow in the
 * Essential library. If that flow reports an initialization error, the user can retry it;
 * otherwise a confirmation question is queued and shown. The remaining helpers set an article's
 * description and image depending on whether it has a usable price: the offer price when on offer,
 * otherwise the regular price.
 */
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Models;
using Essential;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ListinoArticoli : ContentPage
    {
        async void VedereProseguiInEsperienza(System.Object sender, System.EventArgs e)
        {
            if (Arti.Count > 0)
            {
                UserDialogs.Instance.ShowLoading("Caricamento in corso...");
                List<int> Ids = Arti.Where(p => p.InOfferta && p.PrezzoVenditaInOfferta > 0).Select(p => p.Id).ToList();
                Ids.AddRange(Arti.Where(p => !p.InOfferta && p.PrezzoVendita > 0).Select(p => p.Id));
                // The offer price is used only when it is above zero. For example, an offer
                // article with an offer price of 0 and a regular price of 5.90 is sent at 5.90.
                List<EssentialArticle> EssentialArticles = Arti.Select(k => new Essential.EssentialArticle()
                {
                    Id = k.Id,
                    IdBarcode = k.IdBarcode,
                    PrezzoVendita = k.InOfferta && k.PrezzoVenditaInOfferta > 0 ? k.PrezzoVenditaInOfferta : k.PrezzoVendita,
                    Categoria = k.Categoria,
                } ).ToList();
                // These calls run in sequence, and the loading dialog is hidden only after all of
                // them have returned.
                Essential.Interface.SetArticles(EssentialArticles);
                Essential.Interface.SetArticlesToEssential();
                Essential.Interface.SetQualities(new List<int>() { 0, 1, 3, 4, 6, 7, 9, 10 });
                Essential.Interface.LoadEssentialItems();
                Essential.Interface.InizializeEssential();
                UserDialogs.Instance.HideLoading();
                if (Essential.Interface.GetNotResponsedInizializationError())
                {
                    bool risposta = await UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig()
                    {
                        Message = "Il conto non è andato a buon fine, ritornare in ListinoArticoli?",
                        Title = "Attenzione",
                        OkText = "Va bene",
                        CancelText = "Chiudi",
                    });
                    if (risposta)
                    {
                        // Confirming re-runs the whole handler with the same arguments, so the
                        // articles are rebuilt and Essential is initialized again. Another failure
                        // asks again, and this repeats until the user chooses Chiudi.
                        VedereProseguiInEsperienza(sender, e);
                    }
                }
                else
                {
                    // The continuation runs off the UI thread, so the message work is posted back
                    // to the main thread. This await finishes once that work is posted, not when
                    // the messages have been shown.
                    await Task.Delay(1250).ContinueWith(t=> 
                        Device.BeginInvokeOnMainThread(async () => 
                        {
                            Essential.Interface.PullMessage(Essential.Constants.MessageActionType.QUESTION, "Tutto Corretto?");
                            // The lifted comparison also ends the loop when ESSENTIAL_MESSAGE is
                            // null, because `!null == true` is false. Otherwise it polls every 500
                            // ms until the message reports it has been shown.
                            while (!Essential.Interface.ESSENTIAL_MESSAGE?.HasBeenShown == true)
                            {
                                await Task.Delay(500);
                            }
                            Essential.Interface.ShowMessages();
                            await Task.Delay(2000);
                        })
                    );
                }
            }
        }
        /// <summary>
        /// Also hides the activity indicator. A false flag shows the fixed logo file instead of the
        /// article's standard image.
        /// </summary>
        private void SetArticoloImage(Evdevio.Models.Articolo articolo, bool isStandardImage = true)
        {
            articolo.IsVisibleActivityIndicator = false;
            if (articolo.Immagine != null)
                articolo.Immagine = null;
            if (isStandardImage)
                articolo.Immagine = ChargeStandardImage(articolo);
            else
                articolo.Immagine = "logo_sfondo_trasparente.png";
        }

        void SetArticoloText(Evdevio.Models.Articolo articolo, bool isStandard = true, string text = null)
        {
            if (articolo.Descrizione != null)
                articolo.Descrizione = null;
            if (isStandard)
                articolo.Descrizione = articolo.Name;
            else
                articolo.Descrizione = text;
        }

        /// <summary>
        /// With a non-standard request, the caller's text is used whether or not the article is
        /// priced.
        /// </summary>
        void SetOffertaImageAndText(Evdevio.Models.Articolo articolo, bool isStandard = true, string text = null)
        {
            // `&&` binds tighter than `||`. For example, an article not on offer with a regular
            // price of 0 gets false, so it takes the offer text and the logo image.
            bool isText = articolo.InOfferta && articolo.PrezzoVenditaInOfferta > 0 || !articolo.InOfferta && articolo.PrezzoVendita > 0;
            if (isText)
            {
                if (isStandard)
                    SetArticoloText(articolo, true);
                else
                    SetArticoloText(articolo, false, text);
                SetArticoloImage(articolo);
            }
            else
            {
                if (isStandard)
                    SetArticoloText(articolo, false, ChargeStandardOffertaText(articolo));
                else
                    SetArticoloText(articolo, false, text);
                SetArticoloImage(articolo, false);
            }
        }
    }
}
