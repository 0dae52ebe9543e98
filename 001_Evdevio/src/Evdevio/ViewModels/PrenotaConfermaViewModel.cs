/*
 * Runs the last step of a booking. InitializeAsync reads the chosen services, date, time band,
 * customer and optional station from navigation parameters, and may start a countdown that returns
 * to the previous page when it runs out. Confirming posts the booking to a remote HTTP API,
 * retrying on network errors. When a payment account is set and a deposit or price applies, a
 * hidden PayPal form can be submitted in a web view first, and OnNavigating continues to
 * confirmation when the success page loads. After a successful save for the signed-in customer, it
 * clears cached booking data, records the payment, schedules local notifications, writes a
 * calendar event and navigates on. The step list, indexed by App.NStepPrenotazione, and the
 * stopwatch are shared by every exit path, each of which stops the countdown first.
 */
using Acr.UserDialogs;
using Evdevio.DependencyService;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{

    /// <summary>
    /// Implements IInitializeAsync so the navigation framework awaits InitializeAsync with the
    /// incoming parameters. It implements ILoaderInterface so Show and Hide can forward to the
    /// platform loader registered in the dependency service.
    /// </summary>
    public class PrenotaConfermaViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {

        #region Dichiarazioni
        private int _time;
        /// <summary>
        /// Countdown length in seconds. Time is recomputed from it on each timer tick, so this
        /// value itself never counts down.
        /// </summary>
        private int _nSeconds;
        private Color _timerTextColor;
        private Color _coloreTestoTimer;
        /// <summary>
        /// Created only when the server enables the timer. Every access is guarded by TimerIsActive
        /// because this stays null otherwise.
        /// </summary>
        private System.Diagnostics.Stopwatch _stopwatch;
        private ImageSource _imageSourceImmagine;
        private List<Calendar> _elencoCalendari = new List<Calendar>();
        private INavigationService _navigationService;
        /// <summary>
        /// Services chosen on earlier pages, replaced by the "Prestazioni" parameter. In the
        /// per-row booking path its indexes run in parallel with the time band's package arrays.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private bool _isVisibleClockBlack;
        private bool _timerIsActive;
        private bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEnabledConferma;
        private bool _isVisibleCliente;
        private bool _isPlaying;
        private bool _isVisibleCalendario;
        private bool _isVisibleNotifica;
        /// <summary>
        /// These switches and minute counts are bound to the UI and read only after a successful
        /// save, in DoConferma and ScriviEventoNelCalendario. A minute value of zero disables the
        /// matching reminder even when its switch is on.
        /// </summary>
        private bool _attivaNotifica;
        private bool _attivaCalendario;
        private bool _attivaPrimaNotificaCalendario;
        private bool _attivaSecondaNotificaCalendario;
        private bool _isVisiblePostazione;
        private bool _isVisibleSceltiAltroOrario;
        private bool _isEnabledAnnulla;
        /// <summary>
        /// Set at the start of DoConferma before any await and never cleared in this class. A
        /// second tap while the first save is still awaiting finds it true and does nothing.
        /// </summary>
        private bool _confermaEffettuato;
        private bool isVisibleConferma;
        private bool isVisibleConfermaEPaga;
        /// <summary>
        /// True when any chosen service has a deposit above zero. It makes ConfermaEPaga charge the
        /// deposit total instead of the full price, and it hides the plain confirmation button.
        /// </summary>
        private bool esisteCaparra;
        private bool isVisibleWebView;

        /// <summary>
        /// Set by OnNavigating just before it calls DoConferma. DoConferma reads it after the save
        /// to decide whether to record the payment.
        /// </summary>
        private bool _pagatoPayPal;

        /// <summary>
        /// Countdown seconds read from the server in InitializeAsync. Zero means no timer.
        /// </summary>
        private int _timerValue;
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Parsed from the server reply in DoConferma. It is then reused as the reminder
        /// notification id, its negative as the rating notification id, the calendar cache key and
        /// the id sent with the payment record.
        /// </summary>
        private int _id_Prenotazione;
        private int _nMinutiNotifica;
        private int _nMinutiPrimaNotificaCalendario;
        private int _nMinutiSecondaNotificaCalendario;
        private DateTime _data;
        private string _prestazioneScelta;

        private string _ora;
        private string _dataVisualizzata;
        private string _dataVisualizzataCorpo;
        private string _Nome_ClienteCheStaPrenotando;
        private string _nomeCalendarioScelto;
        private string _note;
        private string _postazione;
        private string _colorePostazione;
        private string _prestazioneSceltaCompleta;
        /// <summary>
        /// Read from the server during initialization. Null or empty keeps the pay button hidden;
        /// otherwise it fills the business field of the payment form.
        /// </summary>
        private string PayPalBusiness;

        private HtmlWebViewSource _testoHtmlWebViewSource;

        /// <summary>
        /// Time band received from the previous page. Its start time anchors notifications and the
        /// calendar event, and its availability id lists and half-band flags are sent with the
        /// booking.
        /// </summary>
        private FasciaConNPostazioni _fascia;
        public List<string> _elencoNomiCalendari;
        /// <summary>
        /// Optional station; it is added to outgoing navigation parameters only when set.
        /// </summary>
        private Postazione postazioneScelta;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;

        /// <summary>
        /// Both properties resolve the dependency service on every read instead of keeping an
        /// instance.
        /// </summary>
        private static ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>();
        private static IRatingService RS => Xamarin.Forms.DependencyService.Get<IRatingService>();

        /// <summary>
        /// Each read of these properties builds a new DelegateCommand bound to the matching method.
        /// The page takes whichever instance it reads when binding.
        /// </summary>
        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);
        public DelegateCommand ConfermaEPagaCommand => new DelegateCommand(ConfermaEPaga);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand => new DelegateCommand(DoConferma);
        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);

        /// <summary>
        /// Created once in the constructor. The web view passes it the URL it is about to load, and
        /// OnNavigating matches that URL against the payment return pages.
        /// </summary>
        public DelegateCommand<string> NavigatingCommand { get; }

        /// <summary>
        /// One instance is kept for the page's lifetime; ConfermaEPaga only replaces its Html.
        /// </summary>
        public HtmlWebViewSource TestoHtmlWebViewSource
        {
            get { return _testoHtmlWebViewSource; }
            set { SetProperty(ref _testoHtmlWebViewSource, value); }
        }

        public bool IsVisibleWebView
        {
            get { return isVisibleWebView; }
            set { SetProperty(ref isVisibleWebView, value); }
        }

        public bool IsVisibleConfermaEPaga
        {
            get { return isVisibleConfermaEPaga; }
            set { SetProperty(ref isVisibleConfermaEPaga, value); }
        }


        public bool IsVisibleConferma
        {
            get { return isVisibleConferma; }
            set { SetProperty(ref isVisibleConferma, value); }
        }


        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }

        /// <summary>
        /// Guards every use of Stopwatch, since the stopwatch exists only when the countdown is
        /// enabled.
        /// </summary>
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
        }
        public System.Diagnostics.Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set { SetProperty(ref _stopwatch, value); }
        }
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set { SetProperty(ref _timerTextColor, value); }
        }
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set { SetProperty(ref _coloreTestoTimer, value); }
        }
        public int Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }
        public string PrestazioneSceltaCompleta
        {
            get { return _prestazioneSceltaCompleta; }
            set { SetProperty(ref _prestazioneSceltaCompleta, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public bool IsEnabledAnnulla
        {
            get { return _isEnabledAnnulla; }
            set { SetProperty(ref _isEnabledAnnulla, value); }
        }
        public bool IsVisibleSceltiAltroOrario
        {
            get { return _isVisibleSceltiAltroOrario; }
            set { SetProperty(ref _isVisibleSceltiAltroOrario, value); }
        }
        public string ColorePostazione
        {
            get { return _colorePostazione; }
            set { SetProperty(ref _colorePostazione, value); }
        }
        public bool IsVisiblePostazione
        {
            get { return _isVisiblePostazione; }
            set { SetProperty(ref _isVisiblePostazione, value); }
        }
        public string Postazione
        {
            get { return _postazione; }
            set { SetProperty(ref _postazione, value); }
        }
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }
        public int NMinutiSecondaNotificaCalendario
        {
            get { return _nMinutiSecondaNotificaCalendario; }
            set { SetProperty(ref _nMinutiSecondaNotificaCalendario, value); }
        }
        public bool AttivaSecondaNotificaCalendario
        {
            get { return _attivaSecondaNotificaCalendario; }
            set { SetProperty(ref _attivaSecondaNotificaCalendario, value); }
        }
        public int NMinutiPrimaNotificaCalendario
        {
            get { return _nMinutiPrimaNotificaCalendario; }
            set { SetProperty(ref _nMinutiPrimaNotificaCalendario, value); }
        }
        public bool AttivaPrimaNotificaCalendario
        {
            get { return _attivaPrimaNotificaCalendario; }
            set { SetProperty(ref _attivaPrimaNotificaCalendario, value); }
        }
        public bool AttivaCalendario
        {
            get { return _attivaCalendario; }
            set { SetProperty(ref _attivaCalendario, value); }
        }
        public int NMinutiNotifica
        {
            get { return _nMinutiNotifica; }
            set { SetProperty(ref _nMinutiNotifica, value); }
        }
        public bool AttivaNotifica
        {
            get { return _attivaNotifica; }
            set { SetProperty(ref _attivaNotifica, value); }
        }
        public bool IsVisibleNotifica
        {
            get { return _isVisibleNotifica; }
            set { SetProperty(ref _isVisibleNotifica, value); }
        }
        public bool IsVisibleCalendario
        {
            get { return _isVisibleCalendario; }
            set { SetProperty(ref _isVisibleCalendario, value); }
        }
        public string NomeCalendarioScelto
        {
            get { return _nomeCalendarioScelto; }
            set { SetProperty(ref _nomeCalendarioScelto, value); }
        }
        /// <summary>
        /// Names of the editable calendars, in the same order as _elencoCalendari. GoCalendario
        /// does nothing while this is null or empty.
        /// </summary>
        public List<string> ElencoNomiCalendari
        {
            get { return _elencoNomiCalendari; }
            set { SetProperty(ref _elencoNomiCalendari, value); }
        }
        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { SetProperty(ref _isPlaying, value); }
        }
        public bool IsVisibleCliente
        {
            get { return _isVisibleCliente; }
            set { SetProperty(ref _isVisibleCliente, value); }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public bool IsEnabledConferma
        {
            get { return _isEnabledConferma; }
            set { SetProperty(ref _isEnabledConferma, value); }
        }
        public DateTime Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }
        public string DataVisualizzata
        {
            get { return _dataVisualizzata; }
            set { SetProperty(ref _dataVisualizzata, value); }
        }
        public string DataVisualizzataCorpo
        {
            get { return _dataVisualizzataCorpo; }
            set { SetProperty(ref _dataVisualizzataCorpo, value); }
        }
        public string PrestazioneScelta
        {
            get { return _prestazioneScelta; }
            set { SetProperty(ref _prestazioneScelta, value); }
        }
        public string Ora
        {
            get { return _ora; }
            set { SetProperty(ref _ora, value); }
        }

        /// <summary>
        /// Computed in ConfermaEPaga and sent later by ScriviPrenotazionePagata2, so it holds the
        /// amount of the last payment form built on this page.
        /// </summary>
        private decimal importoDaPagare;

        #endregion

        /// <summary>
        /// Sets the initial layout: plain confirmation visible, pay button and web view hidden
        /// until InitializeAsync reads the payment account. The HTML source starts empty so the
        /// bound web view has a valid source from the start.
        /// </summary>
        public PrenotaConfermaViewModel(INavigationService navigationService)
        {

            _navigationService = navigationService;
            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;

            NomeCalendarioScelto = "";
            IsWaiting = false;
            ColorePostazione = "#FFFFFF";
            IsVisibleSceltiAltroOrario = false;
            IsVisibleConferma = true;
            IsVisibleConfermaEPaga = false;
            IsVisibleWebView = false;
            NavigatingCommand = new DelegateCommand<string>(OnNavigating);

            TestoHtmlWebViewSource = new HtmlWebViewSource();
            TestoHtmlWebViewSource.Html = "";


            _pagatoPayPal = false;

        }
        /// <summary>
        /// Opens the calendar picker popup with the whole page state, including the editable
        /// calendar list and "VaiA" naming this page. When this page is later initialized with a
        /// "Calendario" parameter, InitializeAsync takes it as the chosen calendar name.
        /// </summary>
        public void GoCalendario()
        {
            if (ElencoNomiCalendari != null && ElencoNomiCalendari.Count > 0)
            {
                NavigationParameters param = new NavigationParameters
                {
                    { "Prestazioni", ElencoPrestazioni },
                    { "Data", Data },
                    { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                    { "Fascia", _fascia },
                    { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                    { "elenco", _elencoCalendari },
                    { "VaiA", "PrenotaConferma" },
                    {"step",ListaStepsDaVisualizzare },
                    {"elencoPP",elencoPP }
                };
                if (postazioneScelta != null)
                {
                    param.Add("Postazione", postazioneScelta);
                }
                // The navigation task is discarded, so errors from it are not observed here.
                _ = _navigationService.NavigateAsync("PopUpCalendari", param);
            }
        }
        /// <summary>
        /// Returns to the previous booking page, clearing the progress steps this page marked.
        /// StartTimer also calls it when the countdown reaches zero.
        /// </summary>
        public void GoBack()
        {
            if (TimerIsActive)
            {
                // Stopping the stopwatch also makes the next timer tick return false, which ends
                // the periodic callback.
                Stopwatch.Stop();
            }
            // With the timer active, two entries of the step list are rolled back; without it,
            // one. Each entry is blanked, set to white and dimmed to 0.5 opacity. For example,
            // with NStepPrenotazione at 4 the timer case resets steps 4 and 3 and leaves the index
            // at 2.
            if (TimerIsActive)
            {
                for (int i = 0; i < 2; i++)
                {
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione--;
                }
            }
            else
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                App.NStepPrenotazione--;
            }
            // Hands the unchanged selection back so the previous page can rebuild its state.
            // "Data" uses the backing field, which holds the same value as Data.
            NavigationParameters param = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "Data", _data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Fascia", _fascia },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                {"elencoPP",elencoPP },
                {"SceltaPostazioneConFoto",SceltaPostazioneConFoto }
            };
            if (postazioneScelta != null)
            {
                param.Add("Postazione", postazioneScelta);
            }

            // Shows the platform loader before navigating; this method does not hide it.
            Show("un attimo...");
            // The previous page depends on the booking order setting. "COQU" goes back to
            // PrenotaQuando, and any other value goes back to PrenotaData.
            if (App.OrdinePrenotazione == "COQU")
            {
                _ = _navigationService.NavigateAsync("PrenotaQuando", param);
            }
            else
            {
                _ = _navigationService.NavigateAsync("PrenotaData", param);
            }
        }
        /// <summary>
        /// Abandons the booking after stopping the countdown. The leading slash makes the
        /// navigation absolute, so MainPage replaces the whole navigation stack.
        /// </summary>
        public void Annulla()
        {
            Analytics.TrackEvent("PrenotaConferma | Annulla");
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            _ = _navigationService.NavigateAsync("/MainPage");
        }
        /// <summary>
        /// Builds an auto-submitting payment form and shows it in the web view. The booking itself
        /// is saved only later, when OnNavigating sees the success return page.
        /// </summary>
        private void ConfermaEPaga()
        {
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }
            //it's a live PayPal server - it's not sandbox..(i.e. test).

            importoDaPagare = 0;
            string desc = "";
            // Deposits take priority. If any service has a deposit, the amount is the sum of all
            // deposits; otherwise it is the sum of full prices. For example, deposits 5 and 0 with
            // prices 20 and 15 give 5.00 labelled Caparra, while deposits 0 and 0 give 35.00
            // labelled Prenotazione.
            if (esisteCaparra)
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Caparra);
                desc = "Caparra";
            }
            else
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Prezzo);
                desc = "Prenotazione";
            }

            // The form is hidden and posts a buy-now request with the business account, Italian
            // locale, amount, euro currency, no notes or shipping, and separate return pages for
            // success and cancel.
            StringBuilder htmlString = new StringBuilder();
            htmlString.AppendLine("<form action=\"https://www.paypal.com/cgi-bin/webscr\" method=\"post\" target=\"_top\" id=\"FormPayPal\" hidden>");
            htmlString.AppendLine("<input type=\"hidden\" name=\"cmd\" value=\"_xclick\">");
            htmlString.Append("<input type=\"hidden\" name=\"business\" value=\"");
            htmlString.Append(PayPalBusiness);
            htmlString.AppendLine("\">");
            htmlString.AppendLine("<input type=\"hidden\" name=\"lc\" value=\"IT\" >");
            htmlString.Append("<input type=\"hidden\" name=\"item_name\" value=\"");
            htmlString.AppendLine(desc);
            htmlString.AppendLine("\" > ");
            htmlString.Append("<input type=\"hidden\" name=\"item_number\" value=\"");
            // The item number is the current time formatted as hour, minute, day, month and year.
            htmlString.Append(DateTime.Now.ToString("hhmmddMMyyyy"));
            htmlString.AppendLine("\" > ");
            htmlString.Append("<input type=\"hidden\" name=\"amount\" value=\"");
            // Formats with two decimals, then swaps a comma for a dot because the current culture
            // may use a comma. For example, 12.5 under an Italian culture prints 12,50 and is sent
            // as 12.50.
            htmlString.Append(importoDaPagare.ToString("###0.00").Replace(",", "."));
            htmlString.AppendLine("\" > ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"currency_code\" value=\"EUR\" > ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"button_subtype\" value=\"services\"> ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"no_note\" value=\"1\" > ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"no_shipping\" value=\"1\"> ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"rm\" value=\"1\" > ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"return\" value=\"http://www.payments.example/ok.html\" > ");
            htmlString.AppendLine("<input type=\"hidden\" name=\"cancel_return\" value=\"http://www.payments.example/ko.html\">");
            htmlString.AppendLine("<input type=\"hidden\" name=\"bn\" value= \"PP -BuyNowBF:btn_buynowCC_LG.gif:NonHosted\" > ");
            htmlString.AppendLine("<input type=\"image\" src=\"https://www.paypalobjects.com/it_IT/IT/i/btn/btn_buynowCC_LG.gif\" border = \"0\" name = \"submit\" alt = \"PayPal è il metodo rapido e sicuro per pagare e farsi pagare online.\" > ");
            htmlString.AppendLine("<img alt=\"\" border=\"0\" src =\"https://www.paypalobjects.com/it_IT/i/scr/pixel.gif\" width =\"1\" height =\"1\" > ");
            htmlString.AppendLine("</form>");
            // The script submits the form as soon as the document has loaded, so the user lands
            // directly on the payment page without pressing the button.
            htmlString.AppendLine("<script>");
            htmlString.AppendLine("document.addEventListener(\"DOMContentLoaded\", function() {");
            htmlString.AppendLine("document.getElementById(\"FormPayPal\").submit();");
            htmlString.AppendLine("});");
            htmlString.AppendLine("</script>");
            // Replacing Html on the bound source and then showing the web view starts the load.
            // The outcome comes back only through OnNavigating.
            TestoHtmlWebViewSource.Html = htmlString.ToString();
            IsVisibleWebView = true;

        }
        /// <summary>
        /// Matches each URL the web view loads by substring. The success page hides the view, marks
        /// the payment and confirms; the cancel page hides the view, alerts and abandons the
        /// booking. Any other URL is ignored, so pages in between pass through untouched.
        /// </summary>
        private void OnNavigating(string url)
        {
            if (url.Contains("ok.html"))
            {
                IsVisibleWebView = false;
                _pagatoPayPal = true;
                // DoConferma is async void, so it is started here and not awaited.
                DoConferma();
            }
            else
            {
                if (url.Contains("ko.html"))
                {
                    IsVisibleWebView = false;
                    // The alert is not awaited, so Annulla starts navigating while it is still on
                    // screen.
                    _ = Application.Current.MainPage.DisplayAlert("Pagamento Ordine", "C'è stato un errore nel pagamento, oppure è stato annullato.", "OK");
                    _pagatoPayPal = false;
                    Annulla();
                }
            }
        }
        /// <summary>
        /// Saves the booking and handles everything after it: the fiscal code check, one or more
        /// server writes, reply parsing, cache clearing, payment record, notifications, calendar
        /// event and final navigation. It is async void, so callers cannot await it and its
        /// exceptions do not reach them.
        /// </summary>
        public async void DoConferma()
        {
            // Stops the countdown first so it cannot call GoBack while the save is running.
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }


            if (!_confermaEffettuato)
            {
                //altrimenti alla seconda volta che si seleziona conferma perché non ha risposto il server,
                //salva nuovamente la prenotazione.
                _confermaEffettuato = true;
                Analytics.TrackEvent("PrenotaConferma | Conferma");

                //In app..leggo il codice fiscale, se non è valido o non c'è lo faccio inserire
                if (await LeggiInformazioniMancanti.LeggiFEBarbiere(App.ID_Barbiere))
                {
                    bool OKCF = false;

                    IsWaiting = true;
                    string codiceFiscale = await LeggiInformazioniMancanti.LeggiCodiceFiscale();
                    IsWaiting = false;

                    if (!CheckCodiceFiscale.VerificaCodiceFiscale(codiceFiscale))
                    {
                        // The prompt cannot be cancelled, and the loop repeats until a code passes
                        // validation, so the user cannot leave this step without one. Blank input
                        // loops silently, while invalid input shows an alert first. Input is
                        // upper-cased before it is checked.
                        do
                        {
                            PromptResult promptResult = await UserDialogs.Instance.PromptAsync(new PromptConfig
                            {
                                InputType = InputType.Default,
                                OkText = AppResources.Avanti,
                                CancelText = AppResources.Annulla,
                                IsCancellable = false,
                                Message = AppResources.InserisciCodiceFiscale,
                                Title = AppResources.CodiceFiscaleObbligatorioPrenotazione,
                                Text = ""
                            });

                            if (promptResult.Ok && !string.IsNullOrWhiteSpace(promptResult.Text))
                            {
                                codiceFiscale = promptResult.Text.ToUpper();
                                if (!CheckCodiceFiscale.VerificaCodiceFiscale(codiceFiscale))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio, AppResources.CodiceFiscaleValido, AppResources.AlertOK);
                                    OKCF = false;
                                }
                                else
                                {
                                    OKCF = true;
                                    // Stores the accepted code, waiting on it synchronously
                                    // through the Await helper before the loop exits.
                                    LeggiInformazioniMancanti.ScriviCodiceFiscale(codiceFiscale).Await();
                                }
                            }
                        } while (!OKCF);
                    }
                }

                // Collects raw server replies separated by '|'. The first two separators later
                // bracket the booking id.
                string risultato = "";

                // There are two request shapes. When per-row station ids have been loaded, each
                // service is booked separately with its own availability entry; otherwise a single
                // request carries all service ids and availability ids. Index zero assumes a
                // non-empty list, which InitializeAsync requires.
                if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                {
                    //se sopra la struttura dati è buona per leggere ID_PostazionePerRiga (che è stato caricato con le query precedenti)
                    int id_PrenotazionePacchetto = 0;
                    // Index i into ID_DisponibilitaPacchetto and InizioMezzaFasciaPacchetto
                    // follows the service index, so those arrays need at least as many entries as
                    // ElencoPrestazioni. Services with an ID of zero or less are skipped.
                    for (int i = 0; i < ElencoPrestazioni.Count; i++)
                    {
                        if (ElencoPrestazioni[i].ID > 0)
                        {
                            // Only when there is more than one service, a package booking is
                            // created first. Its id, read after the first '|' of a reply
                            // containing "OK", is attached to every row. For example, the reply
                            // "OK|57" gives 57; with no '|' or no number the id stays 0.
                            if (i == 0 && ElencoPrestazioni.Count > 1)
                            {
                                //scrivere se ci sono più prestazioni  $ ID_PrestazionePacchetto della prima
                                string c = await ScriviPrenotazionePacchetto(ElencoPrestazioni[i].ID_PrestazionePacchetto);
                                if (c.Contains("OK"))
                                {
                                    int PosizioneBarraVerticale = c.IndexOf("|");
                                    if (PosizioneBarraVerticale > -1)
                                    {
                                        _ = int.TryParse(c.Substring(PosizioneBarraVerticale + 1), out id_PrenotazionePacchetto);
                                    }
                                }
                            }


                            // Each reply is appended with a trailing '|'. For example, replies
                            // "OK|120" and "OK|121" build "OK|120|OK|121|".
                            string TestoParziale = risultato;
                            string c2 = await ScriviConferma("id_prestazione", ElencoPrestazioni[i].ID.ToString(), _fascia.ID_DisponibilitaPacchetto[i].ToString(), _fascia.InizioMezzaFasciaPacchetto[i], id_PrenotazionePacchetto);
                            risultato = TestoParziale + c2;
                            risultato += "|";
                        }
                    }
                }
                else
                {


                    // Joins the service ids with '|' and drops the trailing separator, so ids 4
                    // and 9 give "4|9". The list cannot be empty here because element zero was
                    // already read above.
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => {
                        _ = sb.Append(s.ID.ToString() + "|");
                        ;
                    });
                    _ = sb.Remove(sb.Length - 1, 1);

                    // Joins the band's availability ids the same way, using a first-item flag
                    // instead of trimming; ids 31 and 32 give "31|32".
                    bool primo = true;
                    StringBuilder sb2 = new StringBuilder();
                    foreach (int Id_Disponibilita in _fascia.ID_Disponibilita)
                    {
                        if (primo)
                        {
                            primo = false;
                        }
                        else
                        {
                            _ = sb2.Append("|");
                        }
                        _ = sb2.Append(Id_Disponibilita);
                    }

                    // Uses the key "prestazioni" with the joined list and sends no package id.
                    string c3 = await ScriviConferma("prestazioni", sb.ToString(), sb2.ToString(), _fascia.InizioMezzaFascia, 0);
                    risultato = c3;
                    // The trailing '|' means even an empty reply leaves risultato non-empty, so a
                    // failed call reaches the failure alert below instead of being skipped
                    // silently.
                    risultato += "|";

                }

                if (risultato != "")
                {
                    // The "OK" test runs on the whole joined text. A reply containing
                    // "GiaPresente" means the slot is already taken, and the user is offered
                    // another time.
                    if (risultato.Contains("OK"))
                    {
                        Analytics.TrackEvent("PrenotaConferma | Conferma | OK");


                        // The booking id sits between the first and second '|'. With "OK|120|" the
                        // separators are at 2 and 6, the substring is "120" and _id_Prenotazione
                        // becomes 120. A failed parse leaves it at 0, which skips all follow-up
                        // work below.
                        int PosizioneBarraVerticale = risultato.IndexOf("|");
                        int PosizioneBarraVerticaleSucc = risultato.IndexOf("|", PosizioneBarraVerticale + 1);
                        if (PosizioneBarraVerticale > -1 && PosizioneBarraVerticaleSucc > -1)
                        {
                            _ = int.TryParse(risultato.Substring(PosizioneBarraVerticale + 1, PosizioneBarraVerticaleSucc - PosizioneBarraVerticale - 1), out _id_Prenotazione);
                        }

                        // Follow-up work runs only when the signed-in user booked for themselves.
                        // A booking made for another customer goes straight to the main page.
                        if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                        {
                            if (_id_Prenotazione > 0)
                            {
                                // Drops the cached next-booking, booking-list and booking-count
                                // entries for this customer, so the next read fetches data that
                                // includes the new booking.
                                string ChiaveCache = "LeggiProssima|" + App.ID_Cliente.ToString();
                                Barrel.Current.Empty(key: ChiaveCache);
                                string ChiaveCache1 = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
                                Barrel.Current.Empty(key: ChiaveCache1);
                                string ChiaveCache2 = "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString();
                                Barrel.Current.Empty(key: ChiaveCache2);

                                // The payment is recorded only after the booking id is known,
                                // because the record is sent with that id.
                                if (_pagatoPayPal)
                                {
                                    await PrenotazionePagata();
                                }

                                string TestoAggiuntivo = "";
                                // The extra text is fetched once, and only if a notification or a
                                // calendar event will use it. It is then shared by the
                                // notification body and the event description.
                                if ((AttivaNotifica && NMinutiNotifica > 0) || (AttivaCalendario && NomeCalendarioScelto != ""))
                                {
                                    string a = await LeggiInformazioniMancanti.LeggiTestoAggiuntivoLocalNotification();
                                    TestoAggiuntivo = a;
                                }

                                //NOTIFICA DI AVVISO
                                if (AttivaNotifica && NMinutiNotifica > 0)
                                {
                                    //Persisto i minuti di avviso
                                    Settings.NMinutiAvviso = NMinutiNotifica;

                                    string title = AppResources.Prenotazione + " " + Settings.NomeBarbiere;
                                    string body = AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " + Settings.NomeBarbiere + AppResources.TiAspettaPer + " " + PrestazioneScelta;
                                    if (!string.IsNullOrEmpty(TestoAggiuntivo))
                                    {
                                        body = body + ". " + TestoAggiuntivo;
                                    }
                                    // Fires at the band start minus the chosen minutes, using the
                                    // booking id as notification id. For example, a 15:30 band
                                    // with 20 minutes fires at 15:10 on the booking date.
                                    DateTime notifyTime = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                    notifyTime = notifyTime.AddMinutes(-_nMinutiNotifica);
                                    CrossLocalNotifications.Current.Show(title, body, _id_Prenotazione, notifyTime);
                                }

                                //NOTIFICA PER PROPORRE LA VALUTAZIONE DEL BARBIERE
                                await LeggiInformazioniMancanti.LeggiRatingBarbiere();
                                if (Settings.RatingBarbiere)
                                {
                                    string title = AppResources.VerificaPrestazione;
                                    string body = AppResources.VuoiValutare + " " + PrestazioneScelta + AppResources.AppenaEffettuataDa + " " + Settings.NomeBarbiere + "?";
                                    DateTime notifyTime = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                    // Fires 30 minutes after the last service's own duration,
                                    // counted from the band start, not after the total duration.
                                    // For example, a 15:30 start with a last service of 45 minutes
                                    // gives 16:45. The negated booking id keeps this
                                    // notification's id apart from the reminder's.
                                    notifyTime = notifyTime.AddMinutes((ElencoPrestazioni[ElencoPrestazioni.Count - 1].NMinuti) + 30);
                                    CrossLocalNotifications.Current.Show(title, body, _id_Prenotazione * -1, notifyTime);
                                }

                                //SCRITTURA EVENTO NEL CALENDARIO
                                if (AttivaCalendario && NomeCalendarioScelto != "")
                                {
                                    // Waits synchronously for the calendar write through the Await
                                    // helper.
                                    ScriviEventoNelCalendario(TestoAggiuntivo).Await();
                                }

                                // Only iOS shows the store rating prompt; other platforms only
                                // record the analytics event.
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | iOS");
                                    RS.ShowRatingPrompt();
                                }
                                else
                                {
                                    Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | Android");
                                }

                                //non va visualizzata se il barbiere ha ecommerce inattivo
                                if (await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere))
                                {
                                    // Builds the same '|'-joined service id list as the
                                    // single-request path and asks for a suggested item. If one
                                    // comes back, the user goes to ArticoloSuggerito; otherwise,
                                    // to the main page.
                                    StringBuilder sb = new StringBuilder();
                                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => {
                                        _ = sb.Append(s.ID.ToString() + "|");
                                        ;
                                    });
                                    _ = sb.Remove(sb.Length - 1, 1);

                                    Articolo accessorio = new Articolo();
                                    accessorio = await LeggiInformazioniMancanti.LeggiArticoloSuggerito(sb.ToString());
                                    if (accessorio != null)
                                    {
                                        NavigationParameters param = new NavigationParameters
                                        {
                                            { "Scheda", accessorio }
                                        };
                                        await _navigationService.NavigateAsync("ArticoloSuggerito", param);
                                    }
                                    else
                                    {
                                        await _navigationService.NavigateAsync("/MainPage");
                                    }
                                }
                                else
                                {
                                    await _navigationService.NavigateAsync("/MainPage");
                                }
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("/MainPage");
                            }
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("/MainPage");
                        }
                    }
                    else
                    {
                        if (risultato.Contains("GiaPresente"))
                        {
                            Analytics.TrackEvent("PrenotaConferma | Conferma | GiaPresente");
                            await Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.ScegliUnAltraFasciaOrariaPerPrenotare, AppResources.AlertOK);
                            IsVisibleSceltiAltroOrario = true;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.InvioNonRiuscito, AppResources.AlertOK);
                        }
                    }
                }

            }

        }


        /// <summary>
        /// Wraps ScriviConferma2 in a retry policy. Network, HTTP and timeout exceptions escaping
        /// it trigger up to five retries, waiting 2, 4, 8, 16 and 32 seconds, 62 seconds in all. On
        /// final failure Result is null, the phone vibrates, and an empty string is returned.
        /// </summary>
        private async Task<string> ScriviConferma(string nomeChiave, string valoreCampo, string elencoDisponibilita, bool InizioMezzaFascia, int ID_PrenotazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviConferma");
            var policyResult = await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await ScriviConferma2(nomeChiave, valoreCampo, elencoDisponibilita, InizioMezzaFascia, ID_PrenotazionePacchetto));
            // Resets the busy flag and the cancel button here as well, because an exception that
            // escaped ScriviConferma2 skipped its own reset.
            IsWaiting = false;
            IsEnabledAnnulla = true;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result ?? "";
        }
        /// <summary>
        /// Posts one booking request as JSON and returns the raw response body whatever the HTTP
        /// status. The exception filter lets network, HTTP and timeout errors escape to the retry
        /// policy. Any other error is caught, signalled by vibration and turned into an empty
        /// string without a retry.
        /// </summary>
        private async Task<string> ScriviConferma2(string nomeChiave, string valoreCampo, string elencoDisponibilita, bool inizioMezzaFascia, int ID_PrenotazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviConferma2");

            // Disables both buttons while the request runs; afterwards only the cancel button is
            // re-enabled.
            IsWaiting = true;
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;

            string urlPath = $"https://bookingfunctions.example/api/CreaPrenotazione";

            string risultato = "";

            // A null note becomes empty text so the JSON field is always a string.
            if (Note == null)
            {
                Note = "";
            }

            Exception error = null;
            try
            {

                using (HttpClient client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    // "creatore" carries the account type and "tipo" is fixed. "InizioMezzaFascia"
                    // is sent as "1" or "0". nomeChiave decides whether valoreCampo holds one
                    // service id or a '|'-joined list.
                    var postData = new Dictionary<string, string>
                      {
                            { "tipo", "S" },
                            { "creatore", App.TipoAccount }, //B|C
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                            { nomeChiave, valoreCampo },
                            { "id_disponibilita", elencoDisponibilita },
                            { "note", Note },
                            { "InizioMezzaFascia", (inizioMezzaFascia) ? "1" : "0"},
                            { "id_prenotazionepacchetto",ID_PrenotazionePacchetto.ToString()}
                        };
                    var json = JsonConvert.SerializeObject(postData);
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    // The address goes through Settings.Indirizzo before posting. A new HttpClient
                    // is created and disposed on every attempt.
                    HttpResponseMessage response = await client.PostAsync(Settings.Indirizzo(string.Format(urlPath)), data);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }

            IsWaiting = false;
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | Conferma | KO");
                // Use the vibration
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }

        }
        /// <summary>
        /// Uses the same retry wrapper and timing as ScriviConferma, around the package-creation
        /// request. It returns empty text after every attempt has failed.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto(int ID_PrestazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto");
            var policyResult = await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await ScriviPrenotazionePacchetto2(ID_PrestazionePacchetto));
            IsWaiting = false;
            IsEnabledAnnulla = true;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result ?? "";
        }
        /// <summary>
        /// Posts only the package service id and returns the raw body. DoConferma expects that body
        /// to contain "OK" and the new package id after a '|'.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto2(int ID_PrestazionePacchetto)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2");

            IsWaiting = true;
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;

            string urlPath = $"https://bookingfunctions.example/api/CreaPrenotazionePacchetto";

            string risultato = "";

            // The note is normalized here as in ScriviConferma2, although this request does not
            // send it.
            if (Note == null)
            {
                Note = "";
            }

            Exception error = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var postData = new Dictionary<string, string>
                      {
                            { "id_prestazionepacchetto",ID_PrestazionePacchetto.ToString()}
                        };
                    var json = JsonConvert.SerializeObject(postData);
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Settings.Indirizzo(string.Format(urlPath)), data);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }

            IsWaiting = false;
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2 | KO");
                // Use the vibration
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }

        }
        /// <summary>
        /// Records the payment for the booking just saved. The reply is checked for "OK", but the
        /// result does not change what DoConferma does next.
        /// </summary>
        private async Task PrenotazionePagata()
        {
            Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata");

            string risultato = await ScriviPrenotazionePagata();
            if (risultato != "")
            {
                bool TuttoOk = risultato.Contains("OK");
            }
        }
        /// <summary>
        /// Uses the same retry wrapper as the other writes but leaves IsEnabledAnnulla alone, since
        /// this runs after the booking is already saved.
        /// </summary>
        private async Task<string> ScriviPrenotazionePagata()
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata");
            var policyResult = await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await ScriviPrenotazionePagata2());
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result ?? "";
        }
        /// <summary>
        /// Sends the booking id and the amount computed in ConfermaEPaga, converted with the
        /// current culture's default number format. Error handling matches the other request
        /// methods.
        /// </summary>
        private async Task<string> ScriviPrenotazionePagata2()
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata2");

            IsWaiting = true;

            string risultato = "";

            Exception error = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string urlPath = $"https://bookingfunctions.example/api/PrenotazionePagata";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var postData = new Dictionary<string, string>
                      {
                          { "id", _id_Prenotazione.ToString() },
                          { "importo", importoDaPagare.ToString() }
                      };
                    var json = JsonConvert.SerializeObject(postData);
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Settings.Indirizzo(string.Format(urlPath)), data);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata | KO");
                // Use the vibration
                Vibration.Vibrate();
                return "";
            }
            else
            {
                return risultato;
            }

        }

        #region
        /// <summary>
        /// Writes the booking into the chosen device calendar, then caches the link between the
        /// booking id and the calendar event so the event can be found later by booking id.
        /// </summary>
        private async Task ScriviEventoNelCalendario(String TestoAggiuntivo)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                #region CREO L'EVENTO DEL CALENDARIO
                // The event starts on the booking date at the band's start hour and minute, with
                // seconds at zero.
                DateTime _tempDataOra = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                #region Reminder
                // Each reminder uses its own instance and is added only when its switch is on and
                // its minutes are positive. The chosen minutes are saved as defaults for the next
                // booking.
                List<CalendarEventReminder> NofidheDelCalendarEvent = new List<CalendarEventReminder>();
                CalendarEventReminder NotificaNelCalendario = new CalendarEventReminder();
                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    NotificaNelCalendario.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    NofidheDelCalendarEvent.Add(NotificaNelCalendario);
                    //Persisto i minuti del primo avviso calendario
                    Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }
                CalendarEventReminder NotificaNelCalendario2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    NotificaNelCalendario2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    NofidheDelCalendarEvent.Add(NotificaNelCalendario2);
                    //Persisto i minuti del secondo avviso calendario
                    Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }
                #endregion

                // The event ends after the sum of all service durations; services of 30 and 20
                // minutes from 15:30 end at 16:20. The name combines the service text and the shop
                // name, and the location is the shop address.
                CalendarEvent calendarEvent = new CalendarEvent
                {
                    Name = PrestazioneScelta + " da " + Settings.NomeBarbiere,
                    Start = _tempDataOra,
                    End = _tempDataOra.AddMinutes(ElencoPrestazioni.Sum(x => x.NMinuti)),
                    Location = App.BarbiereIndirizzo,
                    Description = TestoAggiuntivo
                };
                // Reminders are assigned only when at least one was added; otherwise the event
                // keeps its default.
                if (NofidheDelCalendarEvent.Count > 0)
                {
                    calendarEvent.Reminders = NofidheDelCalendarEvent;
                }
                #endregion

                // Looks up the chosen name in the editable calendar list. If no calendar has that
                // name, nothing is written and the name is not saved.
                bool TrovatoCalendario = false;
                int IndiceCalendariScelto = 0;
                foreach (Calendar c in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == c.Name)
                    {
                        TrovatoCalendario = true;
                        break;
                    }
                    else
                    {
                        IndiceCalendariScelto++;
                    }
                }
                if (TrovatoCalendario)
                {
                    //Persisto la scelta del nome del calendario
                    Settings.NomeCalendario = NomeCalendarioScelto;

                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[IndiceCalendariScelto], calendarEvent);
                    // The external id is read back from the event after the save, and the cache
                    // entry is written only when it is non-empty.
                    string ExternalId = calendarEvent.ExternalID;
                    if (ExternalId != null && ExternalId != "")
                    {
                        //scrivi la roba in cache
                        PrenotazioneInCalendario prenotazioneInCalendario = new PrenotazioneInCalendario
                        {
                            NomeCalendario = Settings.NomeCalendario,
                            ID_PrenotazioneInCalendario = calendarEvent.ExternalID,
                            ID_Prenotazione = _id_Prenotazione
                        };
                        // The cache entry lives one day past the booking. TimeSpan.Days truncates,
                        // so a booking 3.5 days ahead gives 3 and an expiry of 4 days.
                        int NGG = (_tempDataOra - DateTime.Now).Days;
                        Barrel.Current.Add(key: _id_Prenotazione.ToString(), data: prenotazioneInCalendario, expireIn: TimeSpan.FromDays(NGG + 1));
                    }
                }

                IsWaiting = false;
            }
        }
        #endregion

        #region Calendario

        /// <summary>
        /// Fills the list of editable calendars and picks a default name. It hides the calendar
        /// option when access is refused, no editable calendar exists, or reading fails.
        /// </summary>
        private async Task LeggiCalendari()
        {
            Analytics.TrackEvent("PrenotaConferma | LeggiCalendari");
            try
            {
                //Per l'accesso ai calendari
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                // Access is requested only when it is not already granted; the result of the
                // rationale call is not used.
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    try
                    {
                        var calendars = await CrossCalendars.Current.GetCalendarsAsync();
                        _elencoCalendari.Clear();
                        // Only calendars that allow editing events are kept, and the name list is
                        // rebuilt in the same order.
                        _elencoCalendari = new List<Calendar>(calendars.Where(item => item.CanEditEvents).ToList());
                        ElencoNomiCalendari = new List<string>();
                        foreach (Calendar calendar in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(calendar.Name);
                        }
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                            return;
                        }
                        else
                        {
                            // With exactly one calendar, that one is chosen. With several, the
                            // name saved in Settings wins when it matches a calendar; otherwise
                            // the first is used. For example, a saved name "B" among "A" and "B"
                            // selects index 1.
                            if (_elencoCalendari.Count == 1)
                            {
                                //Questo è l'unico calendario che si deve portare via
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                                return;
                            }
                            else
                            {
                                bool TrovatoCalendario = false;
                                //NB.: la prima volta che viene caricata questa pagina, NON c'è nulla in Settings.NomeCalendario
                                //perché non è mai stato settato..
                                int IndiceCalendariScelto = 0;
                                if (Settings.NomeCalendario != "")
                                {
                                    foreach (Calendar c in _elencoCalendari)
                                    {
                                        if (c.Name == Settings.NomeCalendario)
                                        {
                                            TrovatoCalendario = true;
                                            break;
                                        }
                                        else
                                        {
                                            IndiceCalendariScelto++;
                                        }
                                    }
                                }
                                if (TrovatoCalendario)
                                {
                                    NomeCalendarioScelto = _elencoCalendari[IndiceCalendariScelto].Name;
                                    return;
                                }
                                else
                                {
                                    NomeCalendarioScelto = _elencoCalendari[0].Name;
                                    return;
                                }
                            }
                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException)
                    {
                        IsVisibleCalendario = false;
                        return;
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException)
                    {
                        IsVisibleCalendario = false;
                        return;
                    }
                    catch (Xamarin.Essentials.PermissionException)
                    {
                        IsVisibleCalendario = false;
                        return;
                    }
                    catch (Exception)
                    {
                        IsVisibleCalendario = false;
                        return;
                    }
                }
                else
                {
                    // An Unknown status leaves the calendar option visible, while any other
                    // non-granted status hides it.
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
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

        #endregion

        /// <summary>
        /// Reads the countdown setting and all navigation parameters, then sets labels, steps,
        /// reminder defaults, calendars and payment buttons. The countdown starts last, after every
        /// awaited read.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {

            #region Timer di prenotazione
            // A non-zero value from the server enables the countdown. It also hides the
            // notification and calendar controls, shows the black clock and sets Time to the full
            // length.
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            if (_timerValue != 0)
            {
                TimerIsActive = true;
                IsVisibleNotifica = false;
                IsVisibleCalendario = false;
                IsVisibleClockBlack = true;
                Stopwatch = new System.Diagnostics.Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
            }
            else
            {
                TimerIsActive = false;
            }
            #endregion

            // These values are stored only so GoBack and GoCalendario can hand them on.
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // An empty list leaves the page. One service shows its own text and image. Several
                // services show a generic label and image, plus their descriptions separated by
                // new lines.
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    if (ElencoPrestazioni.Count == 1)
                    {
                        PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                        Immagine = ElencoPrestazioni[0].Immagine;
                    }
                    else
                    {
                        PrestazioneScelta = AppResources.Varie;
                        Immagine = "resource://Evdevio.Resources.many.svg";
                        StringBuilder sb = new StringBuilder();
                        foreach (Prestazione p in ElencoPrestazioni)
                        {
                            _ = sb.Append(p.Descrizione + System.Environment.NewLine);
                        }
                        PrestazioneSceltaCompleta = sb.ToString();
                    }
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
            }


            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("Data"))
            {
                Data = (DateTime)parameters["Data"];
                // Today, tomorrow and the day after get localized words; other dates use a short
                // day name with dd/MM. The long label adds the full weekday, day, month and year.
                DataVisualizzata = Data.ToString("dd/MM");
                if (Data.Date == DateTime.Today)
                {
                    DataVisualizzata = AppResources.Oggi;
                    DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                }
                else
                {
                    if (Data.Date == DateTime.Today.AddDays(1))
                    {
                        DataVisualizzata = AppResources.Domani;
                        DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                    }
                    else
                    {
                        if (Data.Date == DateTime.Today.AddDays(2))
                        {
                            DataVisualizzata = AppResources.Dopodomani;
                            DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                        }
                        else
                        {

                            DataVisualizzata = Data.ToString("ddd dd/MM");
                            DataVisualizzataCorpo = Data.ToString("dddd dd MMMM yyyy");
                        }
                    }
                }

            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                Ora = _fascia.Descrizione;
            }
            else
            {
                await _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
                if (postazioneScelta != null)
                {
                    Postazione = postazioneScelta.Descrizione;
                    IsVisiblePostazione = true;
                    ColorePostazione = postazioneScelta.Colore;
                    // An empty station color becomes white, written without the '#' that the
                    // constructor's default uses.
                    if (ColorePostazione == "")
                    {
                        ColorePostazione = "FFFFFF";
                    }
                }
            }



            #region COMPONENTE STEP
            // When the list has exactly NStepPrenotazione entries, a blank step is appended so the
            // current index exists. The current step is then highlighted in the app's primary
            // color at full opacity.
            if (ListaStepsDaVisualizzare.Count == App.NStepPrenotazione)
            {
                ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f });
            }
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            #endregion

            // The options are shown first, then LeggiCalendari may hide the calendar option. The
            // switches are on by default, with minutes restored from the last saved choices.
            IsVisibleCalendario = true;
            IsVisibleNotifica = true;
            await LeggiCalendari();
            AttivaNotifica = true;
            NMinutiNotifica = Settings.NMinutiAvviso;
            AttivaCalendario = true;
            AttivaPrimaNotificaCalendario = true;
            NMinutiPrimaNotificaCalendario = Settings.NMinutiPrimoAvvisoCalendario;
            AttivaSecondaNotificaCalendario = true;
            NMinutiSecondaNotificaCalendario = Settings.NMinutiSecondoAvvisoCalendario;


            // Lettura barbiere dal server
            PayPalBusiness = await LeggiInformazioniMancanti.LeggiPayPalBusinessBarbiere();
            // With a payment account, the pay button appears when deposits plus prices exceed
            // zero. Any deposit hides plain confirmation, so the user must pay. Without an
            // account, only plain confirmation is offered.
            if (!string.IsNullOrEmpty(PayPalBusiness))
            {
                if (ElencoPrestazioni.Sum(x => x.Caparra) + ElencoPrestazioni.Sum(x => x.Prezzo) > 0)
                {
                    IsVisibleConfermaEPaga = true;
                }
                esisteCaparra = ElencoPrestazioni.Any(p => p.Caparra > 0);
                if (esisteCaparra)
                {
                    IsVisibleConferma = false;
                }
                else
                {
                    IsVisibleConferma = true;
                }
            }
            else
            {
                IsVisibleConferma = true;
                IsVisibleConfermaEPaga = false;
            }



            // Account type "B" shows the customer field; every other type hides it.
            if (App.TipoAccount == "B")
            {
                IsVisibleCliente = true;
            }
            else
            {
                IsVisibleCliente = false;
            }
            IsEnabledConferma = true;
            if (parameters.ContainsKey("Calendario"))
            {
                //GESTIONE QUALORA ARRIVA DALLA MODALE DEL CALENDARIO
                NomeCalendarioScelto = parameters["Calendario"].ToString();
            }
            IsWaiting = false;
            // Hides the platform loader once the page data is ready.
            Hide();

            if (TimerIsActive)
            {
                StartTimer();

            }
        }

        /// <summary>
        /// Stations received from the previous page, kept only so they can be handed back in
        /// navigation parameters.
        /// </summary>
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        /// <summary>
        /// Show and Hide resolve the platform loader through the dependency service on each call.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }


        /// <summary>
        /// Starts the stopwatch and a 100 ms UI timer. Each tick recomputes the remaining whole
        /// seconds from elapsed time instead of counting down. For example, with 60 seconds and
        /// 55.4 elapsed, Time becomes 60 - 55 = 5. The outer check keeps a second timer from
        /// starting while one is running.
        /// </summary>
        private void StartTimer()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");

                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    Time = _nSeconds - (int)(Stopwatch.Elapsed.TotalSeconds);

                    // Under six seconds, TimerTextColor turns red, ColoreTestoTimer turns white
                    // and the black clock is hidden.
                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }
                    // At zero, the stopwatch is reset and GoBack leaves the page. Returning false
                    // stops this timer.
                    if (Time <= 0)
                    {
                        Stopwatch.Reset();
                        GoBack();
                        return false;
                    }

                    // A stopwatch stopped elsewhere, by confirmation, payment, cancel or back,
                    // ends the timer on the next tick without navigating.
                    if (!Stopwatch.IsRunning) return false;

                    return true;
                });
            }
        }

    }
}
