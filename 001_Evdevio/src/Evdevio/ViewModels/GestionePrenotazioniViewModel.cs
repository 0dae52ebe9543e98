/*
 * Shows the signed-in client's bookings for the coming year and lets the user cancel one or start
 * a new booking. CreateList, LeggiPrenotazioni and LeggiPrenotazioni2 post the client ID and a
 * date range to a remote function and bind the result, with Polly retrying network failures. A
 * selected booking, unless locked, is cancelled remotely through CancellaPrenotazione and
 * CancellaPrenotazione2; after an "OK" reply the method removes the matching local notifications
 * and calendar event, empties the related MonkeyCache entries and reloads the list. Initialize
 * runs first on navigation, setting the Prenota flag and loading the list.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.LocalNotifications;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Prism.PrismApplicationBase;
using MonkeyCache.FileStore;

namespace Evdevio.ViewModels
{
    public class GestionePrenotazioniViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;

        private bool _iswaiting;
        private bool _isVisiblePrenota;
        private bool _listaVuota;
        private List<PrenotazioneInChiaro> _listadavisualizzare;

        /// <summary>
        /// Back, Refresh and Add build a new command on every read, while SelectItemCommand is
        /// created once and then reused from its field.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        public DelegateCommand AddCommand => new DelegateCommand(DoAdd);
        private DelegateCommand<PrenotazioneInChiaro> _selItemCommand;
        public DelegateCommand<PrenotazioneInChiaro> SelectItemCommand =>
          _selItemCommand ?? (_selItemCommand = new DelegateCommand<PrenotazioneInChiaro>(SceltaEffettuata));

        public bool ListaVuota
        {
            get { return _listaVuota; }
            set { SetProperty(ref _listaVuota, value); }
        }

        public bool IsVisiblePrenota
        {
            get { return _isVisiblePrenota; }
            set { SetProperty(ref _isVisiblePrenota, value); }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public List<PrenotazioneInChiaro> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        public GestionePrenotazioniViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void GoBack()
        {
            // The leading slash makes Prism navigate by absolute URI, so MainPage replaces the
            // navigation stack instead of being pushed on top of this page.
            _ = _navigationService.NavigateAsync("/MainPage");
        }

        private void Refresh()
        {
            Analytics.TrackEvent("GestionePrenotazioni | Refresh");
            var fileKey = "ListaPrenotazioni|" + App.ID_Cliente;
            Barrel.Current.Empty(fileKey);
            fileKey = "LeggiProssima|" + App.ID_Cliente;
            Barrel.Current.Empty(fileKey);
            fileKey = "LeggiProssimoR|" + App.ID_Cliente;
            Barrel.Current.Empty(fileKey);
            CreateList().Await();
        }

        public async void DoAdd()
        {
            Analytics.TrackEvent("GestionePrenotazioni | DoAdd");
            //--- se l'utente è android e il campo PayPalID é compilato mettiamo un alert x suggerirgli di compilare anche quello....
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                if (Helpers.Settings.PayPalID.Length == 80)
                {
                    // The alert appears only on Android when PayPalID has exactly 80 characters,
                    // PayPalID or NomeBarbiere differs from its starting value, and the starting
                    // PayPalID was empty; otherwise execution goes straight to the booking check.
                    if ((Helpers.Settings.PayPalID != Helpers.Settings.PayPalIDInPartenza) || (Helpers.Settings.NomeBarbiere != Helpers.Settings.NomeBarbiereInPartenza))
                    {
                        if (Helpers.Settings.PayPalIDInPartenza == "")
                            await App.Current.MainPage.DisplayAlert(Resources.AppResources.PagamentoPayPal, Resources.AppResources.PagamentoPayPalMsg, Resources.AppResources.AlertOK);
                    }
                }
            }
            // IsWaiting shows a busy state only around the PossoPrenotare check, not around the
            // navigation that follows.
            IsWaiting = true;
            var check = await LeggiInformazioniMancanti.PossoPrenotare();
            IsWaiting = false;
            if (check)
            {
                // Books for the signed-in client, with Periodica false, so the Prenota page
                // receives a single, non-recurring booking.
                var navigationParameters = new NavigationParameters
                {
                    { "ID_ClienteCheStaPrenotando", App.ID_Cliente },
                    { "Nome_ClienteCheStaPrenotando", App.NomeCliente },
                    { "Periodica", false },
                };
                _navigationService.NavigateAsync("Prenota", navigationParameters).Await();
            }
            else
            {
                // A refused check also hides the Prenota control, so the user cannot retry from
                // this page until it is set visible again.
                IsVisiblePrenota = false;
                await App.Current.MainPage.DisplayAlert(Resources.AppResources.NuovaPrenotazione, Resources.AppResources.NuovaPrenotazioneMsg, Resources.AppResources.AlertOK);
            }
        }

        private void SceltaEffettuata(PrenotazioneInChiaro paramData)
        {
            ScriviDati(paramData).Await();
        }

        private async Task ScriviDati(PrenotazioneInChiaro paramData)
        {
            Analytics.TrackEvent("GestionePrenotazioni | ScriviDati");
            // A Locked booking only gets the denial message; no request is sent to the server.
            if (paramData.Locked)
                await App.Current.MainPage.DisplayAlert(Resources.AppResources.Cancellazione, Resources.AppResources.CancellazionePrenotazioneNegata, Resources.AppResources.AlertOK);
            else
            {
                var answer = await App.Current.MainPage.DisplayAlert("Cancellazione", "Vuoi davvero cancellare questa prenotazione ?", "Si", "No");
                if (answer)
                {
                    var risultato = await CancellaPrenotazione(paramData.ID);
                    // Cleanup runs only on the exact reply "OK"; an empty string from a failed
                    // call, or any other text, leaves notifications, calendar and cache untouched.
                    if (risultato == "OK")
                    {
                        //cancellamo la notifica.........
                        CrossLocalNotifications.Current.Cancel(paramData.ID);
                        // Each booking can have two local notifications, one with its ID and one
                        // with the negated ID, so both are cancelled; for ID 42 these are 42 and
                        // -42.
                        CrossLocalNotifications.Current.Cancel(paramData.ID * -1);
                        // The calendar entry was cached under the booking ID as a string; if
                        // nothing is found, no calendar work is done.
                        PrenotazioneInCalendario prenotazioneInCalendario = Barrel.Current.Get<PrenotazioneInCalendario>(paramData.ID.ToString());
                        if (prenotazioneInCalendario != null)
                            await CancellaInCalendario(prenotazioneInCalendario);

                        // This clears a different key set than Refresh: ContaProssimePrenotazioni
                        // instead of LeggiProssimoR.
                        var fileKey = "LeggiProssima|" + App.ID_Cliente;
                        Barrel.Current.Empty(fileKey);
                        fileKey = "ListaPrenotazioni|" + App.ID_Cliente;
                        Barrel.Current.Empty(fileKey);
                        fileKey = "ContaProssimePrenotazioni|" + App.ID_Cliente;
                        Barrel.Current.Empty(fileKey);

                        await CreateList();
                    }
                }
            }
        }
        private async Task<string> CancellaPrenotazione(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione");
            // Polly retries up to 5 times after the first attempt, waiting 2^attempt seconds: 2,
            // 4, 8, 16 and 32 seconds, about 62 seconds in all before giving up.
            var policy = Policy.Handle<System.Net.WebException>()
               .Or<HttpRequestException>()
               .Or<TimeoutException>()
               .WaitAndRetryAsync(5, //try 5 times
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
               );
            // ExecuteAndCaptureAsync does not throw when retries run out; Result is then null, and
            // the method returns an empty string instead.
            var esito = await policy.ExecuteAndCaptureAsync(async () => await CancellaPrenotazione2(ID));
            // Reset here because each attempt of CancellaPrenotazione2 sets IsWaiting true, and an
            // attempt that ends in a retried exception skips its own reset.
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return esito.Result ?? "";
        }
        private async Task<string> CancellaPrenotazione2(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione2");
            // Set again on every retry attempt, so the busy state stays on across Polly's waits.
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = "https://functions.example/api/CancellaPrenotazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_CANCELLA_PRENOTAZIONE>");
                    var idDict = new Dictionary<string, string>();
                    idDict.Add("id", ID.ToString());
                    var content = new StringContent(JsonConvert.SerializeObject(idDict), Encoding.UTF8, "application/json");
                    // The address is passed through Settings.Indirizzo before posting; the body is
                    // a JSON object with one "id" property.
                    HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(uri)), content);
                    // The response body is read whatever the HTTP status is, and the caller
                    // compares it with "OK".
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | ScriviDati | KO");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }

        public async Task CreateList()
        {
            Analytics.TrackEvent("GestionePrenotazioni | CreateList");
            ListaDaVisualizzare = await LeggiPrenotazioni();
            // When the read fails, the list is null and ListaVuota stays false, so the empty-list
            // state shows only for a successful empty reply.
            if(ListaDaVisualizzare != null)
            { 
                if (ListaDaVisualizzare.Count > 0)
                    ListaVuota = false;
                else
                    ListaVuota = true;
            }
            else
                ListaVuota = false;
        }

        private async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni()
        {
            Analytics.TrackEvent("GestionePrenotazioni | LeggiPrenotazioni");
            var policy = Policy.Handle<System.Net.WebException>()
               .Or<HttpRequestException>()
               .Or<TimeoutException>()
               .WaitAndRetryAsync(5, //try 5 times
                   retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
               );
            try
            {
                // ExecuteAsync rethrows once retries are exhausted, with the same 2 to 32 second
                // waits; the catch below turns that, or any other escaped exception, into a null
                // list.
                return await policy.ExecuteAsync(async () => await LeggiPrenotazioni2());
            }
            catch (Exception)
            {
                IsWaiting = false;
                Analytics.TrackEvent("GestionePrenotazioni | CreateList | KO");
                Vibration.Vibrate();
                return null;
            }
        }

        private async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni2()
        {
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                // The range runs from now to the same moment a year later; AddYears clamps the
                // day, so 29 Feb 2024 ends on 28 Feb 2025.
                DateTime Iniziogiorno = DateTime.Now;
                DateTime FineGiorno = Iniziogiorno.AddYears(1);
                using (var client = new HttpClient())
                {
                    var uri = "https://functions.example/api/ListaPrenotazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_LISTA_PRENOTAZIONI>");
                    var idDict = new Dictionary<string, string>();
                    idDict.Add("id_cliente", App.ID_Cliente.ToString());
                    // Day, month and year of each bound are sent as separate strings, not as one
                    // date; the time of day is dropped.
                    idDict.Add("iniziogiorno", Iniziogiorno.Day.ToString());
                    idDict.Add("iniziomese", Iniziogiorno.Month.ToString());
                    idDict.Add("inizioanno", Iniziogiorno.Year.ToString());
                    idDict.Add("finegiorno", FineGiorno.Day.ToString());
                    idDict.Add("finemese", FineGiorno.Month.ToString());
                    idDict.Add("fineanno", FineGiorno.Year.ToString());
                    var content = new StringContent(JsonConvert.SerializeObject(idDict), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(uri)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is HttpRequestException || ex is System.Net.WebException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | CreateList | KO");
                Vibration.Vibrate();
                return null;
            }
            // The reply is deserialized without checking the HTTP status; text that is not a
            // booking array makes this throw, and LeggiPrenotazioni's catch then returns null.
            return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
        }

        private async Task CancellaInCalendario(PrenotazioneInCalendario DaCancellare)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaInCalendario");
            #region Memorizza in calendario.....
            try
            {
                // Asks for calendar permission only if it is not already granted; if the user
                // refuses, the method ends without deleting anything.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        //listiamo i calendari sul device dell'utente
                        IList<Plugin.Calendars.Abstractions.Calendar> calendars = await CrossCalendars.Current.GetCalendarsAsync();
                        List<Plugin.Calendars.Abstractions.Calendar> CalendariLocaliDisponibili = new List<Plugin.Calendars.Abstractions.Calendar>();
                        //filtro i calendari dove posso inserire eventi
                        CalendariLocaliDisponibili = new List<Plugin.Calendars.Abstractions.Calendar>(calendars.Where(item => item.CanEditEvents).ToList());
                        //cerco il calendario che ha lo stesso nome di quello dove stiamo cancellando l'evento
                        var _CalendarioTrovato = CalendariLocaliDisponibili.FirstOrDefault(x => x.Name == DaCancellare.NomeCalendario);
                        if (_CalendarioTrovato != null)
                        {
                            // The event is fetched by the ID stored when the booking was saved to
                            // the calendar, and deleted from the matched calendar.
                            var _EventoTrovato = await CrossCalendars.Current.GetEventByIdAsync(DaCancellare.ID_PrenotazioneInCalendario);
                            await CrossCalendars.Current.DeleteEventAsync(_CalendarioTrovato, _EventoTrovato);
                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException)
                    {
                        // Every failure inside the calendar work ends the method quietly, so
                        // cancelling a booking never fails because of the calendar step.
                        return;
                        // Feature not supported on device            
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException)
                    {
                        return;
                        // Feature is not enabled on device            
                    }
                    catch (Xamarin.Essentials.PermissionException)
                    {
                        return;
                        // Permission not granted on device
                    }
                    catch (Exception)
                    {
                        return;
                        // Unable to get calendars
                    }
                }
            }
            catch (Exception)
            {
            }
            #endregion
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Prism calls Initialize before the page appears; IsVisiblePrenota defaults to false and
        /// is overridden only when the caller passes that key, whose value must be a bool or the
        /// cast throws.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            IsVisiblePrenota = false;
            if (parameters.ContainsKey("IsVisiblePrenota"))
                IsVisiblePrenota = (bool)parameters["IsVisiblePrenota"];
            CreateList().Await();
            // Cleared again after starting the load, since the fetch methods set IsWaiting while
            // they run.
            IsWaiting = false;
        }
    }
}
