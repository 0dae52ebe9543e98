/*
 * A popup view model that lets a client ask to be notified by SMS if a chosen time band frees up.
 * Prism's Initialize receives the list of bands, the service being booked and the client ID.
 * Picking a chip runs Chips, which posts a JSON request through a Polly retry wrapper and shows an
 * alert. It then returns to the main page. The back command instead returns to the previous page
 * with an empty "FasciaSeSiLibera" parameter.
 */
using Evdevio.Models;
using Evdevio.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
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

namespace Evdevio.ViewModels
{
    public class PopUpSeSiLiberaViewModel : BindableBase, IInitialize
    {
        /// <summary>
        /// Bands shown as chips; replaced as a whole by Initialize, so SetProperty raises the
        /// change notification for the view.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listadavisualizzare;
        public ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare
        {
            get
            {
                return _listadavisualizzare;
            }
            set
            {
                SetProperty(ref _listadavisualizzare, value);
            }
        }
        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        INavigationService _navigationService { get; }
        private Prestazione _prestazioneDaPrenotazione;
        private int _ID_ClienteCheStaPrenotando;
        private bool _iswaiting;
        public DelegateCommand NavigateBackCommand { get; }
        /// <summary>
        /// Created lazily on first access and then reused, so the binding always gets the same
        /// command instance.
        /// </summary>
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        public PopUpSeSiLiberaViewModel(INavigationService navigationService)
        {

            _navigationService = navigationService;
            NavigateBackCommand = new DelegateCommand(OnNavigateBackCommandExecuted);
        }


        /// <summary>
        /// SeSiLibera is started without being awaited, so the command returns at once while the
        /// request, alerts and navigation continue in the background.
        /// </summary>
        public void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PopUpSeSiLibera | Chips");
            SeSiLibera(paramData);
        }
        private async Task SeSiLibera(FasciaConNPostazioni FasciaRichiesta)
        {
            Analytics.TrackEvent("PopUpSeSiLibera | SeSiLibera");
            string esito = "";
            try
            {
                // esito stays "" if this throws, so after the failure alert the success alert is
                // skipped.
                esito = await ScriviSeSiLibera(FasciaRichiesta);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Se si libera...", "Non è stato possibile registrare la richiesta. Riprova più tardi.", "OK");
            }
            // An empty string covers both a non-success HTTP status and an empty response body,
            // and neither shows any alert; navigation still happens.
            if (esito != "")
            {
                await Application.Current.MainPage.DisplayAlert("Se si libera...", "Sarai avvisato con un SMS nel caso in cui si liberasse l'orario da te scelto.", "OK");
            }
            await _navigationService.NavigateAsync("/MainPage");
        }
        private async Task<string> ScriviSeSiLibera(FasciaConNPostazioni FasciaRichiesta)
        {
            Analytics.TrackEvent("PopUpSeSiLibera | ScriviSeSiLibera");
            // Only network, HTTP and timeout exceptions are retried, up to 5 extra attempts
            // waiting 2^attempt seconds: 2, 4, 8, 16 and 32, so about 62 seconds of waiting before
            // the last error reaches SeSiLibera. Other exception types fail on the first attempt.
            return await Policy
                .Handle<System.Net.WebException>()
                .Or<System.Net.Http.HttpRequestException>()
                .Or<System.TimeoutException>()
                .WaitAndRetryAsync(
                    retryCount: 5,
                    sleepDurationProvider: retryAttempt =>
                          TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                ).ExecuteAsync(async () => await ScriviSeSiLibera2(FasciaRichiesta));
        }

        private async Task<string> ScriviSeSiLibera2(FasciaConNPostazioni FasciaRichiesta)
        {
            Analytics.TrackEvent("PopUpSeSiLibera | ScriviSeSiLibera2");
            // Set per attempt, so across retries the indicator turns off during each back-off
            // wait.
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = $"https://functions.example/api/ScriviDisponibilitaRichieste";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var FastListObject = new Dictionary<string, string>();
                    FastListObject.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    FastListObject.Add("id_prestazione", _prestazioneDaPrenotazione.ID.ToString());
                    StringBuilder sb = new StringBuilder();
                    // The availability IDs are joined with "|": [12, 15, 18] gives "12|15|18|",
                    // and the next step trims the trailing separator to "12|15|18".
                    foreach (int numero in FasciaRichiesta.ID_Disponibilita)
                    {
                        sb.Append(numero.ToString() + "|");
                    }
                    // With an empty ID_Disponibilita the builder is empty and Remove(-1, 1)
                    // throws. Polly does not retry that exception type, so the failure alert is
                    // shown.
                    sb.Remove(sb.Length - 1, 1);
                    FastListObject.Add("id_disponibilita", sb.ToString());
                    var data = new StringContent(JsonConvert.SerializeObject(FastListObject), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo($"{url}"), data);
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
                Analytics.TrackEvent("PopUpSeSiLibera | ScriviSeSiLibera | KO");
                // Rethrows the original exception with its stack trace, so Polly can match it by
                // type to decide whether to retry.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return risultato;
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Each key is optional; a missing key leaves the field at its previous value, null or
            // 0 on a fresh instance.
            if (parameters.ContainsKey("elenco"))
            {
                ListaDaVisualizzare = (ObservableCollection<FasciaConNPostazioni>)parameters["elenco"];
            }
            if (parameters.ContainsKey("Prestazione"))
            {
                _prestazioneDaPrenotazione = (Prestazione)parameters["Prestazione"];
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
        }
        private void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpSeSiLibera | Annullata");
            NavigationParameters n = new NavigationParameters();
            // A null value under this key tells the previous page that no band was chosen.
            n.Add("FasciaSeSiLibera", null);
            _navigationService.GoBackAsync(n);
        }

    }
}
