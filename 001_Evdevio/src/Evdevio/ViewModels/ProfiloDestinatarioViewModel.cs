/*
 * A view model for a client's delivery recipient (name, address, town, postal code, province),
 * with a list of goods payment or pickup options. InitializeAsync and each activation run
 * LeggiDati, which fills the fields through ChiediDati. ChiediDati serves the MonkeyCache Barrel
 * entry when it can; otherwise it calls ChiediDati2 under a Polly retry and caches the result for
 * 30 days. DoSave behaves in one of two ways. In order-confirmation mode (the shared
 * App.nuovoOrdine has rows), it validates the fields, copies them into the order and navigates to
 * "FineOrdine". Otherwise it only posts the data through ScriviDati, which clears the cache entry
 * on success so the next read fetches fresh data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using AsyncPolicy = Polly.AsyncPolicy;

namespace Evdevio.ViewModels
{
    public class ProfiloDestinatarioViewModel : ChildBaseViewModel, IInitializeAsync, ILoaderInterface
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Built once and kept in the backing field, so bindings always get the same command
        /// instance. The other commands below are rebuilt on every get.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand =>
            _selPagamentoMerceCommand ?? (_selPagamentoMerceCommand =
                new DelegateCommand<Ordinamento>(SceltaPagamentoMerceSelezionato));

        public DelegateCommand SegmentChangedCommand => new DelegateCommand(SegmentChanged);
        public DelegateCommand SaveCommand => new DelegateCommand(DoSave);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand AboutCommand => new DelegateCommand(About);

        /// <summary>
        /// Backs IsWaiting. ChiediDati, ChiediDati2, ScriviDati and InitializeAsync raise and clear
        /// it around their work.
        /// </summary>
        private bool _iswaiting;
        /// <summary>
        /// HandleIsActiveTrue reloads only while this flag is false.
        /// </summary>
        private bool OnNavigatedToActive = false;
        private DelegateCommand<Ordinamento> _selPagamentoMerceCommand;
        private bool _isVisibleConferma;
        private bool _isVisibleTipoPagamento;


        /// <summary>
        /// Holds the last record LeggiDati loaded; it is assigned only when a record was found.
        /// </summary>
        private ClienteFatturazione _datiInEntrata = new ClienteFatturazione();
        private string _destinatario;
        private string _destinatarioIndirizzo;
        private string _destinatarioComune;
        private string _destinatarioCap;
        private string _destinatarioProvincia;
        private string _saveButtonText;
        /// <summary>
        /// Target page name taken from the "VaiA" navigation parameter; GoBack uses it outside
        /// confirmation mode.
        /// </summary>
        private string _vaiA;
        private Ordinamento _pagamentoMerceSelezionato;
        private ObservableCollection<Ordinamento> _listaPagamentoMerce;

        public Ordinamento PagamentoMerceSelezionato
        {
            get => _pagamentoMerceSelezionato;
            set => SetProperty(ref _pagamentoMerceSelezionato, value);
        }

        public ObservableCollection<Ordinamento> ListaPagamentoMerce
        {
            get => _listaPagamentoMerce;
            set => SetProperty(ref _listaPagamentoMerce, value);
        }

        public bool IsVisibleTipoPagamento
        {
            get => _isVisibleTipoPagamento;
            set => SetProperty(ref _isVisibleTipoPagamento, value);
        }

        public string SaveButtonText
        {
            get => _saveButtonText;
            set => SetProperty(ref _saveButtonText, value);
        }

        public bool IsVisibleConferma
        {
            get => _isVisibleConferma;
            set => SetProperty(ref _isVisibleConferma, value);
        }

        public string DestinatarioProvincia
        {
            get => _destinatarioProvincia;
            set => SetProperty(ref _destinatarioProvincia, value);
        }

        public string DestinatarioCAP
        {
            get => _destinatarioCap;
            set => SetProperty(ref _destinatarioCap, value);
        }

        public string DestinatarioComune
        {
            get => _destinatarioComune;
            set => SetProperty(ref _destinatarioComune, value);
        }

        public string DestinatarioIndirizzo
        {
            get => _destinatarioIndirizzo;
            set => SetProperty(ref _destinatarioIndirizzo, value);
        }

        public string Destinatario
        {
            get => _destinatario;
            set => SetProperty(ref _destinatario, value);
        }

        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        public ProfiloDestinatarioViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ListaPagamentoMerce = new ObservableCollection<Ordinamento>();
            // Subscribed here and removed in Destroy, so a destroyed view model no longer reloads
            // on activation.
            IsActiveChanged += HandleIsActiveTrue;
        }

        /// <summary>
        /// Runs on every IsActive change but acts only when the page becomes active. It clears the
        /// options list, then reloads the fields and options through LeggiDati.
        /// </summary>
        private void HandleIsActiveTrue(object sender, EventArgs e)
        {
            if (!IsActive)
                return;

            if (OnNavigatedToActive) return;
            ListaPagamentoMerce.Clear();
            LeggiDati();
        }

        public override void Destroy()
        {
            IsActiveChanged -= HandleIsActiveTrue;
        }

        void SegmentChanged()
        {
        }

        /// <summary>
        /// Moves the highlight from the current option to paramData. This expects
        /// PagamentoMerceSelezionato to be non-null, since the old selection is dimmed first. When
        /// LeggiDati calls it with the already-selected first item, that item is reset and then
        /// highlighted again.
        /// </summary>
        private void SceltaPagamentoMerceSelezionato(Ordinamento paramData)
        {
            PagamentoMerceSelezionato.ColorePeriodo = Color.White;
            PagamentoMerceSelezionato.ColoreSfera = Color.Transparent;
            PagamentoMerceSelezionato.IsActive = false;

            PagamentoMerceSelezionato = paramData;

            // Both colours come from the "ColoreVM" application resource, the same colour the
            // toast background uses.
            paramData.ColoreSfera = (Color) Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color) Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;
        }

        /// <summary>
        /// Outside confirmation mode it only writes the data to the server. In confirmation mode,
        /// if all five fields are empty it clears the order's recipient and proceeds. If any field
        /// is filled, every field is checked in turn and each failed check shows its own alert, so
        /// one save can raise several alerts.
        /// </summary>
        public async void DoSave()
        {
            if (IsVisibleConferma)
            {
                if (!string.IsNullOrEmpty(Destinatario) || !string.IsNullOrEmpty(DestinatarioCAP)
                                       || !string.IsNullOrEmpty(DestinatarioComune)
                                       || !string.IsNullOrEmpty(DestinatarioIndirizzo) || !string.IsNullOrEmpty(DestinatarioProvincia))
                {
                    // Stays true only if no check below fails; only then is the data saved and the
                    // order advanced.
                    var controllo = true;

                    if (string.IsNullOrEmpty(Destinatario))
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.DatiDestinatario,
                            AppResources.DestinatarioPresente,
                            AppResources.AlertOK);
                        controllo = false;
                    }
                    else
                    {
                        // Trimming writes back to the bound property, so the user sees the trimmed
                        // value. The length check applies to the trimmed text.
                        Destinatario = Destinatario.Trim();
                        if (Destinatario.Length < 3)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CaratteriMinimiPerDestinatario, AppResources.AlertOK);
                            controllo = false;
                        }
                    }

                    if (string.IsNullOrEmpty(DestinatarioCAP))
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.DatiDestinatario,
                            AppResources.CAPPresente, AppResources.AlertOK);
                        controllo = false;
                    }
                    else
                    {
                        DestinatarioCAP = DestinatarioCAP.Trim();
                        // Two separate checks. "12a45" passes the length test but fails the digit
                        // test. " 123 " becomes "123", which fails on length only.
                        if (DestinatarioCAP.Length < 5)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CaratteriMinimiPerCAP, AppResources.AlertOK);
                            controllo = false;
                        }

                        if (!DestinatarioCAP.All(char.IsDigit))
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CapDiSoleCifre, AppResources.AlertOK);
                            controllo = false;
                        }
                    }

                    if (string.IsNullOrEmpty(DestinatarioComune))
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            AppResources.DatiDestinatario,
                            AppResources.ComuneObbligatorio, AppResources.AlertOK);
                        controllo = false;
                    }
                    else
                    {
                        DestinatarioComune = DestinatarioComune.Trim();
                        if (DestinatarioComune.Length < 3)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CaratteriMinimiPerComune, AppResources.AlertOK);
                            controllo = false;
                        }
                    }

                    if (string.IsNullOrEmpty(DestinatarioIndirizzo))
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            AppResources.DatiDestinatario,
                            AppResources.IndirizzoObbligatorio, AppResources.AlertOK);
                        controllo = false;
                    }
                    else
                    {
                        DestinatarioIndirizzo = DestinatarioIndirizzo.Trim();
                        if (DestinatarioIndirizzo.Length < 3)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CaratteriMinimiPerIndirizzo, AppResources.AlertOK);
                            controllo = false;
                        }
                    }

                    if (string.IsNullOrEmpty(DestinatarioProvincia))
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            AppResources.DatiDestinatario,
                            AppResources.ProvinciaObbligatoria, AppResources.AlertOK);
                        controllo = false;
                    }
                    else
                    {
                        DestinatarioProvincia = DestinatarioProvincia.Trim();
                        if (DestinatarioProvincia.Length < 2)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                AppResources.DatiDestinatario,
                                AppResources.CaratteriMinimiPerProvincia, AppResources.AlertOK);
                            controllo = false;
                        }
                    }

                    // The data is posted first, then copied into the shared
                    // App.nuovoOrdine.cliente before navigating on.
                    if (controllo)
                    {
                        await ScriviDati();

                        App.nuovoOrdine.cliente.ID = App.ID_Cliente;
                        App.nuovoOrdine.cliente.Destinatario = Destinatario;
                        App.nuovoOrdine.cliente.DestinatarioCAP = DestinatarioCAP;
                        App.nuovoOrdine.cliente.DestinatarioComune = DestinatarioComune;
                        App.nuovoOrdine.cliente.DestinatarioIndirizzo = DestinatarioIndirizzo;
                        App.nuovoOrdine.cliente.DestinatarioProvincia = DestinatarioProvincia;
                        // Pickup in store is false only when the selected option's Descrizione
                        // equals the electronic payment text. With no selection, or any other
                        // option, it is set to true.
                        if (PagamentoMerceSelezionato?.Descrizione ==
                            AppResources.PagamentoElettronico)
                        {
                            App.nuovoOrdine.cliente.RitiroInNegozio = false;
                        }
                        else
                        {
                            App.nuovoOrdine.cliente.RitiroInNegozio = true;
                        }

                        // Shows the platform loader through DependencyService before navigating to
                        // the end-of-order page.
                        Show();

                        await _navigationService.NavigateAsync("FineOrdine");
                    }
                }
                else
                {
                    // With every field empty, the order carries no recipient: the ID is 0 and the
                    // strings are empty.
                    App.nuovoOrdine.cliente.ID = 0;
                    App.nuovoOrdine.cliente.Destinatario = "";
                    App.nuovoOrdine.cliente.DestinatarioCAP = "";
                    App.nuovoOrdine.cliente.DestinatarioComune = "";
                    App.nuovoOrdine.cliente.DestinatarioIndirizzo = "";
                    App.nuovoOrdine.cliente.DestinatarioProvincia = "";
                    if (PagamentoMerceSelezionato?.Descrizione ==
                        AppResources.PagamentoElettronico)
                    {
                        App.nuovoOrdine.cliente.RitiroInNegozio = false;
                    }
                    else
                    {
                        App.nuovoOrdine.cliente.RitiroInNegozio = true;
                    }

                    Show();

                    await _navigationService.NavigateAsync("FineOrdine");
                }
            }
            else
            {
                ScriviDati();
            }
        }

        /// <summary>
        /// Resets the App._profiloTapped flag first. In confirmation mode it always goes back.
        /// Otherwise it goes to _vaiA when one was passed in, or goes back.
        /// </summary>
        public void GoBack()
        {
            App._profiloTapped = false;
            if (IsVisibleConferma)
                _navigationService.GoBackAsync();
            else
            {
                if (string.IsNullOrEmpty(_vaiA))
                    _navigationService.GoBackAsync();
                else
                    _navigationService.NavigateAsync(_vaiA);
            }
        }


        /// <summary>
        /// Posts the six recipient values as a JSON dictionary, with the id taken from
        /// App.ID_ClienteNeutro. Any exception is caught and only tracked as a KO event.
        /// </summary>
        private async Task ScriviDati()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | ScriviDati");

            IsWaiting = true;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    const string urlcomplessa = "https://functions.example/api/ScriviDatiFatturazioneCliente";
                    // The function key travels in the x-functions-key header on every request from
                    // this client.
                    client.DefaultRequestHeaders.Add("x-functions-key",
                        "<functions-key>");
                    var valori = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"id", App.ID_ClienteNeutro.ToString()},
                        {"destinatario", Destinatario},
                        {"destinatarioindirizzo", DestinatarioIndirizzo},
                        {"destinatariocomune", DestinatarioComune},
                        {"destinatariocap", DestinatarioCAP},
                        {"destinatarioprovincia", DestinatarioProvincia}
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8,
                        "application/json");
                    // The response body is read but not used; only an exception counts as a
                    // failure here.
                    await (await client.PostAsync(Settings.Indirizzo(string.Format(urlcomplessa)), content))
                        .Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | ScriviDati | KO");
            }
            else
            {
                // Same cache key format as ChiediDati. Emptying it forces the next read to go to
                // the server instead of returning the pre-save copy.
                var idmemoria = "DatiDestinatario|" + App.ID_Cliente.ToString();
                
                Barrel.Current.Empty(idmemoria);
                // The toast appears only in profile-edit mode; in confirmation mode DoSave
                // navigates away instead.
                if (!IsVisibleConferma)
                {
                    Toast(AppResources.ScritturaDatiDestinatarioEffettuataCorrettamente);
                }
            }
        }

        /// <summary>
        /// Shows a one-second Acr.UserDialogs toast with black text on the "ColoreVM" background.
        /// </summary>
        private static void Toast(string Testo)
        {
            var toastConfig = new ToastConfig(Testo);
            toastConfig.SetDuration(1000);
            toastConfig.MessageTextColor = Color.Black;
            toastConfig.SetBackgroundColor((Color) Application.Current.Resources["ColoreVM"]);

            UserDialogs.Instance.Toast(toastConfig);
        }


        public void About()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | About");
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("About");
            _navigationService.NavigateAsync("About");
        }

        /// <summary>
        /// Fills the five fields from ChiediDati, or blanks them when it returns null. It then
        /// rebuilds the options from two flags read for App.ID_Barbiere.
        /// </summary>
        private async Task LeggiDati()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | LeggiDati");

            var risultato = await ChiediDati();

            if (risultato != null)
            {
                Destinatario = risultato.Destinatario;
                DestinatarioIndirizzo = risultato.DestinatarioIndirizzo;
                DestinatarioComune = risultato.DestinatarioComune;
                DestinatarioCAP = risultato.DestinatarioCAP;
                DestinatarioProvincia = risultato.DestinatarioProvincia;

                _datiInEntrata = risultato;
            }

            else
            {
                Destinatario = "";
                DestinatarioIndirizzo = "";
                DestinatarioComune = "";
                DestinatarioCAP = "";
                DestinatarioProvincia = "";
            }

            var paypal =
                await LeggiInformazioniMancanti.LeggiPayPalBarbiere(App.ID_Barbiere);
            var ritiroinnegozio =
                await LeggiInformazioniMancanti.LeggiRitiroInNegozioBarbiere(App.ID_Barbiere);

            // The list is cleared again here because the flag reads are awaited, so items added
            // meanwhile must not double up.
            ListaPagamentoMerce.Clear();

            // Electronic payment is added before store pickup, so when both flags are true the
            // electronic option becomes the default.
            if (paypal)
            {
                ListaPagamentoMerce.Add(new Ordinamento
                {
                    descrizione = AppResources.PagamentoElettronico,
                    ColoreSfera = Color.Transparent,
                    ColorePeriodo = Color.White, IsActive = false,
                    Opacity = 0.5f
                });
            }

            if (ritiroinnegozio)
            {
                ListaPagamentoMerce.Add(new Ordinamento
                {
                    descrizione = AppResources.RitiroInNegozio,
                    ColoreSfera = Color.Transparent,
                    ColorePeriodo = Color.White, IsActive = false,
                    Opacity = 0.5f
                });
            }

            // When neither flag is true the list stays empty and the previous selection is left
            // unchanged.
            if (ListaPagamentoMerce.Count > 0)
            {
                PagamentoMerceSelezionato = ListaPagamentoMerce[0];
                SceltaPagamentoMerceSelezionato(PagamentoMerceSelezionato);
            }
        }

        /// <summary>
        /// Offline, any cached entry is returned even if it has expired. Online, the cache is used
        /// only while it has not expired. In every other case, including offline with no cache
        /// entry, the server is queried.
        /// </summary>
        private async Task<ClienteFatturazione> ChiediDati()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | ChiediDati");

            var idmemoria = "DatiDestinatario|" + App.ID_Cliente.ToString();

            var dati = new ClienteFatturazione();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(idmemoria))
                {
                    return Barrel.Current.Get<ClienteFatturazione>(idmemoria);
                }
            }
            else
            {
                if (!Barrel.Current.IsExpired(idmemoria))
                {
                    if (Barrel.Current.Exists(idmemoria))
                    {
                        return Barrel.Current.Get<ClienteFatturazione>(idmemoria);
                    }
                }
            }

            //POLLY
            //retry exponential backoff
            AsyncPolicy retryPolicyExponentialBackoff = Policy
                .Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

            // ExecuteAndCaptureAsync does not rethrow. If every attempt fails, Result is null,
            // which is not cached and is passed up to LeggiDati.
            dati = (await retryPolicyExponentialBackoff.ExecuteAndCaptureAsync(async () => { return await ChiediDati2(); })).Result;
            IsWaiting = false;

            // A successful result stays valid in the Barrel for 30 days, keyed by App.ID_Cliente.
            if (dati != null)
                Barrel.Current.Add(idmemoria, dati, TimeSpan.FromDays(30));
            return dati;
        }

        /// <summary>
        /// Posts {"id": App.ID_Cliente} and deserializes the reply into ClienteFatturazione.
        /// </summary>
        private async Task<ClienteFatturazione> ChiediDati2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | ChiediDati2");

            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    const string urlcomplessa =
                        "https://functions.example/api/LeggiDatiFatturazioneCliente";
                    client.DefaultRequestHeaders.Add("x-functions-key",
                        "<functions-key>");
                    var valori = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"id", App.ID_Cliente.ToString()}
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8,
                        "application/json");
                    risultato = await (await client.PostAsync(Settings.Indirizzo(string.Format(urlcomplessa)), content))
                        .Content
                        .ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ProfiloDestinatario | ChiediDati2 | KO");
                return null;
            }

            return JsonConvert.DeserializeObject<ClienteFatturazione>(risultato);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// The order's rows decide the mode. With at least one row, the Conferma button text is set
        /// and DoSave takes the validate-and-advance path.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (App.nuovoOrdine.ElencoRighe != null &&
                App.nuovoOrdine.ElencoRighe.Count > 0)
            {
                IsVisibleConferma = true;
                SaveButtonText = AppResources.Conferma;
            }

            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }

            // LeggiDati is started without awaiting, so IsWaiting is cleared right away.
            // ChiediDati and ChiediDati2 set it again while their requests run.
            LeggiDati();
            IsWaiting = false;
        }

        /// <summary>
        /// Calls the platform ILoaderInterface through DependencyService. The loader text passed is
        /// the fixed string, not the title argument.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
