/*
 * Shows the current client's documents from the past year and lets the user open one, add a new
 * one or refresh the list. Initialize and Refresh both go through CreateList, which calls
 * LeggiDocumenti; that method wraps the HTTP POST in LeggiDocumenti2 with a Polly retry policy.
 * The result fills ListaDaVisualizzare, and ListaVuota is derived from it. IsWaiting is shared by
 * both read methods: LeggiDocumenti2 raises it before each attempt, and both methods lower it
 * afterwards.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class GestioneDocumentiViewModel : BindableBase, IInitialize
    {

        #region "Commands"
        INavigationService _navigationService;
        /// <summary>
        /// Each read of this property builds a new command, whereas SelectItemCommand builds its
        /// command once and keeps it in _selItemCommand.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);

        public DelegateCommand AddCommand => new DelegateCommand(DoAdd);
        DelegateCommand<DocumentoPerElenco> _selItemCommand;
        public DelegateCommand<DocumentoPerElenco> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<DocumentoPerElenco>(SceltaEffettuata));


        #endregion

        #region "Properties"
        bool _listaVuota;
        public bool ListaVuota
        {
            get => _listaVuota;
            set { SetProperty(ref _listaVuota, value); }
        }
        bool _iswaiting;
        public bool IsWaiting { get => _iswaiting; set { SetProperty(ref _iswaiting, value); } }
        ObservableCollection<DocumentoPerElenco> _listadavisualizzare;
        public ObservableCollection<DocumentoPerElenco> ListaDaVisualizzare { get => _listadavisualizzare; set { SetProperty(ref _listadavisualizzare, value); } }
        #endregion

        public GestioneDocumentiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        #region "Metodi"

        private void GoBack()
        {
            _navigationService.NavigateAsync("/MainPage");
        }

        private void Refresh()
        {
            Analytics.TrackEvent("GestioneDocumenti | Refresh");
            // The key is built per client, so emptying it leaves other clients' cache entries
            // untouched.
            var key = "ListaDocumenti|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(key);
            CreateList();
        }

        public async void DoAdd()
        {
            Analytics.TrackEvent("GestioneDocumenti | DoAdd");
            // The e-commerce check for the barber decides between navigating to the article list
            // and showing an explanatory alert.
            bool isEcommAttivo = await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere);
            if (isEcommAttivo)
            {
                NavigationParameters parameters = new NavigationParameters
                {
                    { "id_barbiere", App.ID_Barbiere },
                    {"nomebarbiere",Helpers.Settings.NomeBarbiere},
                    { "id_cliente",App.ID_Cliente },
                     { "DaMenu", true}
                };

                await _navigationService.NavigateAsync("ListinoArticoli", parameters);
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ECommerce, AppResources.ECommerceMsg, AppResources.AlertOK);
            }
        }

        private void SceltaEffettuata(DocumentoPerElenco paramData)
        {

            NavigationParameters parameters = new NavigationParameters
            {
                { "id_documentotestata", paramData.ID },
                { "data", paramData.Data }
            };

            _navigationService.NavigateAsync("DettaglioDocumento", parameters);
        }


        public async Task CreateList()
        {
            Analytics.TrackEvent("GestioneDocumenti | CreateList");
            ListaDaVisualizzare = await LeggiDocumenti();

            // A null list means both read methods have already shown an error alert, so only the
            // empty flag is set here.
            if (ListaDaVisualizzare != null)
            {


                if (ListaDaVisualizzare.Count > 0)
                {
                    ListaVuota = false;
                }
                else
                {
                    ListaVuota = true;

                }
            }
            else
            {
                ListaVuota = true;
            }


        }

        async Task<ObservableCollection<DocumentoPerElenco>> LeggiDocumenti()
        {
            Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti");

            // Only WebException, HttpRequestException and TimeoutException trigger retries: five
            // extra attempts, waiting 2^n seconds, so 2, 4, 8, 16 and 32 seconds.
            // ExecuteAndCapture keeps the last exception in the outcome instead of rethrowing it.
            var esito = await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync((async () => await LeggiDocumenti2()));
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure)
            {
                Vibration.Vibrate();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Documenti", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
            }
            // On Failure, Result holds the default value, null, which CreateList treats as an
            // empty list.
            return esito.Result;
        }

        async Task<ObservableCollection<DocumentoPerElenco>> LeggiDocumenti2()
        {
            Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2");
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {

                using (HttpClient client = new HttpClient())
                {
                    string sURL = "https://functions.example/api/ListaDocumenti";

                    var key = "<FUNCTIONS_KEY>";
                    client.DefaultRequestHeaders.Add("x-functions-key", key);

                    // The range runs from one year ago today to tomorrow, with each date split
                    // into separate day, month and year strings. Because AddDays(1) can cross a
                    // month or year boundary, the end fields may fall in the next month or year.
                    var data = new Dictionary<string, string>
                    {
                        { "id_cliente",App.ID_Cliente.ToString()},
                        {"id_tipodocumento","28"},
                        {"iniziogiorno",DateTime.Now.AddYears(-1).Day.ToString()},
                        {"iniziomese", DateTime.Now.AddYears(-1).Month.ToString()},
                        {"inizioanno", DateTime.Now.AddYears(-1).Year.ToString()},
                        { "finegiorno",DateTime.Now.AddDays(1).Day.ToString()},
                        {"finemese", DateTime.Now.AddDays(1).Month.ToString()},
                        {"fineanno", DateTime.Now.AddDays(1).Year.ToString()}
                    };

                    var content = new StringContent(
                        JsonConvert.SerializeObject(data),
                        Encoding.UTF8,
                        "application/json");

                    // The constant URL is passed through Settings.Indirizzo before the request is
                    // sent.
                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(sURL)), content);


                    // The body is read whatever the HTTP status code, so an error response reaches
                    // the deserializer as text.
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
                Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2 | KO");
                Vibration.Vibrate();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Documenti", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
                return null;
            }

            // An empty response body gives null here, which CreateList then shows as an empty
            // list.
            return JsonConvert.DeserializeObject<ObservableCollection<DocumentoPerElenco>>(risultato);

        }



        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// CreateList is not awaited, so IsWaiting is set to false before the download completes.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            CreateList();
            IsWaiting = false;
        }

        #endregion
    }
}
