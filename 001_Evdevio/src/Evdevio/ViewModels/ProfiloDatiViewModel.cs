/*
 * Backs the profile settings page. It loads the customer's birth date, phone-visibility flag,
 * password, calendars and profile photo, validates edits, and writes them back as HTTP POSTs with
 * JSON bodies. The constructor sets layout flags, InitializeAsync copies reminder settings and
 * reads calendars, and each time the page becomes active HandleIsActiveTrue runs LeggiDati to
 * reload server data. DoSave checks the inputs and stores local settings, then ScriviDati sends
 * the birth date and customer data in parallel and uploads or deletes the photo. Static App and
 * Settings values such as ID_Cliente, StorageConnection and SceltaFotoInCorso carry state between
 * these steps.
 */
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Evdevio.Views;
using Evdevio.Helpers;
using Evdevio.DependencyService;
using Evdevio.Models;
using Evdevio.Resources;
using Polly;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FFImageLoading;
using FFImageLoading.Cache;
using MonkeyCache.FileStore;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// View model for the profile page. Prism calls InitializeAsync with the navigation parameters
    /// after construction, and Destroy removes the activity handler that InitializeAsync adds.
    /// </summary>
    public class ProfiloDatiViewModel : ChildBaseViewModel, IInitializeAsync
    {
        /// <summary>
        /// Used for every page change here: the calendars popup, legal pages, feedback, about, back
        /// navigation and the reset to Welcome after account deletion.
        /// </summary>
        INavigationService _navigationService;

        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService on each read. Only StoreReview uses
        /// it, and only on iOS.
        /// </summary>
        private static IRatingService RS
        {
            get { return Xamarin.Forms.DependencyService.Get<IRatingService>(); }
        }

        /// <summary>
        /// Each command property has an expression body, so every read builds a new DelegateCommand
        /// around the same handler. None of them has a can-execute check.
        /// </summary>
        public DelegateCommand SaveCommand => new DelegateCommand(DoSave);
        public DelegateCommand InviaDiagnosticaCommand => new DelegateCommand(DoDiagnostic);

        public DelegateCommand ChooseCalendarCommand => new DelegateCommand(DoChooseCalendar);

        public DelegateCommand EliminaCacheCommand => new DelegateCommand(GoEliminaCache);

        public DelegateCommand HelpCommand => new DelegateCommand(Help);
        /// <summary>
        /// Assigned by the view, not here. DoSave calls Execute on these directly when validation
        /// fails, so they must be set before a failing save or the call throws
        /// NullReferenceException. NP goes with the minutes check, NC with the name and P with the
        /// password.
        /// </summary>
        public System.Windows.Input.ICommand ShakeCommandNP { get; set; }
        public System.Windows.Input.ICommand ShakeCommandNC { get; set; }
        public System.Windows.Input.ICommand ShakeCommandP { get; set; }


        public DelegateCommand PrivacyCommand => new DelegateCommand(GoPrivacy);
        public DelegateCommand CondizioniGeneraliCommand => new DelegateCommand(GoCondizioniGenerali);

        public DelegateCommand SuggerimentoCommand => new DelegateCommand(Suggerimento);

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand AboutCommand => new DelegateCommand(About);

        public DelegateCommand EliminaAccountCommand => new DelegateCommand(EliminaAccount);

        public DelegateCommand StoreReviewCommand => new DelegateCommand(StoreReview);

        public DelegateCommand ScegliFotoProfiloCommand => new DelegateCommand(ScegliFotoProfilo);

        /// <summary>
        /// Set true by LeggiDati when the stored photo is found and by ScegliFoto after a pick.
        /// LeggiDati sets it false when no stored photo exists.
        /// </summary>
        private bool _isVisibleFotoProfilo;
        public bool IsVisibleFotoProfilo
        {
            get { return _isVisibleFotoProfilo; }
            set { SetProperty(ref _isVisibleFotoProfilo, value); }
        }

        private string _nomeCognome;
        public string NomeCognome
        {
            get { return _nomeCognome; }
            set { SetProperty(ref _nomeCognome, value); }
        }

        private string _password;
        /// <summary>
        /// DoSave accepts it only when it is exactly six characters, all digits. LeggiDati fills it
        /// from LeggiInformazioniMancanti.LeggiPassword, and ScriviDatiCliente2 sends it as
        /// entered.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// At most one of the three birth-date layouts is shown. The constructor picks the single
        /// picker on iOS, the Europea fields for it or fr on Android, the Americana fields for en
        /// on Android, and none otherwise.
        /// </summary>
        private bool _isVisibleSingleDataNascita;
        public bool IsVisibleSingleDataNascita
        {
            get { return _isVisibleSingleDataNascita; }
            set { SetProperty(ref _isVisibleSingleDataNascita, value); }
        }

        private bool _isVisibleMultiDataEuropeaNascita;
        public bool IsVisibleMultiDataEuropeaNascita
        {
            get { return _isVisibleMultiDataEuropeaNascita; }
            set { SetProperty(ref _isVisibleMultiDataEuropeaNascita, value); }
        }

        private bool _isVisibleMultiDataAmericanaNascita;
        public bool IsVisibleMultiDataAmericanaNascita
        {
            get { return _isVisibleMultiDataAmericanaNascita; }
            set { SetProperty(ref _isVisibleMultiDataAmericanaNascita, value); }
        }

        /// <summary>
        /// True when App.ID_Cliente is positive at construction. The same test gates the birth-date
        /// checks in DoSave and the server writes in ScriviDati.
        /// </summary>
        private bool _isAuthenticatedUser;
        public bool IsAuthenticatedUser
        {
            get { return _isAuthenticatedUser; }
            set { SetProperty(ref _isAuthenticatedUser, value); }
        }

        private bool _visualizzaNCellulare;
        public bool VisualizzaNCellulare
        {
            get { return _visualizzaNCellulare; }
            set { SetProperty(ref _visualizzaNCellulare, value); }
        }

        /// <summary>
        /// Copy of the phone-visibility flag as loaded by LeggiDati, kept beside the editable
        /// VisualizzaNCellulare.
        /// </summary>
        private bool VisualizzaNCellulareInEntrata;
        /// <summary>
        /// Starts from App.MicroFontSize. DoSave writes it to Preferences under "LabelFontSize" and
        /// back to App.MicroFontSize.
        /// </summary>
        private int _labelFontSize;
        public int LabelFontSize
        {
            get { return _labelFontSize; }
            set { SetProperty(ref _labelFontSize, value); }
        }
        /// <summary>
        /// The three integer fields drive the Android date entry. DoSave and ScriviDataNascita join
        /// them as day/month/year and parse with it-IT rules, and LeggiDati fills them from
        /// DataNascita on Android.
        /// </summary>
        private int _dataNascitaGiorno;
        public int DataNascitaGiorno
        {
            get { return _dataNascitaGiorno; }
            set { SetProperty(ref _dataNascitaGiorno, value); }
        }
        private int _dataNascitaMese;
        public int DataNascitaMese
        {
            get { return _dataNascitaMese; }
            set { SetProperty(ref _dataNascitaMese, value); }
        }
        private int _dataNascitaAnno;
        public int DataNascitaAnno
        {
            get { return _dataNascitaAnno; }
            set { SetProperty(ref _dataNascitaAnno, value); }
        }
        private bool _richiestaInCorso;
        public bool RichiestaInCorso
        {
            get { return _richiestaInCorso; }
            set { SetProperty(ref _richiestaInCorso, value); }
        }

        /// <summary>
        /// Edited directly on iOS and derived from the three fields on Android. LeggiDati sets it
        /// to DateTime.Today when no valid date was loaded.
        /// </summary>
        private DateTime _dataNascita;
        public DateTime DataNascita
        {
            get { return _dataNascita; }
            set { SetProperty(ref _dataNascita, value); }
        }

        /// <summary>
        /// Birth date as loaded by LeggiDati. ScriviDataNascita sends a new value only when
        /// DataNascita differs from it.
        /// </summary>
        private DateTime DataNascitaInEntrata;


        /// <summary>
        /// InitializeAsync sets it true before LeggiCalendari runs. LeggiCalendari turns it false
        /// when no editable calendar exists, access is refused or reading fails.
        /// </summary>
        private bool _isVisibleCalendario;
        public bool IsVisibleCalendario
        {
            get { return _isVisibleCalendario; }
            set { SetProperty(ref _isVisibleCalendario, value); }
        }

        /// <summary>
        /// Editable calendars found by LeggiCalendari, which replaces the list instance on each
        /// read. DoChooseCalendar hands this list to the popup under the "elenco" key.
        /// </summary>
        private List<Calendar> _elencoCalendari = new List<Calendar>();
        /// <summary>
        /// Chosen either by LeggiCalendari or through the "Calendario" navigation parameter. DoSave
        /// copies it to Settings.NomeCalendario.
        /// </summary>
        private string _nomeCalendarioScelto;
        public string NomeCalendarioScelto
        {
            get { return _nomeCalendarioScelto; }
            set { SetProperty(ref _nomeCalendarioScelto, value); }
        }

        /// <summary>
        /// Names of the editable calendars, in the same order as _elencoCalendari.
        /// </summary>
        private List<string> _elencoNomiCalendari;
        public List<string> ElencoNomiCalendari
        {
            get { return _elencoNomiCalendari; }
            set { SetProperty(ref _elencoNomiCalendari, value); }
        }

        private string _referral;
        public string Referral
        {
            get { return _referral; }
            set { SetProperty(ref _referral, value); }
        }

        /// <summary>
        /// Page name from the "VaiA" navigation parameter. GoBack navigates there, or to MainPage
        /// when it is null or empty.
        /// </summary>
        private string _vaiA;

        /// <summary>
        /// Set true when the user clears the photo and false when a new one is picked. When no file
        /// was picked, a true value makes ScriviDati delete the stored photo on save.
        /// </summary>
        private bool _deleteExistingSfondo;

        /// <summary>
        /// Reminder offsets in minutes. They are loaded from Settings in InitializeAsync and
        /// written back by DoSave without range checks.
        /// </summary>
        private int _nMinutiPrimoAvvisoCalendario;
        public int NMinutiPrimoAvvisoCalendario
        {
            get { return _nMinutiPrimoAvvisoCalendario; }
            set { SetProperty(ref _nMinutiPrimoAvvisoCalendario, value); }
        }

        private int _nMinutiSecondoAvvisoCalendario;
        public int NMinutiSecondoAvvisoCalendario
        {
            get { return _nMinutiSecondoAvvisoCalendario; }
            set { SetProperty(ref _nMinutiSecondoAvvisoCalendario, value); }
        }


        /// <summary>
        /// Starts true. LeggiDati keeps it true only when storage permission is granted.
        /// </summary>
        private bool _isVisibleFotoProfiloCommand;
        public bool IsVisibleFotoProfiloCommand
        {
            get { return _isVisibleFotoProfiloCommand; }
            set { SetProperty(ref _isVisibleFotoProfiloCommand, value); }
        }

        /// <summary>
        /// Also serves as the photo button's mode: ScegliFoto compares it with
        /// AppResources.ScegliFoto to choose between picking a new photo and clearing the current
        /// one.
        /// </summary>
        private string _fotoProfiloCommandText;
        public string FotoProfiloCommandText
        {
            get { return _fotoProfiloCommandText; }
            set { SetProperty(ref _fotoProfiloCommandText, value); }
        }

        /// <summary>
        /// Image built around the picked file's stream; it is nulled when the photo is cleared.
        /// </summary>
        Image _imageFotoProfilo;

        /// <summary>
        /// Picked photo. When it is non-null at save time, ScriviDati uploads its stream; otherwise
        /// _deleteExistingSfondo decides what happens.
        /// </summary>
        MediaFile _fileFotoProfilo;

        /// <summary>
        /// Bound image source: the picked file's stream, the stored photo's address, or null after
        /// clearing.
        /// </summary>
        ImageSource _imageSourceFotoProfilo;
        public ImageSource FotoProfilo
        {
            get { return _imageSourceFotoProfilo; }
            set { SetProperty(ref _imageSourceFotoProfilo, value); }
        }

        /// <summary>
        /// When true, HandleIsActiveTrue skips the LeggiDati reload.
        /// </summary>
        bool OnNavigatedToActive;

        /// <summary>
        /// Busy flag set around network calls. Several methods set and clear it, including the two
        /// that ScriviDati runs at the same time.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        bool _iswaiting;

        /// <summary>
        /// Loaded from Settings in InitializeAsync. DoSave refuses to save while it is 0.
        /// </summary>
        private int _nMinutiAvviso;
        public int NMinutiAvviso
        {
            get { return _nMinutiAvviso; }
            set { SetProperty(ref _nMinutiAvviso, value); }
        }

        /// <summary>
        /// Shows the loader that InitializeAsync hides at its end, and sets layout flags from App
        /// state before any data is read.
        /// </summary>
        public ProfiloDatiViewModel(INavigationService navigationService)
        {
            Show("un attimo...");
            _navigationService = navigationService;

            _deleteExistingSfondo = false;

            IsVisibleFotoProfiloCommand = true;

            // App.NomeCliente must be non-null here, since Trim is called on it.
            NomeCognome = App.NomeCliente.Trim();

            LabelFontSize = App.MicroFontSize;


            // A positive customer id marks an authenticated customer; otherwise all birth-date
            // inputs stay hidden.
            if (App.ID_Cliente > 0)
            {
                IsAuthenticatedUser = true;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        IsVisibleMultiDataEuropeaNascita = false;
                        IsVisibleMultiDataAmericanaNascita = false;
                        IsVisibleSingleDataNascita = true;
                        break;

                    case Device.Android:
                        // On Android, languages other than it, fr and en leave all three date
                        // layouts at their default of false.
                        if (App.LinguaUtilizzata == "it" || App.LinguaUtilizzata == "fr")
                        {
                            IsVisibleMultiDataAmericanaNascita = false;
                            IsVisibleMultiDataEuropeaNascita = true;
                            IsVisibleSingleDataNascita = false;
                        }
                        else if (App.LinguaUtilizzata == "en")
                        {
                            IsVisibleMultiDataAmericanaNascita = true;
                            IsVisibleMultiDataEuropeaNascita = false;
                            IsVisibleSingleDataNascita = false;
                        }
                        break;
                }
            }
            else
            {
                IsAuthenticatedUser = false;
                IsVisibleMultiDataEuropeaNascita = false;
                IsVisibleMultiDataAmericanaNascita = false;
                IsVisibleSingleDataNascita = false;
            }

            IsWaiting = false;

            // The invalidation task is not awaited, so construction continues while the image
            // cache is cleared.
            ImageService.Instance.InvalidateCacheAsync(CacheType.All);
            
        }
        /// <summary>
        /// Hands SendDiagnostic to the Await extension so the synchronous command handler can start
        /// it.
        /// </summary>
        private void DoDiagnostic()
        {
            SendDiagnostic().Await();
        }
        /// <summary>
        /// Posts the customer id and a token. It shows the success alert only when the body is
        /// exactly "OK", and the failure alert on an exception or any other body. When offline it
        /// vibrates and shows the internet alert instead.
        /// </summary>
        async Task SendDiagnostic()
        {
            Analytics.TrackEvent("Profilo Dati | SendDiagnostic");
            if (NetworkCheck.IsInternet())
            {
                IsWaiting = true;

                Exception error = null;
                string risultato = "";

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        string URI = "https://bookingfunctions.example/api/SendDiagnostic";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_SEND_DIAGNOSTIC>");

                        var values = new Dictionary<string, string>();
                        values.Add("id", App.ID_Cliente.ToString());

                        // The token comes from App.TokenFCM, else from Preferences "TokenFCM"
                        // (copied back into App.TokenFCM when non-empty), else the literal
                        // "(vuoto)". So the "token" key is always present in the body.
                        if (!String.IsNullOrEmpty(App.TokenFCM))
                        {
                            values.Add("token", App.TokenFCM);
                        }
                        else
                        {
                            var tokenFCM = Preferences.Get("TokenFCM", "");
                            if (tokenFCM != "")
                            {
                                App.TokenFCM = tokenFCM;
                            }

                            if (!String.IsNullOrEmpty(App.TokenFCM))
                            {
                                values.Add("token", App.TokenFCM);
                            }
                            else
                            {
                                values.Add("token", "(vuoto)");
                            }
                        }

                        var json = JsonConvert.SerializeObject(values);
                        var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                        // Every request in this class passes its address through
                        // Settings.Indirizzo. String.Format with no arguments leaves this
                        // brace-free address unchanged.
                        var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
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
                    Analytics.TrackEvent("ProfiloDati | SendDiagnostic | KO");
                    await Application.Current.MainPage.DisplayAlert(AppResources.InviaDiagnostica, AppResources.DiagnosticaFallita, AppResources.AlertOK);
                    return;
                }
                else if (risultato == "OK")
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.InviaDiagnostica, AppResources.DiagnosticaRiuscita, AppResources.AlertOK);
                    return;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.InviaDiagnostica, AppResources.DiagnosticaFallita, AppResources.AlertOK);
                    return;
                }
            }
            else
            {
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
            }
        }
        /// <summary>
        /// Writes any changed birth date through ScriviDataNascita before opening PopUpCalendari
        /// with the calendar list and "Profilo" as the "VaiA" value. InitializeAsync reads the
        /// "Calendario" and "VaiA" parameters when this page is initialized.
        /// </summary>
        public async void DoChooseCalendar()
        {
            await ScriviDataNascita();
            var para = new NavigationParameters();
            para.Add("elenco", _elencoCalendari);
            para.Add("VaiA", "Profilo");
            await _navigationService.NavigateAsync("PopUpCalendari", para);
        }
        /// <summary>
        /// Empties every MonkeyCache barrel entry, including the birth-date and customer-data
        /// entries used here, so the next ChiediDati call goes to the server. Neither the
        /// image-cache task nor the alert is awaited.
        /// </summary>
        public void GoEliminaCache()
        {
            Analytics.TrackEvent("Profilo | GoEliminaCache");
            MonkeyCache.FileStore.Barrel.Current.EmptyAll();
            ImageService.Instance.InvalidateCacheAsync(CacheType.All);

            Application.Current.MainPage.DisplayAlert(AppResources.EliminazioneCache, AppResources.Fatto, AppResources.AlertOK);
        }
        /// <summary>
        /// Shows the referral alert, then opens the system share sheet with a text that puts
        /// Settings.Referral between two localized fragments.
        /// </summary>
        public async void Help()
        {
            Analytics.TrackEvent("Profilo | Help");
            await Application.Current.MainPage.DisplayAlert(AppResources.RegaloPerTe, AppResources.ConsgiliaAppPerBuono, AppResources.AlertOK);

            var request = new ShareTextRequest
            {
                Text = "http://onelink.to/example " + AppResources.EInserisci + Settings.Referral + AppResources.ComeCodiceReferral,
                Title = AppResources.CondividiLinkMsg
            };
            await Share.RequestAsync(request);
        }

        /// <summary>
        /// Starts ScegliFoto through the Await extension.
        /// </summary>
        private void ScegliFotoProfilo()
        {
            ScegliFoto().Await();
        }

        public void GoCondizioniGenerali()
        {
            Analytics.TrackEvent("Profilo | GoCondizioniGenerali");
            _navigationService.NavigateAsync("CondizioniGenerali");
        }

        public void GoPrivacy()
        {
            Analytics.TrackEvent("Profilo | GoPrivacy");
            _navigationService.NavigateAsync("Privacy");
        }
        /// <summary>
        /// Opens FeedBack with "mittente" set to "Cliente"; the navigation task is not awaited.
        /// </summary>
        public void Suggerimento()
        {
            var navparam = new NavigationParameters();
            navparam.Add("mittente", "Cliente");
            _navigationService.NavigateAsync("FeedBack", navparam);
        }

        /// <summary>
        /// Records two analytics events. On iOS it asks IRatingService for the native rating
        /// prompt; elsewhere it opens the store listing through Launcher without awaiting it.
        /// </summary>
        public void StoreReview()
        {
            Analytics.TrackEvent("Profilo | StoreReview");

            Analytics.TrackEvent("ClienteStoreReview");

            if (Device.RuntimePlatform == "iOS")
            {
                // Show the user the native "Love App? Leave us a review!" prompt
                RS.ShowRatingPrompt();
            }
            else
            {
                Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.example.bookingapp"));
            }
        }
        public void EliminaAccount()
        {
            Elimina().Await();
        }

        /// <summary>
        /// Needs two confirmations before posting App.ID_ClienteNeutro to the delete endpoint. A
        /// thrown exception only vibrates, and a body without "OK" changes nothing. A body
        /// containing "OK" clears local identity and resets navigation to Welcome.
        /// </summary>
        async Task Elimina()
        {
            Analytics.TrackEvent("Profilo | Elimina");
            if (await Application.Current.MainPage.DisplayAlert(AppResources.EliminaAccount, AppResources.EliminaAccountMsg, AppResources.Si, AppResources.No))
            {
                Analytics.TrackEvent("ClienteEliminaAccount");
                if (await Application.Current.MainPage.DisplayAlert(AppResources.EliminaAccount, AppResources.EliminaAccountSeiProprioSicuro, AppResources.Si, AppResources.No))
                {
                    if (NetworkCheck.IsInternet())
                    {
                        IsWaiting = true;

                        string risultato = "";

                        Exception error = null;

                        try
                        {
                            using (var client = new System.Net.Http.HttpClient())
                            {
                                string URI = "https://bookingfunctions.example/api/EliminaClienteNeutro";
                                client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_ELIMINA_CLIENTE_NEUTRO>");

                                var values = new Dictionary<string, string>();
                                values.Add("id", App.ID_ClienteNeutro.ToString());

                                var json = JsonConvert.SerializeObject(values);
                                var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                                var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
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
                            Analytics.TrackEvent("Profilo | Elimina | KO");
                            Vibration.Vibrate();
                        }
                        else
                        {
                            // Uses Contains, not equality, so any body with "OK" anywhere in it
                            // counts as success.
                            if (risultato.Contains("OK"))
                            {
                                // ripristino variabili
                                Settings.NomeBarbiere = "";
                                // SecureStorage.RemoveAll is tried first. Only if it throws are
                                // the Settings identity fields reset one by one.
                                try
                                {
                                    SecureStorage.RemoveAll();
                                }
                                catch (Exception)
                                {
                                    Settings.ID_Barbiere = 0;
                                    Settings.TipoAccount = "";
                                    Settings.ID_Cliente = 0;
                                    Settings.ID_ClienteNeutro = 0;
                                    Settings.GUID_Barbiere = "";
                                    Settings.GUID_ClienteNeutro = "";
                                    Settings.NMinutiFasciaOraria = 0;
                                }
                                // The leading slash makes Prism rebuild the navigation stack with
                                // Welcome as its root, so Back cannot return to this page.
                                await _navigationService.NavigateAsync("/Welcome");
                            }
                        }
                    }
                    else
                    {
                        // Without internet, the confirmed deletion is not sent and only the
                        // internet alert is shown.
                        await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                    }
                }
            }
        }
        /// <summary>
        /// Clears App._profiloTapped, then navigates to _vaiA, or to MainPage when no target was
        /// passed in.
        /// </summary>
        public async void GoBack()
        {
            App._profiloTapped = false;
            if (String.IsNullOrEmpty(_vaiA))
            {
                _navigationService.NavigateAsync("MainPage").Await();
            }
            else
                _navigationService.NavigateAsync(_vaiA).Await();
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure: reminder minutes, name,
        /// password presence, length and digits, then for authenticated customers the birth date
        /// and age. Local settings are stored and ScriviDati is called only after every check
        /// passes.
        /// </summary>
        async public void DoSave()
        {

            // The minutes check shakes the field before its alert; the later checks show the alert
            // first and then shake.
            if (NMinutiAvviso == 0)
            {
                Vibration.Vibrate();
                ShakeCommandNP.Execute(null);

                await Application.Current.MainPage.DisplayAlert(AppResources.VerificaDatiObbligatoria, AppResources.NumeroMinutiMaggioreDiZero, AppResources.AlertOK);
                return;
            }

            if (String.IsNullOrEmpty(NomeCognome))
            {
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.VerificaDatiObbligatoria, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                ShakeCommandNC.Execute(null);
                return;
            }

            if (String.IsNullOrEmpty(Password))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.VerificaDatiObbligatoria, AppResources.AlertPassword, AppResources.AlertOK);
                ShakeCommandP.Execute(null);
                return;
            }

            // A six-character digit string such as "123456" passes. "12345" fails on length, and
            // "12a456" fails on the digit check.
            if (Password.Length != 6)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.VerificaDatiObbligatoria, AppResources.AlertPasswordNCifre, AppResources.AlertOK);
                ShakeCommandP.Execute(null);
                return;
            }

            if (!Password.All(char.IsDigit))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.VerificaDatiObbligatoria, AppResources.AlertPasswordSoloNumeri, AppResources.AlertOK);
                ShakeCommandP.Execute(null);
                return;
            }

            if (App.ID_Cliente > 0)
            {
                // On Android, the date comes from three integers joined as day/month/year and
                // parsed with it-IT rules. If parsing fails, for example for 0/0/0 or day 31 of
                // month 2, ret keeps DateTime.MinValue, whose Year is 1, and the save stops.
                if (Device.RuntimePlatform == "Android")
                {
                    DateTime.TryParse(DataNascitaGiorno.ToString() + "/"
                        + DataNascitaMese.ToString() + "/"
                        + DataNascitaAnno.ToString()
                        , new System.Globalization.CultureInfo("it-IT"), System.Globalization.DateTimeStyles.None, out DateTime ret);

                    if (ret.Year > 1)
                        DataNascita = ret;
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.ModificaProfilo, AppResources.DataDiNascitaSbagliata, AppResources.AlertOK);
                        Vibration.Vibrate();
                        return;
                    }
                }
                // Age is whole days divided by 365, with the cast applied before the integer
                // division. 5109 days gives 13 and is refused, 5110 gives 14 and passes, and 36500
                // gives 100 and is refused. Dates in 1901 or earlier skip the age check.
                if (DataNascita.Year > 1901)
                {
                    var eta = DateTime.Now.Date - DataNascita.Date;
                    int anni = (int)eta.TotalDays / 365;

                    if (anni < 14)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.ModificaProfilo, AppResources.EtaMInimaPerUsareLApp, AppResources.AlertOK);
                        Vibration.Vibrate();
                        return;
                    }
                    else if (anni > 99)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.ModificaProfilo, AppResources.EtaMassimaPerUsareLApp, AppResources.AlertOK);
                        Vibration.Vibrate();
                        return;
                    }
                }
            }

            // These settings are written before any server call, so they persist even if
            // ScriviDati fails later.
            Settings.NMinutiAvviso = NMinutiAvviso;
            Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimoAvvisoCalendario;
            Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondoAvvisoCalendario;
            Settings.NomeCalendario = NomeCalendarioScelto;
            Preferences.Set("LabelFontSize", LabelFontSize);
            App.MicroFontSize = LabelFontSize;
            await ScriviDati();
        }
        /// <summary>
        /// For authenticated customers, runs the birth-date and customer-data writes concurrently
        /// and waits for both. Photo handling follows for any customer id.
        /// </summary>
        async Task ScriviDati()
        {
            Analytics.TrackEvent("Profilo | ScriviDati");
            if (App.ID_Cliente > 0)
            {
                List<Task> tasks = new List<Task>();

                tasks.Add(ScriviDataNascita());
                tasks.Add(ScriviDatiCliente());

                await Task.WhenAll(tasks);
            }

            // A picked file takes precedence over the delete flag. The upload path deletes the old
            // blob, then uploads the new one.
            if (_fileFotoProfilo != null)
            {
                IsWaiting = true;

                // This test uses the StorageConnection value left by the read request in
                // LeggiDati. If that request produced nothing, the upload is skipped and the
                // failure alert is shown.
                if (App.StorageConnection == "")
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.InvioFotoProfilo, AppResources.InvioImmagineFallito, AppResources.AlertOK);
                }
                else
                {
                    // StorageConnection is emptied before each ChiediSAS call, so a failed request
                    // leaves it empty instead of holding the previous access value. "D" is
                    // requested for the delete and "W" for the upload.
                    App.StorageConnection = "";
                    await ChiediSAS("D");
                    AzureStorage.DeleteBlob(App.GUID_ClienteNeutro + "-Foto.jpg");

                    App.StorageConnection = "";
                    await ChiediSAS("W");
                    var t = await AzureStorage.UploadFileAsync(_fileFotoProfilo.GetStream(), App.GUID_ClienteNeutro + "-Foto");
                    // An empty string from UploadFileAsync is treated as a failed upload.
                    if (t == "")
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.InvioFotoProfilo, AppResources.InvioImmagineFallito, AppResources.AlertOK);
                    }
                }
                IsWaiting = false;
            }
            else
            {
                // With no new file, the stored photo is removed only when the user cleared it, and
                // the image cache is then cleared too.
                if (_deleteExistingSfondo)
                {
                    App.StorageConnection = "";
                    await ChiediSAS("D");
                    AzureStorage.DeleteBlob(App.GUID_ClienteNeutro + "-Foto");
                    await ImageService.Instance.InvalidateCacheAsync(CacheType.All);
                }
            }
        }
        /// <summary>
        /// Sends the birth date only when its year is after 1901, it differs from
        /// DataNascitaInEntrata and it is not in the current year. The current-year test also keeps
        /// LeggiDati's DateTime.Today default from being sent.
        /// </summary>
        async Task ScriviDataNascita()
        {
            // DoChooseCalendar calls this directly, so the Android fields are parsed here as well.
            // An unparsable entry leaves DataNascita as it was.
            if (Device.RuntimePlatform == Device.Android)
            {
                DateTime.TryParse(DataNascitaGiorno.ToString() + "/"
                        + DataNascitaMese.ToString() + "/"
                        + DataNascitaAnno.ToString()
                        , new System.Globalization.CultureInfo("it-IT"), System.Globalization.DateTimeStyles.None, out DateTime ret);

                if (ret.Year > 1)
                    DataNascita = ret;
            }

            if (DataNascita.Year > 1901)
            {
                if (DataNascita != DataNascitaInEntrata)
                {
                    if (DataNascita.Year != DateTime.Today.Year)
                    {
                        var result = await ScriviDataNascita(DataNascita.Day, DataNascita.Month, DataNascita.Year);

                        // Only an exact "OK" reply updates the cache.
                        if (result != "" && result == "OK")
                        {
                            // Caches the date for 30 days in the same "day|month|year" form that
                            // ChiediDati returns and LeggiDati splits. It also empties this
                            // customer's "BuonCompleannoAttivo" entry.
                            string key = "DataNascita" + "|" + App.ID_Cliente.ToString();
                            string value = DataNascita.Day.ToString() + "|" + DataNascita.Month.ToString() + "|" + DataNascita.Year.ToString();
                            Barrel.Current.Add(key, value, TimeSpan.FromDays(30));

                            key = "BuonCompleannoAttivo" + "|" + App.ID_Cliente.ToString();
                            Barrel.Current.Empty(key);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Wraps ScriviDataNascita2 in a Polly policy that retries WebException,
        /// HttpRequestException and TimeoutException up to 5 times. The waits are 2, 4, 8, 16 and
        /// 32 seconds (2 to the attempt number), so a failing network holds the call for about 62
        /// seconds plus request time. ExecuteAndCaptureAsync keeps the last exception instead of
        /// throwing, and a null Result becomes an empty string.
        /// </summary>
        async Task<string> ScriviDataNascita(int _giorno, int _mese, int _anno)
        {
            Analytics.TrackEvent("Profilo | ScriviDataNascita");
            var esito = await Policy
                .Handle<System.Net.WebException>() // Wi-Fi is connected but login is pending in a captive portal
                .Or<System.Net.Http.HttpRequestException>() // Cannot connect at all
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviDataNascita2(_giorno, _mese, _anno));
            IsWaiting = false;
            return esito.Result ?? "";
        }
        /// <summary>
        /// Posts id, giorno, mese and anno, and returns the response body whatever its status code.
        /// </summary>
        async Task<string> ScriviDataNascita2(int _giorno, int _mese, int _anno)
        {
            Analytics.TrackEvent("Profilo | ScriviDataNascita2");
            IsWaiting = true;

            string risultato = "";

            Exception error = null;

            // The catch filter leaves WebException, HttpRequestException and TimeoutException
            // uncaught, so they reach the Polly policy and trigger a retry. Any other exception
            // makes the method return an empty string.
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string URI = "https://bookingfunctions.example/api/ScriviDataNascitaCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_SCRIVI_DATA_NASCITA>");


                    var values = new Dictionary<string, string>();
                    values.Add("id", App.ID_Cliente.ToString());
                    values.Add("giorno", _giorno.ToString());
                    values.Add("mese", _mese.ToString());
                    values.Add("anno", _anno.ToString());

                    var json = JsonConvert.SerializeObject(values);
                    var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is System.TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("Profilo | ScriviDataNascita2 | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Uses the same retry policy as the birth-date write. Its outcome, including a final
        /// captured exception, is discarded.
        /// </summary>
        async Task ScriviDatiCliente()
        {
            Analytics.TrackEvent("Profilo | ScriviDatiCliente");
            await Policy
                .Handle<System.Net.WebException>() // Wi-Fi is connected but login is pending in a captive portal
                .Or<System.Net.Http.HttpRequestException>() // Cannot connect at all
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ScriviDatiCliente2());
            IsWaiting = false;
        }
        /// <summary>
        /// Posts id, visualizzancellulare as "1" or "0", the trimmed name and the password. Network
        /// exceptions go to the retry policy. Any completed response, whatever its status or body,
        /// empties the cached "LeggiDatiCliente" entry for this id, updates App.NomeCliente and
        /// stores the password through ScriviLeggiDatiLocali.
        /// </summary>
        async Task<string> ScriviDatiCliente2()
        {
            Analytics.TrackEvent("Profilo | ScriviDatiCliente2");
            IsWaiting = true;

            Exception error = null;

            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string URI = "https://bookingfunctions.example/api/ModificaCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_MODIFICA_CLIENTE>");

                    var values = new Dictionary<string, string>();
                    values.Add("id", App.ID_Cliente.ToString());

                    string visualizza = "";
                    if (VisualizzaNCellulare == true)
                        visualizza = "1";
                    else
                        visualizza = "0";

                    values.Add("visualizzancellulare", visualizza);
                    values.Add("descrizione", NomeCognome.Trim());
                    values.Add("password", Password);

                    var json = JsonConvert.SerializeObject(values);
                    var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
                    await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is System.TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("Profilo | ScriviDatiCliente2 | KO");
                return "";
            }

            string key = "LeggiDatiCliente" + "|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(key);

            // App.NomeCliente receives the untrimmed name, while the server received
            // NomeCognome.Trim().
            App.NomeCliente = NomeCognome;

            await ScriviLeggiDatiLocali.ScriviPassword(Password);

            return "OK";
        }

        /// <summary>
        /// Records two analytics events and opens About; the navigation task is not awaited.
        /// </summary>
        public void About()
        {
            Analytics.TrackEvent("Profilo | About");

            Analytics.TrackEvent("About");
            _navigationService.NavigateAsync("About");
        }
        /// <summary>
        /// Checks calendar permission and requests it if needed, then keeps only calendars whose
        /// CanEditEvents is true and chooses one. No calendars hides the section and a single one
        /// is taken as is. With several, the calendar matching Settings.NomeCalendario wins if
        /// found, otherwise the first is used.
        /// </summary>
        async Task LeggiCalendari()
        {
            Analytics.TrackEvent("Profilo | LeggiCalendari");
            try
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                if (status != PermissionStatus.Granted)
                {
                    // The result of the rationale check is not used; the permission request
                    // follows either way.
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);
                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // Check if we can edit calendars
                        IList<Calendar> calendars = await CrossCalendars.Current.GetCalendarsAsync();

                        _elencoCalendari.Clear();
                        _elencoCalendari = new List<Calendar>(calendars.Where(item => item.CanEditEvents == true));

                        ElencoNomiCalendari = new List<string>();

                        foreach (Calendar itemCalendar in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(itemCalendar.Name);
                        }

                        if (_elencoCalendari.Count == 0)
                        {
                            this.IsVisibleCalendario = false;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }
                        else
                        {
                            // c counts the calendars before the match. With three editable
                            // calendars and the saved name on the second, the loop breaks with c =
                            // 1 and that calendar is chosen; without a match the first one is
                            // used.
                            bool trovato = false;
                            int c = 0;
                            if (Settings.NomeCalendario != "")
                            {
                                foreach (Calendar itemCalendar in _elencoCalendari)
                                {
                                    if (itemCalendar.Name == Settings.NomeCalendario)
                                    {
                                        trovato = true;
                                        break;
                                    }
                                    c++;
                                }
                            }

                            if (trovato)
                            {
                                NomeCalendarioScelto = _elencoCalendari[c].Name;
                            }
                            else
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }
                        }
                    }
                    catch (FeatureNotSupportedException)
                    {
                        // Feature not supported on device
                        this.IsVisibleCalendario = false;
                    }
                    catch (FeatureNotEnabledException)
                    {
                        // Feature not enabled on device
                        this.IsVisibleCalendario = false;
                    }
                    catch (PermissionException)
                    {
                        // Permission not granted to get list of calendars
                        this.IsVisibleCalendario = false;
                    }
                    catch (Exception)
                    {
                        // Unable to get list of calendars
                        this.IsVisibleCalendario = false;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // A denied or restricted status hides the section. Unknown leaves
                    // IsVisibleCalendario as InitializeAsync set it.
                    this.IsVisibleCalendario = false;
                }
            }
            catch (Exception)
            {
                // A failure in the permission calls themselves also hides the section.
                this.IsVisibleCalendario = false;
            }
        }

        /// <summary>
        /// Skips all loading while App.SceltaFotoInCorso is true and always resets that flag at the
        /// end, so a reload after the photo picker does not replace the picked photo. Otherwise it
        /// loads the birth date, phone-visibility flag and password, checks storage permission, and
        /// looks up the stored photo.
        /// </summary>
        async Task LeggiDati()
        {
            Analytics.TrackEvent("Profilo | LeggiDati");
            if (App.SceltaFotoInCorso == false)
            {

                string r = await ChiediDati();

                if (r != "")
                {
                    // The reply is split on "|" into day, month and year. A missing part keeps its
                    // default of 1, and an unparsable part becomes 0 because TryParse writes 0 on
                    // failure. A non-empty reply with no "|" leaves the date untouched.
                    if (r.Contains("|"))
                    {
                        var dt = r.Split('|');

                        int g = 1, m = 1, a = 1;

                        if (dt.Length >= 1)
                            Int32.TryParse(dt[0], out g);

                        if (dt.Length >= 2)
                            Int32.TryParse(dt[1], out m);

                        if (dt.Length >= 3)
                            Int32.TryParse(dt[2], out a);

                        // A positive year builds the date. Year 1 is treated as unknown and
                        // replaced by today, as are a non-positive year and an empty reply.
                        if (a > 0)
                        {
                            DateTime testNascita = new DateTime(a, m, g);
                            if (testNascita.Year > 1)
                            {
                                DataNascita = new DateTime(a, m, g);
                                DataNascitaInEntrata = new DateTime(a, m, g);

                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    DataNascitaGiorno = DataNascita.Day;
                                    DataNascitaMese = DataNascita.Month;
                                    DataNascitaAnno = DataNascita.Year;
                                }
                            }
                            else
                            {
                                DataNascita = DateTime.Today;
                                DataNascitaInEntrata = DateTime.Today;

                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    DataNascitaGiorno = DataNascita.Day;
                                    DataNascitaMese = DataNascita.Month;
                                    DataNascitaAnno = DataNascita.Year;
                                }
                            }
                        }
                        else
                        {
                            DataNascita = DateTime.Today;
                            DataNascitaInEntrata = DateTime.Today;

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                DataNascitaGiorno = DataNascita.Day;
                                DataNascitaMese = DataNascita.Month;
                                DataNascitaAnno = DataNascita.Year;
                            }
                        }
                    }
                }
                else
                {
                    DataNascita = DateTime.Today;
                    DataNascitaInEntrata = DateTime.Today;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        DataNascitaGiorno = DataNascita.Day;
                        DataNascitaMese = DataNascita.Month;
                        DataNascitaAnno = DataNascita.Year;
                    }
                }

                // LeggiInformazioniMancanti supplies the customer record and the password. A null
                // record leaves the phone-visibility flag unchanged.
                var cliente = await LeggiInformazioniMancanti.LeggiDatiCliente();

                if (cliente != null)
                {
                    VisualizzaNCellulare = cliente.VisualizzaNCellulare;
                    VisualizzaNCellulareInEntrata = cliente.VisualizzaNCellulare;
                }

                var p = await LeggiInformazioniMancanti.LeggiPassword();
                Password = p;

                // Storage permission is requested on each reload while it is not granted. On iOS a
                // refusal also opens the app settings.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                IsVisibleFotoProfiloCommand = false;

                if (status == PermissionStatus.Granted)
                {
                    IsVisibleFotoProfiloCommand = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.PermessiNegatiPerPrendereImmagine, AppResources.LetturaFotoFallita, AppResources.AlertOK);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    }
                }

                // StorageConnection is emptied and then refilled with read ("R") access.
                // ScriviDati later requires it to be non-empty before uploading.
                App.StorageConnection = "";
                await ChiediSAS("R");

                // When the check finds the photo, it is shown from its storage address and the
                // button switches to clearing it; otherwise the button switches to choosing one.
                if (AzureStorage.CheckBlob(App.GUID_ClienteNeutro + "-Foto.jpg"))
                {
                    FotoProfilo = Settings.Indirizzo("https://bookingstorage.example/barbershop/" + App.GUID_ClienteNeutro + "-Foto.jpg");
                    if (FotoProfilo != null)
                    {
                        IsVisibleFotoProfilo = true;
                    }
                    FotoProfiloCommandText = AppResources.CancellaFoto;
                }
                else
                {
                    IsVisibleFotoProfilo = false;
                    FotoProfiloCommandText = AppResources.ScegliFoto;
                }
            }

            App.SceltaFotoInCorso = false;
        }
        /// <summary>
        /// Posts the access type ("R", "W" or "D" in this class). The body is stored in
        /// App.StorageConnection only when the status is successful and the body is longer than 2
        /// characters. Offline, on an exception or on a short body, App.StorageConnection is left
        /// untouched, which is why callers empty it first.
        /// </summary>
        async Task ChiediSAS(string TipoAccesso)
        {
            Analytics.TrackEvent("ProfiloDati | ChiediSAS");
            if (NetworkCheck.IsInternet())
            {
                IsWaiting = true;

                Exception error = null;
                string risultato = "";

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        string URI = "https://bookingfunctions.example/api/ChiediSAS";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_CHIEDI_SAS>");

                        var values = new Dictionary<string, string>();
                        values.Add("tipo", TipoAccesso);

                        var json = JsonConvert.SerializeObject(values);
                        var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
                        risultato = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : "";
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                IsWaiting = false;

                if (error != null)
                {
                    Analytics.TrackEvent("ChiediSAS | Errore collegamento");
                    return;
                }
                else
                {
                    if (risultato.Length > 2)
                    {
                        App.StorageConnection = risultato;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Serves the birth date from MonkeyCache when possible: offline, any stored entry is
        /// returned even if expired; online, only an unexpired one. Otherwise it fetches through
        /// the retry policy and caches a non-empty reply for 30 days. Offline with no cached entry,
        /// it still attempts the request and returns an empty string once the retries fail.
        /// </summary>
        async Task<string> ChiediDati()
        {
            Analytics.TrackEvent("Profilo | ChiediDati");

            string key = "DataNascita" + "|" + App.ID_Cliente.ToString();

            string risultato = "";

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<string>(key);
                }
            }

            if ((!Barrel.Current.IsExpired(key)) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<string>(key);
            }

            risultato = (await Policy
                .Handle<System.Net.WebException>() // Wi-Fi is connected but login is pending in a captive portal
                .Or<System.Net.Http.HttpRequestException>() // Cannot connect at all
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAndCaptureAsync(async () => await ChiediDati2())).Result ?? "";
            IsWaiting = false;

            if (risultato != "")
                Barrel.Current.Add(key, risultato, TimeSpan.FromDays(30));
            return risultato;
        }
        /// <summary>
        /// Posts the customer id and returns the body unchanged. Network exceptions pass through to
        /// the retry policy; other exceptions yield an empty string.
        /// </summary>
        async Task<string> ChiediDati2()
        {
            Analytics.TrackEvent("Profilo | ChiediDati2");
            IsWaiting = true;

            string risultato = "";

            Exception error = null;

            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string URI = "https://bookingfunctions.example/api/LeggiDataNascitaCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_LEGGI_DATA_NASCITA>");

                    var values = new Dictionary<string, string>();
                    values.Add("id", App.ID_Cliente.ToString());

                    var json = JsonConvert.SerializeObject(values);
                    var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);

                    risultato = await response.Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is System.TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("Profilo | ChiediDati2 | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }

        /// <summary>
        /// Toggles on FotoProfiloCommandText. In choose mode it checks storage permission, sets
        /// App.SceltaFotoInCorso, opens the picker at small size and keeps the file for the next
        /// save. In clear mode it drops the picked file and image and sets the delete flag; the
        /// stored photo stays until DoSave.
        /// </summary>
        async Task ScegliFoto()
        {
            Analytics.TrackEvent("Profilo | ScegliFotoProfilo");

            if (FotoProfiloCommandText == AppResources.ScegliFoto)
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await Application.Current.MainPage.DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                        return;
                    }
                    // Set before the picker opens, so that a LeggiDati run triggered by the page
                    // becoming active again skips its reload and clears the flag.
                    App.SceltaFotoInCorso = true;

                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Small
                    });

                    // Cancelling the picker returns null and leaves SceltaFotoInCorso true until
                    // the next LeggiDati run resets it.
                    if (file == null)
                        return;

                    IsWaiting = true;

                    _imageFotoProfilo = new Image();
                    // The factories call file.GetStream() whenever the image is loaded rather than
                    // holding a single stream.
                    _imageFotoProfilo.Source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                    _fileFotoProfilo = file;
                    FotoProfilo = ImageSource.FromStream(() =>
                        {
                            return file.GetStream();
                        });
                    FotoProfiloCommandText = AppResources.CancellaFoto;
                    IsVisibleFotoProfilo = true;
                    _deleteExistingSfondo = false;
                    IsWaiting = false;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Permissions Denied", "Unable to take photos.", "OK");
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }
            else
            {
                _imageFotoProfilo = null;
                _fileFotoProfilo = null;
                FotoProfiloCommandText = AppResources.ScegliFoto;
                FotoProfilo = null;
                _deleteExistingSfondo = true;
            }
        }

        /// <summary>
        /// Leaving the page does no work here.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Copies the reminder settings and referral from Settings, shows the calendar section and
        /// starts LeggiCalendari through Await. It then applies the "Calendario" parameter (also
        /// saved to Settings) and the "VaiA" parameter, subscribes HandleIsActiveTrue and hides the
        /// constructor's loader.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {

            NMinutiAvviso = Settings.NMinutiAvviso;
            NMinutiPrimoAvvisoCalendario = Settings.NMinutiPrimoAvvisoCalendario;
            NMinutiSecondoAvvisoCalendario = Settings.NMinutiSecondoAvvisoCalendario;
            Referral = Evdevio.Helpers.Settings.Referral;

            this.IsVisibleCalendario = true;
            LeggiCalendari().Await();

            if (parameters.ContainsKey("Calendario"))
            {
                NomeCalendarioScelto = parameters["Calendario"].ToString();
                Evdevio.Helpers.Settings.NomeCalendario = NomeCalendarioScelto;
            }

            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }

            // Subscribed here and removed in Destroy. Server data is loaded on page activation
            // rather than during initialization.
            this.IsActiveChanged += HandleIsActiveTrue;

            IsWaiting = false;

            Hide();
        }

        /// <summary>
        /// Reacts only when the page becomes active, not when it becomes inactive.
        /// </summary>
        private void HandleIsActiveTrue(object sender, EventArgs e)
        {
            if (!IsActive) return;

            if (!OnNavigatedToActive)
                LeggiDati().Await();
        }
        /// <summary>
        /// Detaches the activation handler; nothing else is released here.
        /// </summary>
        public override void Destroy()
        {
            this.IsActiveChanged -= HandleIsActiveTrue;
        }

        /// <summary>
        /// Resolves ILoaderInterface through the DependencyService and shows it with the text "un
        /// attimo...".
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }
        /// <summary>
        /// Hides the loader shown by the constructor; InitializeAsync calls this at its end.
        /// </summary>
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
