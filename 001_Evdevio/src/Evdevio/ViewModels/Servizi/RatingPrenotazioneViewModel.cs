/*
 * Shows a booking for the current client and sends the ratings the user gives it. When Prism
 * initializes the page, it loads the rating visibility flags and then fetches the booking through
 * a one-hour file cache, moving the booking's fields into bindable properties. Confirm and cancel
 * both post the four ratings (cancel posts -1 for each) and then return to the main page. Both
 * network paths retry transient HTTP failures with exponential back-off through Polly. The cache
 * key is shared between the read and the write, and the write clears it so the next read goes back
 * to the server.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.Badge.Abstractions;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Bound to the rating page; Prism calls Initialize once with the navigation parameters, and
    /// that call starts the booking load.
    /// </summary>
    public class RatingPrenotazioneViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;

        #region Prism Command
        /// <summary>
        /// Each get of these command properties builds a new DelegateCommand instance rather than
        /// returning a stored one.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);

        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);

        #endregion

        #region ObservableProperty
        private bool _iswaiting;

        private bool _isVisibleRatingAttenzioneEsigenzeCliente;

        public bool IsVisibleRatingAttenzioneEsigenzeCliente
        {
            get { return _isVisibleRatingAttenzioneEsigenzeCliente; }
            set { SetProperty(ref _isVisibleRatingAttenzioneEsigenzeCliente, value); }
        }

        private bool _isVisibleRatingDisponibilitaCortesia;

        public bool IsVisibleRatingDisponibilitaCortesia
        {
            get { return _isVisibleRatingDisponibilitaCortesia; }
            set { SetProperty(ref _isVisibleRatingDisponibilitaCortesia, value); }
        }

        private bool _isVisibleRatingIgiene;

        public bool IsVisibleRatingIgiene
        {
            get { return _isVisibleRatingIgiene; }
            set { SetProperty(ref _isVisibleRatingIgiene, value); }
        }

        private bool _isVisibleRatingRispettoAppuntamenti;

        public bool IsVisibleRatingRispettoAppuntamenti
        {
            get { return _isVisibleRatingRispettoAppuntamenti; }
            set { SetProperty(ref _isVisibleRatingRispettoAppuntamenti, value); }
        }

        private DateTimeOffset _dataora;

        private string _prestazione;

        private PrenotazioneInChiaro _prenotazione;

        private ImageSource _imageSourceFotoProfilo;

        private ImageSource _imagesourcePrestazione;

        private int _ratingIgiene;

        public int RatingIgiene
        {
            get { return _ratingIgiene; }
            set { SetProperty(ref _ratingIgiene, value); }
        }

        private int _ratingRispettoAppuntamenti;

        public int RatingRispettoAppuntamenti
        {
            get { return _ratingRispettoAppuntamenti; }
            set { SetProperty(ref _ratingRispettoAppuntamenti, value); }
        }

        private int _ratingDisponibilitaCortesia;

        public int RatingDisponibilitaCortesia
        {
            get { return _ratingDisponibilitaCortesia; }
            set { SetProperty(ref _ratingDisponibilitaCortesia, value); }
        }

        private int _ratingAttenzioneEsigenzeCliente;

        public int RatingAttenzioneEsigenzeCliente
        {
            get { return _ratingAttenzioneEsigenzeCliente; }
            set { SetProperty(ref _ratingAttenzioneEsigenzeCliente, value); }
        }

        /// <summary>
        /// Booking id posted as "id" by ScriviDati2; it stays 0 until LeggiProssimoRating has
        /// loaded a booking.
        /// </summary>
        private int id_prenotazione;

        /// <summary>
        /// Holds a single entry that maps one hex color string to another, for whatever view binds
        /// to it.
        /// </summary>
        public Dictionary<string, string> ReplaceMap { get; set; }



        public ImageSource ImmaginePrestazione
        {
            get { return _imagesourcePrestazione; }
            set { SetProperty(ref _imagesourcePrestazione, value); }
        }

        public ImageSource FotoProfilo
        {
            get { return _imageSourceFotoProfilo; }
            set { SetProperty(ref _imageSourceFotoProfilo, value); }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public DateTimeOffset DataOra
        {
            get { return _dataora; }
            set { SetProperty(ref _dataora, value); }
        }

        public string Prestazione
        {
            get { return _prestazione; }
            set { SetProperty(ref _prestazione, value); }
        }

        #endregion

        #region constructor
        public RatingPrenotazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Placeholder date (year 1, 01:01:01, zero offset) shown until a real booking replaces
            // it.
            DataOra = new DateTimeOffset(1, 1, 1, 1, 1, 1, new TimeSpan(0));
            Prestazione = "";
            ReplaceMap = new Dictionary<string, string>() { { "#c19556", "#FFFFFF" } };
        }
        #endregion

        #region prism command
        public void GoBack()
        {
            // The path starts with a slash, so Prism treats it as absolute navigation and resets
            // the stack to MainPage instead of popping this page.
            _navigationService.NavigateAsync($"/MainPage");
        }

        private void Conferma()
        {
            Analytics.TrackEvent("RatingPrenotazione | Conferma");
            // Sends the four values currently bound on the page.
            ScriviDatiDB(RatingIgiene, RatingRispettoAppuntamenti, RatingDisponibilitaCortesia, RatingAttenzioneEsigenzeCliente).Await();
        }

        private async void Annulla()
        {
            Analytics.TrackEvent("RatingPrenotazione | Annulla");
            // Cancelling still writes to the server, posting -1 for all four ratings in place of
            // real scores.
            ScriviDatiDB(-1, -1, -1, -1).Await();
        }
        #endregion


        private async Task ScriviDatiDB(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDatiDB");
            // Same key that LeggiProssimoR uses. Emptying it before the write means a later read
            // cannot return the booking that is being rated from cache.
            string key = $"LeggiProssimoR|{App.ID_Cliente}";
            Barrel.Current.Empty(key);
            //1. scrivere i dati su db
            string risultato;
            // ScriviDati rethrows transient errors only after all retries are used up. Here any
            // exception becomes its message, so the branch below always gets a string.
            try
            {
                risultato = await ScriviDati(ratingigiene, ratingrispettoappuntamenti, ratingdisponibilitacortesia, ratingattenzioneesigenzecliente);
            }
            catch (Exception ex)
            {
                risultato = ex.Message;
            }

            // An empty response leaves the user on the page with no alert and no navigation.
            if (risultato != "")
            {
                // Success is judged only by whether the body contains "OK" anywhere. Any other
                // text, including an exception message, is treated as an error.
                if (risultato.Contains("OK"))
                {
                    //2. uscire dal rating
                    GoBack();
                }
                else
                {
                    Vibration.Vibrate();
                    //3. se è avvenuto un errore, visualizzare un messaggio
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.ValutazionePrestazioneNonRiuscita,
                        risultato,
                        AppResources.AlertOK);
                    // The page is left even after an error, once the user dismisses the alert.
                    GoBack();
                }
            }
        }
        private async Task<string> ScriviDati(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDati");
            // Handles only the three transient exception types. WaitAndRetryAsync(5, 2^n) waits 2,
            // 4, 8, 16 and 32 seconds, so there are at most six attempts spread over about 62
            // seconds before the last exception propagates.
            return await Policy
                       .Handle<WebException>()
                       .Or<HttpRequestException>()
                       .Or<TimeoutException>()
                       .WaitAndRetryAsync(5, retryAttempt =>
                           TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                       )
                       .ExecuteAsync(async () =>
                       {
                           return await ScriviDati2(
                               ratingigiene,
                               ratingrispettoappuntamenti,
                               ratingdisponibilitacortesia,
                               ratingattenzioneesigenzecliente);
                       });
        }

        /// <summary>
        /// Performs one POST attempt. Transient errors are rethrown so the Polly policy in
        /// ScriviDati can retry them. Any other exception is returned as its message text, and the
        /// server's response body is returned as-is whatever its status code.
        /// </summary>
        private async Task<string> ScriviDati2(int ratingigiene, int ratingrispettoappuntamenti, int ratingdisponibilitacortesia, int ratingattenzioneesigenzecliente)
        {
            Analytics.TrackEvent("RatingPrenotazione | ScriviDati2");
            // IsWaiting is set on each attempt and cleared before any rethrow, so the busy
            // indicator drops between retries.
            IsWaiting = true;
            Exception error = null;
            string risultato = "";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = $"https://bookingfunctions.example/api/ScriviRating";
                    client.DefaultRequestHeaders.Add("x-functions-key", $"<FUNCTION_KEY_SCRIVI_RATING>");
                    // All values are sent as strings in a flat JSON object; the field names are
                    // the ones the endpoint reads.
                    var datiInviare = new Dictionary<string, string>
                    {
                        { "id", id_prenotazione.ToString() },
                        { "ratingbarbiereigiene", ratingigiene.ToString() },
                        { "ratingbarbiererispettoappuntamenti", ratingrispettoappuntamenti.ToString() },
                        { "ratingbarbieredisponibilitacortesia", ratingdisponibilitacortesia.ToString() },
                        { "ratingbarbiereattenzioneesigenzecliente", ratingattenzioneesigenzecliente.ToString() }
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(datiInviare), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("RatingPrenotazione | ScriviDati2 | KO");
                if (error is WebException || error is HttpRequestException || error is TimeoutException)
                {
                    // ExceptionDispatchInfo rethrows with the original stack trace, and the
                    // exception type is preserved so the Polly Handle/Or filters still match it.
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
                return error.Message;
            }
            return risultato;
        }

        /// <summary>
        /// Copies the first booking returned into the display properties and id_prenotazione. When
        /// there is no booking (null or an empty list), it navigates away, because there is nothing
        /// to rate.
        /// </summary>
        private async Task LeggiProssimoRating()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoRating");
            List<PrenotazioneInChiaro> prenotazioneentry = new List<PrenotazioneInChiaro>();
            prenotazioneentry = await LeggiProssimoR();
            if (prenotazioneentry != null)
            {
                if (prenotazioneentry.Count > 0)
                {
                    _prenotazione = prenotazioneentry[0];
                    DataOra = _prenotazione.DataOra;
                    Prestazione = _prenotazione.Prestazione;
                    ImmaginePrestazione = _prenotazione.Immagine;
                    id_prenotazione = _prenotazione.ID;
                }
                else
                {
                    GoBack();
                }
            }
            else
            {
                GoBack();
            }

        }

        /// <summary>
        /// Returns a cached list in two cases: when there is no internet and a cached entry exists,
        /// even an expired one, or when the cached entry has not expired. Otherwise it fetches from
        /// the server with retries.
        /// </summary>
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR");
            string key = $"LeggiProssimoR|{App.ID_Cliente}";
            List<PrenotazioneInChiaro> prenotazioneentry = new List<PrenotazioneInChiaro>();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
            }

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
            }

            // ExecuteAndCaptureAsync does not throw after the retries run out. It reports Failure,
            // and Result is then null, which is why the null checks follow.
            var esito = await Policy
                    .Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt =>
                        TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                    )
                    .ExecuteAndCaptureAsync(async () =>
                    {
                        return await LeggiProssimoR2();
                    });
            prenotazioneentry = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            // Only a non-null list is cached, for one hour, so a failed fetch leaves any older
            // cached entry in place.
            if (prenotazioneentry != null)
            {
                Barrel.Current.Add(key, prenotazioneentry, expireIn: TimeSpan.FromHours(1));
            }

            return prenotazioneentry;
        }
        /// <summary>
        /// Transient exceptions skip the catch through the exception filter, so they reach the
        /// Polly policy in LeggiProssimoR and are retried. Any other exception is logged, the
        /// device vibrates, and the method returns null without a retry.
        /// </summary>
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR2()
        {
            Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = $"https://bookingfunctions.example/api/ProssimaPrenotazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", $"<FUNCTION_KEY_PROSSIMA_PRENOTAZIONE>");
                    // The client id and the current local day, month, year, hour and minute go as
                    // separate string fields, together with "senzarating" set to "X".
                    var datiInviare = new Dictionary<string, string>
                    {
                        { "id_cliente", App.ID_Cliente.ToString() },
                        { "giorno", DateTime.Now.Day.ToString() },
                        { "mese", DateTime.Now.Month.ToString() },
                        { "anno", DateTime.Now.Year.ToString() },
                        { "ora", DateTime.Now.Hour.ToString() },
                        { "minuti", DateTime.Now.Minute.ToString() },
                        { "senzarating", "X" }
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(datiInviare), Encoding.UTF8, "application/json");


                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);

                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("RatingPrenotazione | LeggiProssimoR2 | KO");
                Vibration.Vibrate();
                return null;
            }
            // Deserialization runs outside the try block, so a malformed body throws rather than
            // taking the null error path.
            return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Async void: Prism does not wait for it, so the page can appear before the flags and the
        /// booking are set.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            IsWaiting = false;
            // Awaited first, so the Settings flags below are read only after it completes.
            await LeggiInformazioniMancanti.LeggiRatingBarbiere();
            IsVisibleRatingAttenzioneEsigenzeCliente = Settings.RatingBarbiereAttenzioneEsigenzeCliente;
            IsVisibleRatingDisponibilitaCortesia = Settings.RatingBarbiereDisponibilitaCortesia;
            IsVisibleRatingIgiene = Settings.RatingBarbiereIgiene;
            IsVisibleRatingRispettoAppuntamenti = Settings.RatingBarbiereRispettoAppuntamenti;
            // Runs last, once the visibility flags are set. If it finds no booking, it navigates
            // to MainPage.
            LeggiProssimoRating().Await();
        }
    }
}
