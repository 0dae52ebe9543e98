/*
 * Loads the rows of one document for a detail page and shows them. On arrival the page receives a
 * header id and a date. CreateList then calls LeggiRigaDocumento, which runs LeggiRigaDocumento2
 * under a retry policy. LeggiRigaDocumento2 posts the id as JSON and deserializes the reply into
 * RigaDocumento items. Network, HTTP and timeout errors go back to the policy to be retried, while
 * any other error is handled inside the call with an alert and a null result. CreateList shows a
 * non-empty result through ListaDaVisualizzare and otherwise sets ListaVuota.
 */
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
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

namespace Evdevio.ViewModels
{
    public class DettaglioDocumentoViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private string _cliente;
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        private string id_documentotestata;
        private bool _listaVuota;
        public bool ListaVuota
        {
            get => _listaVuota;
            set => SetProperty(ref _listaVuota, value);
        }
        private bool _isWaiting;
        private string _data;

        /// <summary>
        /// Holds the last fetched rows; when they are shown, ListaDaVisualizzare refers to this
        /// same instance.
        /// </summary>
        private ObservableCollection<RigaDocumento> ListaDaVisualizzareCompleta = new ObservableCollection<RigaDocumento>();
        private ObservableCollection<RigaDocumento> _listadavisualizzare;
        public ObservableCollection<RigaDocumento> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }
        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }
        public string Cliente
        {
            get => _cliente;
            set => SetProperty(ref _cliente, value);
        }
        public string Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public DettaglioDocumentoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void Refresh()
        {
            Analytics.TrackEvent("DettaglioDocumento | Refresh", null);
            CreateList();
        }

        /// <summary>
        /// An empty or null result only sets ListaVuota, so ListaDaVisualizzare keeps whatever rows
        /// it already had.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("GestioneDocumenti | CreateList", null);
            ListaDaVisualizzareCompleta = await LeggiRigaDocumento();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    ListaDaVisualizzare = ListaDaVisualizzareCompleta;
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

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// The caller must pass "id_documentotestata", stored through ToString, and "data" as a
        /// DateTime; any other type for "data" makes the cast throw.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            id_documentotestata = (parameters["id_documentotestata"]).ToString();
            DateTime t = (DateTime)parameters["data"];
            // The date is shown in the device culture's short date format.
            Data = t.ToShortDateString();
            CreateList();
        }

        private async Task<ObservableCollection<Models.RigaDocumento>> LeggiRigaDocumento()
        {
            Analytics.TrackEvent("DettaglioDocumento | LeggiRigaDocumento", null);
            var DatiDaVisualizzare = new ObservableCollection<Models.RigaDocumento>();

            // definisco la policy
            var policy = Policy
                  .Handle<System.Net.WebException>()
                  .Or<System.Net.Http.HttpRequestException>()
                  .Or<TimeoutException>()
                  .WaitAndRetryAsync(5, pow => TimeSpan.FromSeconds(Math.Pow(2, pow)));

            // faccio un controllo di sicurezza esterno
            var esito = await policy.ExecuteAndCaptureAsync(async () =>
            {
                // chiamo la funzione e l'array torna all'assegnamento
                return await LeggiRigaDocumento2();
            });
            // This reset is needed because a transient exception leaves LeggiRigaDocumento2 before
            // it clears IsWaiting.
            IsWaiting = false;
            // A null returned after a non-transient error counts as a success here, so the user
            // sees only the alert from LeggiRigaDocumento2.
            if (esito.Outcome == OutcomeType.Failure)
            {
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert("Documenti", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
            }
            return esito.Result;
        }
        private async Task<ObservableCollection<Models.RigaDocumento>> LeggiRigaDocumento2()
        {
            Analytics.TrackEvent("DettaglioDocumento | LeggiRigaDocumento2", null);
            // This is set again on every retry attempt, so the busy state stays on through the
            // retries.
            IsWaiting = true;
            Exception error = null;
            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    string posturi = "https://app-functions.example/api/LeggiRigheDocumento";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_LEGGI_RIGHE_DOCUMENTO_FUNCTION_KEY");

                    var parametri = new Dictionary<string, string>();
                    parametri.Add("id", id_documentotestata);

                    var content = new StringContent(JsonConvert.SerializeObject(parametri), Encoding.UTF8, "application/json");
                    // The endpoint is passed through Helpers.Settings.Indirizzo before posting,
                    // and the body is read whatever the HTTP status code.
                    risultato = await (await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(posturi)), content)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestioneDocumenti | LeggiDocumenti2 | KO", null);
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert("Documenti", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
                return null;
            }

            // The body is expected to be a JSON array of rows. A body of JSON null gives null,
            // which CreateList shows as an empty list.
            return (JsonConvert.DeserializeObject<ObservableCollection<Models.RigaDocumento>>(risultato));
        }
    }
}
