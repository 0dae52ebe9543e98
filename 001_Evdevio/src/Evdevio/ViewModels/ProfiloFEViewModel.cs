/*
 * Lets the user edit a customer's details (surname, name, address, town, postal code, province,
 * tax code and email) and either save them as a profile or, when an order is in progress, attach
 * them to that order and move on. Loading runs LeggiDati, then ChiediDati, then ChiediDati2.
 * ChiediDati returns a cached record from the Barrel store when offline or still unexpired;
 * otherwise it calls ChiediDati2 under a Polly retry policy and caches the result for 30 days.
 * Saving runs DoSave's validation chain and then ScriviDati, which posts the fields and clears the
 * cached record so the next load fetches it again. IsVisibleConferma, set by InitializeAsync from
 * the order's lines, chooses the validation rules, what happens after saving and how GoBack
 * behaves.
 */
using Acr.UserDialogs;
using Evdevio.Models;
using Evdevio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using System.Net.Http;
using System.Text;
using System.Net;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Evdevio.Resources;

namespace Evdevio.ViewModels
{
    public class ProfiloFEViewModel : ChildBaseViewModel, IInitializeAsync
    {
        INavigationService _navigationService;
        /// <summary>
        /// Holds the record most recently loaded by LeggiDati; it keeps its previous value when a
        /// load returns nothing.
        /// </summary>
        private ClienteFatturazione _datiInEntrata = new ClienteFatturazione();

        /// <summary>
        /// Each of these expression-bodied properties builds a new DelegateCommand every time a
        /// binding reads it.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand AboutCommand => new DelegateCommand(About);
        public DelegateCommand SaveCommand => new DelegateCommand(DoSave);

        private bool _iswaiting;
        private bool OnNavigatedToActive = false;

        /// <summary>
        /// Bound text of the save button: the localized Salva by default, replaced by "Conferma" in
        /// InitializeAsync when an order is in progress.
        /// </summary>
        public string SaveButtonText
        {
            get { return _saveButtonText; }
            set { SetProperty(ref _saveButtonText, value); }
        }

        /// <summary>
        /// True when the page is part of an order flow. It turns on full validation in DoSave, the
        /// copy into App.nuovoOrdine in ScriviDati, and the plain back navigation in GoBack.
        /// </summary>
        public bool IsVisibleConferma
        {
            get { return _isVisibleConferma; }
            set { SetProperty(ref _isVisibleConferma, value); }
        }

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        public string CodiceFiscale
        {
            get { return _codiceFiscale; }
            set { SetProperty(ref _codiceFiscale, value); }
        }
        public string Provincia
        {
            get { return _provincia; }
            set { SetProperty(ref _provincia, value); }
        }
        public string CAP
        {
            get { return _cap; }
            set { SetProperty(ref _cap, value); }
        }
        public string Comune
        {
            get { return _comune; }
            set { SetProperty(ref _comune, value); }
        }
        public string Indirizzo
        {
            get { return _indirizzo; }
            set { SetProperty(ref _indirizzo, value); }
        }
        public string Nome
        {
            get { return _nome; }
            set { SetProperty(ref _nome, value); }
        }
        public string Cognome
        {
            get { return _cognome; }
            set { SetProperty(ref _cognome, value); }
        }

        private bool _isVisibleConferma;
        private string _cognome;
        private string _nome;
        private string _indirizzo;
        private string _comune;
        private string _cap;
        private string _provincia;
        private string _codiceFiscale;
        private string _email;
        private string _saveButtonText;

        /// <summary>
        /// Busy flag for the view. ChiediDati2 and ScriviDati raise it around their requests, and
        /// several callers clear it again after loading.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { this.SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// Navigation target read from the "VaiA" parameter; GoBack uses it in place of going back
        /// when the page is not in order mode.
        /// </summary>
        private string _vaiA;


        /// <summary>
        /// The constructor subscribes to activation changes so the data is reloaded whenever the
        /// page becomes active again. It also starts the page outside order mode, with the default
        /// save label.
        /// </summary>
        public ProfiloFEViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            IsActiveChanged += HandleIsActiveTrue;
            IsVisibleConferma = false;
            SaveButtonText = AppResources.Salva;


        }

        /// <summary>
        /// Runs on every IsActive change but acts only on activation. It reloads the fields from
        /// the cache or the service while OnNavigatedToActive is false.
        /// </summary>
        void HandleIsActiveTrue(object sender, System.EventArgs e)
        {
            if (!IsActive)
            {
                return;
            }

            if (!OnNavigatedToActive)
            {
                LeggiDati().Await();
                IsWaiting = false;
            }

        }

        /// <summary>
        /// Removes the activation handler, which pairs with the subscription made in the
        /// constructor.
        /// </summary>
        public override void Destroy()
        {
            IsActiveChanged -= HandleIsActiveTrue;
        }

        /// <summary>
        /// Validates the fields in a fixed order and stops at the first failure, showing one alert
        /// for it. Only when every check passes does it call ScriviDati. In order mode every field
        /// is checked; otherwise only the tax code is checked.
        /// </summary>
        public async void DoSave()
        {
            if (IsVisibleConferma)
            {
                if (String.IsNullOrEmpty(Cognome))
                {
                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CognomeObbligatorio, AppResources.AlertOK);
                }
                else
                {
                    // Each field is trimmed and written back through its property, so the form
                    // shows the trimmed value and ScriviDati sends it. For example, "  Rossi "
                    // becomes "Rossi" (5 characters) and passes the 3-character minimum.
                    Cognome = Cognome.Trim();
                    if (Cognome.Length < 3)
                    {
                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerCognome, AppResources.AlertOK);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Nome))
                        {
                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.NomeObbligatorio, AppResources.AlertOK);
                        }
                        else
                        {
                            Nome = Nome.Trim();
                            if (Nome.Length < 3)
                            {
                                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerNome, AppResources.AlertOK);
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(Indirizzo))
                                {
                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.IndirizzoObbligatorio, AppResources.AlertOK);
                                }
                                else
                                {
                                    Indirizzo = Indirizzo.Trim();
                                    if (Indirizzo.Length < 3)
                                    {
                                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerIndirizzo, AppResources.AlertOK);
                                    }
                                    else
                                    {
                                        if (String.IsNullOrEmpty(Comune))
                                        {
                                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.ComuneObbligatorio, AppResources.AlertOK);
                                        }
                                        else
                                        {
                                            Comune = Comune.Trim();
                                            if (Comune.Length < 3)
                                            {
                                                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerComune, AppResources.AlertOK);
                                            }
                                            else
                                            {
                                                if (String.IsNullOrEmpty(CAP))
                                                {
                                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CAPPresente, AppResources.AlertOK);
                                                }
                                                else
                                                {
                                                    CAP = CAP.Trim();
                                                    // The postal code needs at least 5 characters, all
                                                    // of them digits. "0012a" passes the length check
                                                    // but fails at the next step with the digits-only
                                                    // alert.
                                                    if (CAP.Length < 5)
                                                    {
                                                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerCAP, AppResources.AlertOK);
                                                    }
                                                    else
                                                    {
                                                        if (!CAP.All(char.IsDigit))
                                                        {
                                                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CapDiSoleCifre, AppResources.AlertOK);
                                                        }
                                                        else
                                                        {
                                                            if (String.IsNullOrEmpty(Provincia))
                                                            {
                                                                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.ProvinciaObbligatoria, AppResources.AlertOK);
                                                            }
                                                            else
                                                            {
                                                                Provincia = Provincia.Trim();
                                                                // The province needs only 2 characters after
                                                                // trimming, unlike the 3-character minimum for the
                                                                // name fields.
                                                                if (Provincia.Length < 2)
                                                                {
                                                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerProvincia, AppResources.AlertOK);
                                                                }
                                                                else
                                                                {
                                                                    if (String.IsNullOrEmpty(CodiceFiscale))
                                                                    {
                                                                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CodiceFiscaleObbligatorio, AppResources.AlertOK);
                                                                    }
                                                                    else
                                                                    {
                                                                        CodiceFiscale = CodiceFiscale.Trim();
                                                                        // The tax code must be exactly 16 characters before
                                                                        // CheckCodiceFiscale.VerificaCodiceFiscale runs, so
                                                                        // a 15-character value gets the length alert and not
                                                                        // the validity alert.
                                                                        if (CodiceFiscale.Length != 16)
                                                                        {
                                                                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriNecessariCodiceFiscale, AppResources.AlertOK);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                                                                            {
                                                                                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.ValiditaCodiceFiscale, AppResources.AlertOK);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (String.IsNullOrEmpty(Email))
                                                                                {
                                                                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.EmailObbligatoria, AppResources.AlertOK);
                                                                                }
                                                                                else
                                                                                {
                                                                                    Email = Email.Trim();
                                                                                    // Emails shorter than 5 characters are rejected
                                                                                    // before IsValidEmail, which handles the format
                                                                                    // check.
                                                                                    if (Email.Length < 5)
                                                                                    {
                                                                                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriMinimiPerEmail, AppResources.AlertOK);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (!IsValidEmail(Email))
                                                                                        {
                                                                                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.ValiditaEmail, AppResources.AlertOK);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            await ScriviDati();
                                                                                        }
                                                                                    }
                                                                                }

                                                                            }
                                                                        }

                                                                    }
                                                                }

                                                            }

                                                        }
                                                    }

                                                }
                                            }

                                        }


                                    }
                                }

                            }

                        }

                    }

                }
            }
            else
            {
                // Outside an order, the tax code is the only field checked. It is trimmed and
                // uppercased, must be 16 characters long, and must pass VerificaCodiceFiscale; the
                // other fields are saved as they stand.
                if (String.IsNullOrEmpty(CodiceFiscale))
                {
                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CodiceFiscaleObbligatorio, AppResources.AlertOK);
                }
                else
                {
                    CodiceFiscale = CodiceFiscale.Trim();
                    CodiceFiscale = CodiceFiscale.ToUpper();
                    if (CodiceFiscale.Length != 16)
                    {
                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CaratteriNecessariCodiceFiscale, AppResources.AlertOK);
                    }
                    else
                    {
                        if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                        {
                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.DatiFatturazione, AppResources.CodiceFiscaleValido, AppResources.AlertOK);
                        }
                        else
                        {
                            await ScriviDati();
                        }
                    }
                }
            }
        }

        bool IsValidEmail(string email)
        {
            try
            {
                return new System.Net.Mail.MailAddress(email).Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears App._profiloTapped first, then picks a target. In order mode it always goes back.
        /// Otherwise it navigates to the VaiA route when one was passed, or goes back when none
        /// was. Neither navigation call is awaited.
        /// </summary>
        public void GoBack()
        {
            App._profiloTapped = false;
            if (IsVisibleConferma)
            {
                _navigationService.GoBackAsync();
                return;
            }
            if (String.IsNullOrEmpty(_vaiA))
            {
                _navigationService.GoBackAsync();
                return;
            }
            _navigationService.NavigateAsync(_vaiA);

        }






        /// <summary>
        /// Posts the nine fields as a JSON object to the save function and then branches on the
        /// result. On failure it only logs a KO analytics event, clears IsWaiting and returns, with
        /// no alert. On success it clears the cached record and either fills the current order or
        /// shows a toast.
        /// </summary>
        async Task ScriviDati()
        {
            Analytics.TrackEvent("ProfiloFE | ScriviDati");
            IsWaiting = true;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = "https://functions.example/api/ScriviDatiFatturazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<SCRIVI_FUNCTIONS_KEY>");
                    // The id sent here comes from App.ID_ClienteNeutro, while the cache key below
                    // and the read in ChiediDati2 use App.ID_Cliente.
                    var values = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString() },
                        { "cognome", Cognome },
                        { "nome", Nome },
                        { "indirizzo", Indirizzo },
                        { "comune", Comune },
                        { "cap", CAP },
                        { "provincia", Provincia },
                        { "codicefiscale", CodiceFiscale },
                        { "email", Email }
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    // string.Format with no arguments returns the URI unchanged, because it has no
                    // placeholders. Settings.Indirizzo then produces the final request address.
                    var risposta = await client.PostAsync(Settings.Indirizzo(string.Format(uri)), content);
                    // A non-success status does not throw. It is turned into an
                    // HttpRequestException carrying the response body, so it goes down the same KO
                    // path as a thrown exception.
                    if (!risposta.IsSuccessStatusCode) error = new HttpRequestException(await risposta.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("ProfiloFE | ScriviDati | KO");
                return;
            }
            // Emptying this key makes the next ChiediDati miss the cache, so it fetches the newly
            // saved record and does not return the old one for up to 30 days.
            var key = "DatiFatturazione|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(key);
            // In order mode the validated fields are copied into the order's customer, which is
            // created first if missing. The mobile number is read from local storage before
            // navigating to the recipient page.
            if (IsVisibleConferma)
            {
                if (App.nuovoOrdine.cliente == null)
                    App.nuovoOrdine.cliente = new Models.ClienteFatturazione();
                App.nuovoOrdine.cliente.ID = App.ID_Cliente;
                App.nuovoOrdine.cliente.Cognome = Cognome;
                App.nuovoOrdine.cliente.Nome = Nome;
                App.nuovoOrdine.cliente.Indirizzo = Indirizzo;
                App.nuovoOrdine.cliente.Comune = Comune;
                App.nuovoOrdine.cliente.CAP = CAP;
                App.nuovoOrdine.cliente.Provincia = Provincia;
                App.nuovoOrdine.cliente.CodiceFiscale = CodiceFiscale;
                App.nuovoOrdine.cliente.email = Email;

                App.nuovoOrdine.cliente.NCellulare = await ScriviLeggiDatiLocali.LeggiNCellulare();
                await _navigationService.NavigateAsync("ProfiloDestinatario");
            }
            else
            {
                Toast(AppResources.DatiFatturazioneSalvatiCorrettamente);
            }
        }



        /// <summary>
        /// Sets IsWaiting before navigating and logs two analytics events, one scoped to this page
        /// and one generic "About".
        /// </summary>
        public void About()
        {
            Analytics.TrackEvent("ProfiloFE | About");
            IsWaiting = true;
            Analytics.TrackEvent("About");
            _navigationService.NavigateAsync("About");
        }


        /// <summary>
        /// Copies a loaded record into the bound properties and remembers it in _datiInEntrata.
        /// When ChiediDati returns null, every field is set to an empty string instead, so stale
        /// values from an earlier load are cleared.
        /// </summary>
        async Task LeggiDati()
        {
            Analytics.TrackEvent("ProfiloFE | LeggiDati");
            var cli = await ChiediDati();
            if (cli != null)
            {
                Cognome = cli.Cognome;
                Nome = cli.Nome;
                Indirizzo = cli.Indirizzo;
                Comune = cli.Comune;
                CAP = cli.CAP;
                Provincia = cli.Provincia;
                CodiceFiscale = cli.CodiceFiscale;
                Email = cli.email;
                _datiInEntrata = cli;
            }
            else
            {
                Cognome = "";
                Nome = "";
                Indirizzo = "";
                Comune = "";
                CAP = "";
                Provincia = "";
                CodiceFiscale = "";
                Email = "";
            }

        }

        /// <summary>
        /// Resolves the record in three steps. With no internet and a cached entry, it returns the
        /// cache even if expired. With an unexpired cached entry, it returns that. Otherwise it
        /// calls the service with retries and caches any non-null result for 30 days under
        /// "DatiFatturazione|" plus the customer id.
        /// </summary>
        async Task<ClienteFatturazione> ChiediDati()
        {
            Analytics.TrackEvent("ProfiloFE | ChiediDati");
            var key = "DatiFatturazione|" + App.ID_Cliente.ToString();
            ClienteFatturazione dati = new ClienteFatturazione();

            //Se non ho internet, MA HO IL DATO
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Barrel.Current.Exists(key)) return Barrel.Current.Get<ClienteFatturazione>(key);

            //Se il dato non è scaduto ed esiste
            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key)) return Barrel.Current.Get<ClienteFatturazione>(key);

            //Restituzione del servizio
            dati = (await Policy
              .Handle<WebException>()
              .Or<HttpRequestException>()
              .Or<System.TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => System.TimeSpan.FromSeconds(System.Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await ChiediDati2())).Result;
            // ExecuteAndCaptureAsync does not rethrow. If all six attempts fail, Result is the
            // default value, null, so nothing is cached and LeggiDati blanks the form.
            IsWaiting = false;
            if (dati != null)
                Barrel.Current.Add<ClienteFatturazione>(key, dati, System.TimeSpan.FromDays(30));


            return dati;

        }


        /// <summary>
        /// Performs a single read of the stored record for App.ID_Cliente and deserializes the
        /// response body. A non-success status returns null straight away without throwing, so the
        /// retry policy in ChiediDati does not retry it.
        /// </summary>
        async Task<ClienteFatturazione> ChiediDati2()
        {
            Analytics.TrackEvent("ProfiloFE | ChiediDati2");
            IsWaiting = true;
            string risultato = "";

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = "https://functions.example/api/LeggiDatiFatturazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<LEGGI_FUNCTIONS_KEY>");
                    var values = new Dictionary<string, string> { { "id", App.ID_Cliente.ToString() } };
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var risposta = await client.PostAsync(Settings.Indirizzo(string.Format(uri)), content);
                    // The body is read before the status check, so for a failed request it becomes
                    // the message of the HttpRequestException.
                    risultato = await risposta.Content.ReadAsStringAsync();
                    if (!risposta.IsSuccessStatusCode) error = new HttpRequestException(risultato);
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            // This line runs only when no exception escapes. On a propagated network error
            // IsWaiting stays true until ChiediDati clears it after the policy finishes.
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("ProfiloFE | ChiediDati2 | KO");
                return null;
            }

            return JsonConvert.DeserializeObject<ClienteFatturazione>(risultato);
        }


        /// <summary>
        /// Shows a one-second toast with black text on the app-wide "ColoreVM" resource colour. The
        /// colour is cast from the Xamarin.Forms Color to System.Drawing.Color because ToastConfig
        /// expects that type.
        /// </summary>
        private static void Toast(string Testo)
        {
            var toastConfig = new ToastConfig(Testo);
            toastConfig.SetDuration(1000);
            toastConfig.MessageTextColor = System.Drawing.Color.Black;
            toastConfig.SetBackgroundColor((System.Drawing.Color)(Color)Application.Current.Resources["ColoreVM"]);
            UserDialogs.Instance.Toast(toastConfig);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs when the page is navigated to. A non-empty list of order lines switches the page
        /// into order mode and relabels the button. It then stores any VaiA route and loads the
        /// fields the same way the activation handler does.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (App.nuovoOrdine.ElencoRighe != null && App.nuovoOrdine.ElencoRighe.Count > 0)
            {
                IsVisibleConferma = true;
                SaveButtonText = "Conferma";
            }

            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }

            LeggiDati().Await();
            IsWaiting = false;
        }



    }
}
