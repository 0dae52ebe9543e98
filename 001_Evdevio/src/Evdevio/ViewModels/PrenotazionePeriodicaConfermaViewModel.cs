/*
 * Drives the confirmation step of a recurring booking. InitializeAsync copies the navigation
 * parameters (services, client, weekday code, time slot, date range, frequency, optional station,
 * step list) into fields and display properties. It then asks a remote function how many bookings
 * the range allows, and shows the confirm button when that count is positive. Conferma posts the
 * same data to a second function, which answers with the bookings it created. For the signed-in
 * client's own bookings, each one gets a local notification and a calendar event; GoBack and
 * GoCalendario pass the whole state onward so the next page can return it.
 */
#region Using Directives

using Acr.UserDialogs;

using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.ViewModels;

using Newtonsoft.Json;

using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Polly;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Evdevio.DependencyService;

using Microsoft.AppCenter.Analytics;

using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
#endregion Using Directives

namespace Evdevio.ViewModels
{
    /// <summary>
    /// The fields hold the state received in InitializeAsync, and GoBack, GoCalendario and the two
    /// request builders read most of them again. The parameter keys used there must therefore match
    /// the keys read in InitializeAsync.
    /// </summary>
    public class PrenotazionePeriodicaConfermaViewModel : BindableBase, IInitializeAsync
    {
        #region Private Properties
        INavigationService _navigationService = null;
        /// <summary>
        /// Holds only calendars whose CanEditEvents is true. ElencoNomiCalendari is filled in the
        /// same order, and ScriviEventoNelCalendario finds the chosen calendar here by name.
        /// </summary>
        List<Calendar> _elencoCalendari = new List<Calendar>();
        /// <summary>
        /// The services to book. It is replaced by the Prestazioni parameter and sent to both
        /// remote functions, either as one ID or as a pipe-joined list.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        ImageSource _imageSourceImmagine = null;
        bool _iswaiting = false;
        bool _isVisibleConferma = false;
        bool _isVisibleCliente = false;
        bool _isPlaying = false;
        bool _isVisibleCalendario = false;
        bool _isVisibleNotifica = false;
        bool _attivaNotifica = false;
        bool _attivaCalendario = false;
        bool _attivaPrimaNotificaCalendario = false;
        bool _attivaSecondaNotificaCalendario = false;
        /// <summary>
        /// Compared with App.ID_Cliente: when they are equal, the signed-in user is booking for
        /// themselves. That enables the reminder and calendar sections and the extra thanks text.
        /// </summary>
        int _ID_ClienteCheStaPrenotando = 0;
        int _NPrenotazioniDaCreare = 0;
        int _nMinutiNotifica = 0;
        int _nMinutiPrimaNotificaCalendario = 0;
        int _nMinutiSecondaNotificaCalendario = 0;
        string _prestazioneScelta = "";
        string _Nome_ClienteCheStaPrenotando = "";
        string _giorno = "";
        string _ora = "";
        string _periodoLungo = "";
        string _periodo = "";
        string _giornolungo = "";
        string _nomeCalendarioScelto = "";
        string _nomeClientePerBarbiere = "";
        string _note = "";
        /// <summary>
        /// The chosen time slot. Its Inizio hours and minutes set the time sent to the server, the
        /// local notification time and the calendar event start, so the Fascia parameter must
        /// arrive before counting or confirming.
        /// </summary>
        FasciaConNPostazioni _fascia = null;
        Prestazione _prestazioneDaPrenotazione = null;
        /// <summary>
        /// Start and end of the recurrence range. They stay at the DateTime default (year 1) until
        /// the inizio and fine parameters arrive.
        /// </summary>
        DateTime _inizio;
        DateTime _fine;
        /// <summary>
        /// Only forwarded as MaxData when leaving for the previous page or the calendar popup.
        /// </summary>
        DateTime _UltimaDataDisponibilita;
        /// <summary>
        /// The date of the booking being handled in ScriviDati's loop. ScriviEventoNelCalendario
        /// reads it, so it has to be set for each booking before that call.
        /// </summary>
        DateTime _data = DateTime.Now;
        public List<string> _elencoNomiCalendari = null;
        Postazione _postazione = null;
        /// <summary>
        /// The recurrence step, sent to both functions as frequenza. It comes from the Frequenza
        /// parameter.
        /// </summary>
        int frequenza = 0;
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        #endregion Private Properties
        
        #region Public Properties
        private static ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>();
        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);
        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }
        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }
        public string NomeClientePerBarbiere
        {
            get => _nomeClientePerBarbiere;
            set => SetProperty(ref _nomeClientePerBarbiere, value);
        }

        public int NMinutiSecondaNotificaCalendario
        {
            get => _nMinutiSecondaNotificaCalendario;
            set => SetProperty(ref _nMinutiSecondaNotificaCalendario, value);
        }
        public bool AttivaSecondaNotificaCalendario
        {
            get => _attivaSecondaNotificaCalendario;
            set => SetProperty(ref _attivaSecondaNotificaCalendario, value);
        }
        public int NMinutiPrimaNotificaCalendario
        {
            get => _nMinutiPrimaNotificaCalendario;
            set => SetProperty(ref _nMinutiPrimaNotificaCalendario, value);
        }
        public bool AttivaPrimaNotificaCalendario
        {
            get => _attivaPrimaNotificaCalendario;
            set => SetProperty(ref _attivaPrimaNotificaCalendario, value);
        }
        public bool AttivaCalendario
        {
            get => _attivaCalendario;
            set => SetProperty(ref _attivaCalendario, value);
        }
        public int NMinutiNotifica
        {
            get => _nMinutiNotifica;
            set => SetProperty(ref _nMinutiNotifica, value);
        }
        public bool AttivaNotifica
        {
            get => _attivaNotifica;
            set => SetProperty(ref _attivaNotifica, value);
        }
        public bool IsVisibleNotifica
        {
            get => _isVisibleNotifica;
            set => SetProperty(ref _isVisibleNotifica, value);
        }
        public bool IsVisibleCalendario
        {
            get => _isVisibleCalendario;
            set => SetProperty(ref _isVisibleCalendario, value);
        }
        public string NomeCalendarioScelto
        {
            get => _nomeCalendarioScelto;
            set => SetProperty(ref _nomeCalendarioScelto, value);
        }
        public List<string> ElencoNomiCalendari
        {
            get => _elencoNomiCalendari;
            set => SetProperty(ref _elencoNomiCalendari, value);
        }
        public ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }
        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }
        public bool IsVisibleCliente
        {
            get => _isVisibleCliente;
            set => SetProperty(ref _isVisibleCliente, value);
        }
        public bool IsVisibleConferma
        {
            get => _isVisibleConferma;
            set => SetProperty(ref _isVisibleConferma, value);
        }
        public string Giorno
        {
            get => _giorno;
            set => SetProperty(ref _giorno, value);
        }
        public string GiornoLungo
        {
            get => _giornolungo;
            set => SetProperty(ref _giornolungo, value);
        }
        public int NPrenotazioniDaCreare
        {
            get => _NPrenotazioniDaCreare;
            set => SetProperty(ref _NPrenotazioniDaCreare, value);
        }
        public string PeriodoLungo
        {
            get => _periodoLungo;
            set => SetProperty(ref _periodoLungo, value);
        }
        public string Periodo
        {
            get => _periodo;
            set => SetProperty(ref _periodo, value);
        }
        public string Ora
        {
            get => _ora;
            set => SetProperty(ref _ora, value);
        }
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        public string PrestazioneScelta
        {
            get => _prestazioneScelta;
            set => SetProperty(ref _prestazioneScelta, value);
        }
        #endregion Public Properties
        
        #region Constructors
        public PrenotazionePeriodicaConfermaViewModel(INavigationService navigationService)
        {
            // Starts hidden; only ContaPossibiliPrenotazioni turns it on, once the server reports
            // at least one booking that can be created.
            IsVisibleConferma = false;
            _navigationService = navigationService;
        }
        #endregion Constructors
        
        #region Public Methods
        public void GoCalendario()
        {
            // Opens the calendar picker only when at least one editable calendar name was loaded.
            // The full page state goes with it, together with VaiA naming this page, so the popup
            // can bring everything back here.
            if (ElencoNomiCalendari != null && ElencoNomiCalendari.Count > 0)
            {
                var parametri = new NavigationParameters();
                parametri.Add("Prestazioni", ElencoPrestazioni);
                parametri.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                parametri.Add("Fascia", _fascia);
                parametri.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                parametri.Add("elenco", _elencoCalendari);
                parametri.Add("VaiA", "PrenotazionePeriodicaConferma");
                parametri.Add("step", ListaStepsDaVisualizzare);
                parametri.Add("Giorno", Giorno);
                parametri.Add("inizio", _inizio);
                parametri.Add("fine", _fine);
                parametri.Add("MaxData", _UltimaDataDisponibilita);
                parametri.Add("Frequenza", frequenza);
                if (_postazione != null)
                {
                    parametri.Add("Postazione", _postazione);
                }
                _navigationService.NavigateAsync("PopUpCalendari", parametri);
            }
        }
        /// <summary>
        /// The path is absolute, so Prism rebuilds the navigation stack from MainPage instead of
        /// pushing MainPage on top of the booking pages.
        /// </summary>
        public void Annulla()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | Annulla");
            _navigationService.NavigateAsync($"/MainPage");
        }
        public void GoBack()
        {
            // Sends the current selections back with Azione set to PrenotazionePeriodica, so the
            // previous page can restore its state.
            var parameter = new NavigationParameters();
            parameter.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameter.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameter.Add("Prestazioni", ElencoPrestazioni);
            parameter.Add("Giorno", Giorno);
            parameter.Add("Fascia", _fascia);
            parameter.Add("inizio", _inizio);
            parameter.Add("fine", _fine);
            parameter.Add("Azione", "PrenotazionePeriodica");
            parameter.Add("MaxData", _UltimaDataDisponibilita);
            parameter.Add("Frequenza", frequenza);
            parameter.Add("step", ListaStepsDaVisualizzare);
            if (_postazione != null)
            {
                parameter.Add("Postazione", _postazione);
            }
            // App.NStepPrenotazione is the index InitializeAsync uses to highlight the current
            // step. Lowering it by one before going back lets the previous page highlight its own
            // step.
            App.NStepPrenotazione--;
            _navigationService.GoBackAsync(parameter);
        }
        public void Conferma()
        {
            ScriviDati().Await();
        }
        /// <summary>
        /// Creates the bookings and reports how many were made. When CreaPrenotazioni returns null
        /// or an empty list, no message is shown and the page does not navigate.
        /// </summary>
        private async Task ScriviDati()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviDati");
            List<PrenotazioneSemplice> _prenotazioniCreate = await CreaPrenotazioni();
            if (_prenotazioniCreate != null)
            {
                int NScritti = 0;
                NScritti = _prenotazioniCreate.Count;
                if (NScritti > 0)
                {
                    string messaggio = "";
                    // The thanks line is appended only when the signed-in client booked for
                    // themselves.
                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                    {
                        messaggio = Resources.AppResources.Grazie + " " + Environment.NewLine + " " +
                           Resources.AppResources.LePuoiVerificareNellaSezionePrenotazioni;
                    }
                    // Reports created bookings against the earlier count. For example, if 10 were
                    // created of the 12 counted by ContaPossibiliPrenotazioni, the localized text
                    // reads confirmed 10 of 12.
                    await App.Current.MainPage.DisplayAlert(Resources.AppResources.PrenotazionePeriodica,
                        Resources.AppResources.Confermate + " " + NScritti.ToString() + Resources.AppResources.Su + " " + NPrenotazioniDaCreare.ToString() + " " + Resources.AppResources.Prenotazioni + "!" +
                        messaggio,
                        Resources.AppResources.AlertOK);
                    // Local notifications and calendar events are written only for the signed-in
                    // client's own bookings, in one pass per created booking.
                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                        foreach (PrenotazioneSemplice prenotazione in _prenotazioniCreate)
                        {
                            // Seconds are dropped. This assignment hands the booking's day to
                            // ScriviEventoNelCalendario further down.
                            _data = new DateTime(prenotazione.DataOra.Year, prenotazione.DataOra.Month, prenotazione.DataOra.Day,
                                prenotazione.DataOra.Hour, prenotazione.DataOra.Minute, 0);
                            // A disabled toggle or a zero lead time skips the notification. A used
                            // lead time is saved in Settings as the default the next time this
                            // page opens.
                            if (AttivaNotifica && NMinutiNotifica > 0)
                            {
                                Settings.NMinutiAvviso = NMinutiNotifica;
                                string NotificaTitolo = Resources.AppResources.Prenotazione + " " + Settings.NomeBarbiere;
                                string NotificaCorpo = Resources.AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " +
                                Settings.NomeBarbiere +
                                Resources.AppResources.TiAspettaPer + " " + PrestazioneScelta;
                                // The date comes from the booking and the time from the slot
                                // start. For a slot starting at 15:00 with 30 minutes lead, the
                                // alert fires at 14:30 on that booking's day.
                                var time = new DateTime(_data.Year, _data.Month, _data.Day,
                                    _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                // Uses the booking ID returned by the server as the notification
                                // ID.
                                Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(NotificaTitolo, NotificaCorpo, prenotazione.ID,
                                    time.AddMinutes(-_nMinutiNotifica));
                            }
                            // Needs a calendar name, which LeggiCalendari or the Calendario
                            // parameter provides.
                            if (AttivaCalendario && NomeCalendarioScelto != "")
                            {
                                ScriviEventoNelCalendario().Await();
                            }
                        }
                    // Empties the cached entries under these keys for the signed-in client, so
                    // pages that read them fetch fresh data that includes the new bookings. The
                    // keys use App.ID_Cliente, not the ID of the client being booked for.
                    MonkeyCache.FileStore.Barrel.Current.Empty("LeggiProssima|" + App.ID_Cliente, "ListaPrenotazioni|" + App.ID_Cliente, "ContaProssimePrenotazioni|" + App.ID_Cliente);
                    // Absolute navigation, so the booking pages are removed from the stack after a
                    // successful confirmation.
                    await _navigationService.NavigateAsync($"/MainPage");
                }
            }
        }
        private async Task<List<PrenotazioneSemplice>> CreaPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni");
            // Retries a failed attempt when it throws WebException, HttpRequestException or
            // TimeoutException. There are up to five retries, waiting 2^n seconds before retry n:
            // 2, 4, 8, 16 and 32 seconds, 62 seconds at most.
            var policyCreaPrenotazione = Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt =>
                {
                    return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                });

            List<PrenotazioneSemplice> _prenotazioni = new List<PrenotazioneSemplice>();
            // ExecuteAndCaptureAsync does not rethrow. When the last retry also throws, the
            // outcome is Failure and Result is null, which ScriviDati treats as nothing created.
            var policyResult = await policyCreaPrenotazione.ExecuteAndCaptureAsync(async () => await CreaPrenotazioni2());
            // Reset here as well, because an attempt that throws skips the reset inside
            // CreaPrenotazioni2.
            IsWaiting = false;
            // Vibrates only when every attempt threw. An attempt that ends with a captured error
            // vibrates inside CreaPrenotazioni2 and still counts as a success to the policy.
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result;
        }
        /// <summary>
        /// A single attempt. It posts the booking data as a JSON object of string pairs and turns
        /// the reply into the list of bookings the server created.
        /// </summary>
        private async Task<List<PrenotazioneSemplice>> CreaPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2");
            IsWaiting = true;
            Exception error = null;
            // A null note becomes empty text, so the note key is sent with a string value.
            if (Note == null) Note = "";
            string risultato = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var uri = "https://booking-functions.example/api/CreaPrenotazionePeriodica";
                    // Azure Functions reads the function key from the x-functions-key header.
                    client.DefaultRequestHeaders.Add("x-functions-key", "<CREA_PRENOTAZIONE_PERIODICA_FUNCTION_KEY>");
                    var data = new Dictionary<string, string>();
                    data.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    data.Add("id_barbiere", App.ID_Barbiere.ToString());
                    // One service is sent as id_prestazione, several as prestazioni with the IDs
                    // joined by pipes. For example, IDs 3, 7 and 12 become 3|7|12 once the
                    // trailing pipe is removed. With no services, neither key is sent.
                    if (ElencoPrestazioni.Count == 1)
                    {
                        data.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    }
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => sb.Append(s.ID.ToString() + "|"));
                        sb.Remove(sb.Length - 1, 1);
                        data.Add("prestazioni", sb.ToString());
                    }
                    data.Add("giorno", Giorno);
                    // Dates are sent as separate day, month and year numbers. For example, a start
                    // on day 5 of month 3 sends iniziogiorno 5 and iniziomese 3.
                    data.Add("iniziogiorno", _inizio.Day.ToString());
                    data.Add("iniziomese", _inizio.Month.ToString());
                    data.Add("inizioanno", _inizio.Year.ToString());
                    data.Add("finegiorno", _fine.Day.ToString());
                    data.Add("finemese", _fine.Month.ToString());
                    data.Add("fineanno", _fine.Year.ToString());
                    // The slot start is sent as plain numbers: a 09:30 start sends ora 9 and
                    // minuti 30.
                    data.Add("ora", _fascia.Inizio.Hours.ToString());
                    data.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    data.Add("frequenza", frequenza.ToString());
                    data.Add("creatoda", "C");
                    data.Add("note", Note);
                    // The station key is added only when a station came in the parameters.
                    if (_postazione != null)
                    {
                        data.Add("id_postazione", _postazione.ID.ToString());
                    }
                    var content = new StringContent(
                        JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(Settings.Indirizzo($"{uri}"), content);
                    risultato = await result.Content.ReadAsStringAsync();
                    // A non-success status is recorded as an error but not thrown, so the policy
                    // does not retry it and the method returns null.
                    if (!result.IsSuccessStatusCode) error = new HttpRequestException(risultato);
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                // The filter lets the three network exception types escape to the retry policy.
                // Any other exception is kept here and turns into a null result.
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2 | KO");
                Vibration.Vibrate();
                return null;
            }
            // The successful reply is parsed as a JSON array of PrenotazioneSemplice.
            return JsonConvert.DeserializeObject<List<PrenotazioneSemplice>>(risultato);
        }
        /// <summary>
        /// Turns the server's reply into NPrenotazioniDaCreare. An empty or non-numeric reply
        /// leaves 0 and keeps the confirm button hidden. For example, the reply 12 sets the count
        /// to 12 and shows the button.
        /// </summary>
        public async Task ContaPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ContaPossibiliPrenotazioni");
            int nPrenotazioni = 0;
            string risultato = await LeggiPossibiliPrenotazioni();
            if (risultato != "")
            {
                Int32.TryParse(risultato, out nPrenotazioni);
            }
            NPrenotazioniDaCreare = nPrenotazioni;
            if (NPrenotazioniDaCreare > 0)
            {
                IsVisibleConferma = true;
            }
        }

        private async Task<string> LeggiPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni");
            // Uses the same retry schedule as CreaPrenotazioni: up to five retries on the three
            // network exception types, after 2 to 32 seconds.
            var policyLeggiPossibiliPrenotazioni = Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt =>
                {
                    return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                });

            var policyResult = await policyLeggiPossibiliPrenotazioni.ExecuteAndCaptureAsync(async () => await LeggiPossibiliPrenotazioni2());
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            // After a final failure Result is null. It becomes an empty string, which
            // ContaPossibiliPrenotazioni reads as zero.
            return policyResult.Result ?? "";
        }

        /// <summary>
        /// Sends the same services, weekday, range, slot, frequency and station as
        /// CreaPrenotazioni2, but without client, creator and note. It returns the raw reply text
        /// whatever the status code, and ContaPossibiliPrenotazioni does the parsing.
        /// </summary>
        private async Task<string> LeggiPossibiliPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var uri2 = "https://booking-functions.example/api/ContaPossibiliPrenotazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<CONTA_POSSIBILI_PRENOTAZIONI_FUNCTION_KEY>");
                    var data = new Dictionary<string, string>();
                    data.Add("id_barbiere", App.ID_Barbiere.ToString());
                    if (ElencoPrestazioni.Count == 1)
                    {
                        data.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    }
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => sb.Append(s.ID.ToString() + "|"));
                        sb.Remove(sb.Length - 1, 1);
                        data.Add("prestazioni", sb.ToString());
                    }
                    data.Add("giorno", Giorno);
                    data.Add("iniziogiorno", _inizio.Day.ToString());
                    data.Add("iniziomese", _inizio.Month.ToString());
                    data.Add("inizioanno", _inizio.Year.ToString());
                    data.Add("finegiorno", _fine.Day.ToString());
                    data.Add("finemese", _fine.Month.ToString());
                    data.Add("fineanno", _fine.Year.ToString());
                    data.Add("ora", _fascia.Inizio.Hours.ToString());
                    data.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    data.Add("frequenza", frequenza.ToString());
                    if (_postazione != null)
                    {
                        data.Add("id_postazione", _postazione.ID.ToString());
                    }
                    var content2 = new StringContent(
                        JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                    var result2 = await client.PostAsync(Settings.Indirizzo($"{uri2}"), content2);
                    risultato = await result2.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                // Same filter as in CreaPrenotazioni2. Network exceptions go to the retry policy;
                // anything else ends the attempt with an empty string.
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2 | KO");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }
        /// <summary>
        /// Writes one event for the booking whose day is in _data to the calendar named
        /// NomeCalendarioScelto. The event gets up to two reminders taken from the page toggles.
        /// </summary>
        private async Task ScriviEventoNelCalendario()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                // Builds the start the same way as the local notification: _data's day with the
                // slot start time.
                DateTime inizioAppuntamento = new DateTime(_data.Year, _data.Month, _data.Day,
                    _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                var reminders = new List<CalendarEventReminder>();
                var reminder1 = new CalendarEventReminder();
                // Each reminder is added only when its toggle is on and its minutes are positive,
                // and those minutes are saved as the next default. For example, 60 and 15 give two
                // reminders, one hour and a quarter hour before the start.
                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    reminder1.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    reminders.Add(reminder1);
                    Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }
                var reminder2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    reminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    reminders.Add(reminder2);
                    Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }
                // The end is the start plus the minutes of _prestazioneDaPrenotazione when it is
                // set, otherwise the sum of every service's NMinuti. For example, services of 30
                // and 15 minutes starting at 10:00 end at 10:45.
                var newEvent = new CalendarEvent
                {
                    Name = PrestazioneScelta + " da " + Settings.NomeBarbiere,
                    Start = inizioAppuntamento,
                    End = inizioAppuntamento.AddMinutes(_prestazioneDaPrenotazione != null
                        ? _prestazioneDaPrenotazione.NMinuti
                        : ElencoPrestazioni.Sum(p => p.NMinuti)),
                    Location = App.BarbiereIndirizzo
                };
                if (reminders.Count > 0)
                {
                    newEvent.Reminders = reminders;
                }
                Boolean Trovato = false;
                int i = 0;
                // Looks for the index of the chosen name in the editable calendars. If no calendar
                // has that name, no event is written.
                foreach (Calendar calendar in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == calendar.Name)
                    {
                        Trovato = true;
                        break;
                    }
                    i++;
                }
                if (Trovato)
                {
                    // Saved so that LeggiCalendari can preselect this calendar the next time the
                    // page opens.
                    Settings.NomeCalendario = NomeCalendarioScelto;
                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[i], newEvent);
                }
                IsWaiting = false;
            }
        }
        /// <summary>
        /// Fills the calendar choice. It requests calendar permission when it is not yet granted,
        /// keeps only editable calendars, then preselects the only one, the name saved in
        /// Settings.NomeCalendario, or the first one. No editable calendar, or any exception, hides
        /// the calendar section.
        /// </summary>
        private async Task LeggiCalendari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiCalendari");
            try
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var elencoCalendari = await CrossCalendars.Current.GetCalendarsAsync();
                        _elencoCalendari.Clear();
                        // The list is rebuilt from the editable calendars. ElencoNomiCalendari
                        // receives a new list whose names follow the same order, so an index into
                        // one matches the other.
                        _elencoCalendari = new List<Calendar>(elencoCalendari.Where(item => item.CanEditEvents));
                        ElencoNomiCalendari = new List<String>();
                        foreach (Calendar c in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(c.Name);
                        }
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                        }
                        else
                        {
                            if (_elencoCalendari.Count == 1)
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }
                            else
                            {
                                Boolean Trovato = false;
                                int i = 0;
                                // A blank saved name skips the search, and the first calendar is
                                // chosen.
                                if (Settings.NomeCalendario != "")
                                {
                                    foreach (Calendar calendar in _elencoCalendari)
                                    {
                                        if (calendar.Name == Settings.NomeCalendario)
                                        {
                                            Trovato = true;
                                            break;
                                        }
                                        i++;
                                    }
                                }
                                if (Trovato)
                                {
                                    NomeCalendarioScelto = _elencoCalendari[i].Name;
                                }
                                else
                                {
                                    NomeCalendarioScelto = _elencoCalendari[0].Name;
                                }
                            }
                        }
                    }
                    catch (FeatureNotSupportedException)
                    {
                        IsVisibleCalendario = false; // Handle not supported on device exception
                    }
                    catch (FeatureNotEnabledException)
                    {
                        IsVisibleCalendario = false; // Handle not enabled on device exception
                    }
                    catch (PermissionException)
                    {
                        IsVisibleCalendario = false; // Handle permission exception
                    }
                    catch (Exception)
                    {
                        IsVisibleCalendario = false;
                    }
                }
                else
                {
                    // An Unknown status leaves the section as it was; any other refusal hides it.
                    if (status != PermissionStatus.Unknown)
                    {
                        IsVisibleCalendario = false;
                    }
                }
            }
            catch (Exception)
            {
                IsVisibleCalendario = false;
            }
        }
        #endregion Public Methods
        
        #region Protect Methods
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        /// <summary>
        /// Runs when Prism navigates to the page. It needs a step list with an entry at
        /// App.NStepPrenotazione, plus the Fascia, inizio, fine and Frequenza parameters, all read
        /// before the count request at the end.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }
            // Highlights the current step at full opacity, using the app's PrimaryColor resource
            // converted from a Forms Color to System.Drawing.Color.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore =
                (System.Drawing.Color)(Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)(parameters["Prestazioni"]);
                // With no services there is nothing to book, so the page goes back. One service
                // shows its description; several show Varie.
                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync().Await();
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    PrestazioneScelta = "Varie";
                }
            }
            else
            {
                _navigationService.GoBackAsync().Await();
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = parameters["Giorno"].ToString();
                // Maps the three-letter weekday code to its localized full name. An unrecognized
                // code leaves GiornoLungo unchanged.
                switch (Giorno)
                {
                    case "LUN":
                        this.GiornoLungo = Resources.AppResources.Lunedi;
                        break;
                    case "MAR":
                        this.GiornoLungo = Resources.AppResources.Martedi;
                        break;
                    case "MER":
                        this.GiornoLungo = Resources.AppResources.Mercoledi;
                        break;
                    case "GIO":
                        this.GiornoLungo = Resources.AppResources.Giovedi;
                        break;
                    case "VEN":
                        this.GiornoLungo = Resources.AppResources.Venerdi;
                        break;
                    case "SAB":
                        this.GiornoLungo = Resources.AppResources.Sabato;
                        break;
                    case "DOM":
                        this.GiornoLungo = Resources.AppResources.Domenica;
                        break;
                }
            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                // Ora shows the slot's own description text.
                this.Ora = _fascia.Descrizione;
            }
            if (parameters.ContainsKey("MaxData"))
            {
                _UltimaDataDisponibilita = (DateTime)parameters["MaxData"];
            }
            if (parameters.ContainsKey("inizio"))
            {
                _inizio = (DateTime)parameters["inizio"];
            }
            if (parameters.ContainsKey("fine"))
            {
                _fine = (DateTime)parameters["fine"];
            }
            // Year 1 is DateTime's default, so the period text appears only when both ends were
            // passed. For example, day 3 of month 3 to day 28 of month 4 gives Periodo 3/3-28/4.
            // PeriodoLungo uses the current culture's day and month names.
            if (_inizio.Year > 1 && _fine.Year > 1)
            {
                this.Periodo = _inizio.Day.ToString() + "/" + _inizio.Month.ToString() + "-" + _fine.Day.ToString() + "/" + _fine.Month.ToString();
                this.PeriodoLungo = "da " + _inizio.ToString("dddd dd MMMM yyyy") + " a " + _fine.ToString("dddd dd MMMM yyyy");
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                // The client's name is shown only to an account whose TipoAccount is B.
                if (App.TipoAccount == "B") NomeClientePerBarbiere = _Nome_ClienteCheStaPrenotando;
            }

            // For an own booking, the sections are made visible before LeggiCalendari runs, so a
            // failure there can still hide the calendar section. The toggles start on, with lead
            // times taken from Settings.
            if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
            {
                IsVisibleCalendario = true;
                IsVisibleNotifica = true;
                await LeggiCalendari();

                //attiva notifica
                AttivaNotifica = true;
                NMinutiNotifica = Settings.NMinutiAvviso;
                //attiva calendario
                AttivaCalendario = true;
                AttivaPrimaNotificaCalendario = true;
                NMinutiPrimaNotificaCalendario = Settings.NMinutiPrimoAvvisoCalendario;
                AttivaSecondaNotificaCalendario = true;
                NMinutiSecondaNotificaCalendario = Settings.NMinutiSecondoAvvisoCalendario;
            }
            else
            {
                IsVisibleCalendario = false;
                IsVisibleNotifica = false;
            }
            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }          
            // The client block is visible only for B accounts.
            IsVisibleCliente = App.TipoAccount == "B" ? true : false;
            // Read after LeggiCalendari, so a calendar name passed in by navigation overrides the
            // automatic choice.
            if (parameters.ContainsKey("Calendario"))
            {
                NomeCalendarioScelto = parameters["Calendario"].ToString();
            }

            // Runs last, because the count request uses the services, weekday, range, slot,
            // frequency and station set above.
            ContaPossibiliPrenotazioni().Await();
        }
        #endregion Protect Methods
    }
}
