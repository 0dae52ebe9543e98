/*
 * Sends the current order by email through a remote HTTP function when the page initializes, and
 * exposes the outcome as EmailSent for binding. InitializeAsync calls InviaEmailOrdine, which
 * wraps InviaEmailOrdine2 in a Polly retry policy. The inner method posts App.nuovoOrdine and
 * returns the response body, and only a body equal to "OK" counts as success. The loader overlay
 * is hidden once the send finishes, and CloseCommand navigates to MainPage as the root of a new
 * navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Evdevio.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class FineOrdineViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        INavigationService _navigationService;
        #region "Commands"
        /// <summary>
        /// Expression-bodied, so each read of CloseCommand creates a new DelegateCommand instance.
        /// </summary>
        public DelegateCommand CloseCommand => new DelegateCommand(DoClose);
        #endregion

        #region "Properties"
        bool _emailSent;
        public bool EmailSent
        {
            get => _emailSent;
            set { SetProperty(ref _emailSent, value); }
        }
        #endregion
        #region "Costruttore"
        public FineOrdineViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;


        }
        #endregion
        #region "Metodi"
        void DoClose()
        {
            _navigationService.NavigateAsync($"/MainPage");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Hide runs after the send completes, whether or not it succeeded; any result other than
        /// exactly "OK", including the empty string returned on failure, leaves EmailSent false.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            string risultato = await InviaEmailOrdine();
            Hide();
            if (risultato == "OK")
            {
                EmailSent = true;
            }
                
            else
                EmailSent = false;        


        }

        async Task<string> InviaEmailOrdine()
        {
            Analytics.TrackEvent("InviaEmailOrdine");
            // Retries up to five times on the three network exception types, waiting 2^attempt
            // seconds each time: 2, 4, 8, 16 and 32, which is about 62 seconds of waiting at most.
            // ExecuteAndCaptureAsync keeps the final exception in the outcome instead of throwing
            // it, so esito.Result is null in that case and becomes "".
            var esito = await Policy.Handle<System.Net.WebException>().Or<HttpRequestException>().Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync((async () => await InviaEmailOrdine2()));
            return esito.Result ?? "";

        }

        async Task<string> InviaEmailOrdine2()
        {

            Analytics.TrackEvent("InviaEmailOrdine2");
            string risultato = "";
            Exception error = null;
            // Network, HTTP and timeout exceptions pass through the catch filter below so that
            // they reach the retry policy; any other exception is recorded and turned into an
            // empty result without a retry.
            try
            {

                using (HttpClient client = new HttpClient())
                {
                    string sURL = "https://functions.example/api/InvioEmailOrdine";

                    var key = "<FUNCTIONS_KEY>";

                    client.DefaultRequestHeaders.Add("x-functions-key", key);

                    // The order is serialized to JSON first and stored as a string value, so the
                    // posted body is a JSON object whose nuovoordine field holds the order as an
                    // escaped JSON string.
                    var data = new Dictionary<string, string>
                    {
                        { "nuovoordine", JsonConvert.SerializeObject(App.nuovoOrdine) }
                    };

                    var content = new StringContent(
                        JsonConvert.SerializeObject(data),
                        Encoding.UTF8,
                        "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(sURL)), content);


                    // The status code is not inspected; this body text is what InitializeAsync
                    // compares with "OK".
                    risultato = await response.Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;

            }
            if (error != null)
            {
                Analytics.TrackEvent("LeggiSocialB2 | KO");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }

        /// <summary>
        /// Show and Hide forward to the platform ILoaderInterface implementation that is registered
        /// with DependencyService.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
        #endregion
    }
}
