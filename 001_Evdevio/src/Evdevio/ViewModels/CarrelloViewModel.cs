/*
 * Runs a shopping-cart screen. On initialization it takes the cart rows from
 * App.ListaRigheCarrello and runs two tasks at the same time: one loads the seller's e-commerce
 * settings and the other asks a remote function which articles are still available. When both
 * finish it hides the loader and recalculates the totals. Confirmed quantity edits and deletions
 * also recalculate through Ordini.CalcolaTotaleOrdine, and the bound totals are read back from
 * App.nuovoOrdine. Confirming hands the rows to App.nuovoOrdine and moves on to "ProfiloFE", while
 * going back tells the previous page either to reset its cart image or how many rows are left.
 */
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Resources;
using Evdevio.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.LocalNotifications.Abstractions;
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
    /// <summary>
    /// Because it implements IInitializeAsync, Prism calls InitializeAsync with the navigation
    /// parameters. As an ILoaderInterface it forwards Show and Hide to the platform loader.
    /// </summary>
    public class CarrelloViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        private INavigationService _navigationService;
        private string _nomebarbiere;
        private bool _resetImgCarrello;
        private bool _iswaiting;
        private bool _isEmptyList;
        private int _nRigheCarrello;
        /// <summary>
        /// Filled from the "id_cliente" navigation parameter when that key is present.
        /// </summary>
        private int _id_cliente;
        /// <summary>
        /// These three totals copy the values left in App.nuovoOrdine after each call to
        /// CalcolaTotaleOrdine.
        /// </summary>
        private decimal _totaleDocumento;
        private decimal _speseTrasporto;
        private decimal _totaleArticoli;

        private ObservableCollection<Models.RigaCarrello> _listadavisualizzare;

        public DelegateCommand ConfermaCommand => new DelegateCommand(GoNext);

        private DelegateCommand<Models.RigaCarrello> _selRowCommand2;
        public DelegateCommand<Models.RigaCarrello> DeleteRowCommand
        {
            // The command is created on first access and then cached, so the binding always gets
            // the same instance.
            get { return _selRowCommand2 ?? (_selRowCommand2 = new DelegateCommand<Models.RigaCarrello>(DoDeleteRow)); }
        }
        private DelegateCommand<Models.RigaCarrello> _selRowCommand;
        public DelegateCommand<Models.RigaCarrello> SelectRowCommand
        {
            // SelectRowCommand and SelectItemCommand both call SceltaEffettuata, so either tap
            // path opens the same quantity prompt.
            get { return _selRowCommand ?? (_selRowCommand = new DelegateCommand<Models.RigaCarrello>(SceltaEffettuata)); }
        }
        /// <summary>
        /// Starts as an empty instance so a calculation has settings before
        /// LeggiDatiEcommerceBarbiere finishes. It is then replaced by that call's result, which
        /// may be null.
        /// </summary>
        private Models.BarbiereImpostazioni _impostazioniBarbiere = new Models.BarbiereImpostazioni();

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private DelegateCommand<Models.RigaCarrello> _selItemCommand;
        public DelegateCommand<Models.RigaCarrello> SelectItemCommand
        {
            get { return _selItemCommand ?? (_selItemCommand = new DelegateCommand<Models.RigaCarrello>(SceltaEffettuata)); }
        }

        public decimal SpeseTrasporto
        {
            get => _speseTrasporto;
            set => SetProperty(ref _speseTrasporto, value);
        }
        public decimal TotaleArticoli
        {
            get => _totaleArticoli;
            set => SetProperty(ref _totaleArticoli, value);
        }
        public decimal TotaleDocumento
        {
            get => _totaleDocumento;
            set => SetProperty(ref _totaleDocumento, value);
        }
        public int NRigheCarrello
        {
            get => _nRigheCarrello;
            set => SetProperty(ref _nRigheCarrello, value);
        }
        public bool IsEmptyList
        {
            get => _isEmptyList;
            set => SetProperty(ref _isEmptyList, value);
        }
        public string NomeBarbiere
        {
            get => _nomebarbiere;
            set => SetProperty(ref _nomebarbiere, value);
        }
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        public ObservableCollection<Models.RigaCarrello> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }

        public bool ResetImgCarrello
        {
            get => _resetImgCarrello;
            set => SetProperty(ref _resetImgCarrello, value);
        }

        public CarrelloViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            TotaleDocumento = 0;
            TotaleArticoli = 0;
            SpeseTrasporto = 0;
        }

        private async void GoNext()
        {
            // One row that is available and has a positive quantity is enough to go on. If
            // availability checking marked every row unavailable and set its quantity to zero, the
            // device vibrates and the page stays where it is.
            var RigheOrdine = ListaDaVisualizzare.FirstOrDefault(j => j.Disponibile == true && j.Quantita > 0);
            if (RigheOrdine == null)
            {
                Vibration.Vibrate();
            }
            else
            {
                // The whole collection is passed to the order, including unavailable and
                // zero-quantity rows.
                App.nuovoOrdine.ElencoRighe = ListaDaVisualizzare;
                App.nuovoOrdine.id_barbiere = App.ID_Barbiere;
                await _navigationService.NavigateAsync("ProfiloFE");
            }
        }

        private void GoBack()
        {
            // An empty cart sends ResetImgCarrello = true. Otherwise the remaining row count is
            // sent as "ListaDaVisualizzareCount".
            if (ListaDaVisualizzare.Count == 0)
            {
                var navigationParams = new NavigationParameters
                {
                    {"ResetImgCarrello", true}
                };
                _navigationService.GoBackAsync(navigationParams);
            }
            else
            {
                var navigationParams = new NavigationParameters
                {
                    {"ListaDaVisualizzareCount", ListaDaVisualizzare.Count}
                };
                _navigationService.GoBackAsync(navigationParams);
            }
        }

        private async void DoDeleteRow(Models.RigaCarrello paramData)
        {
            Analytics.TrackEvent("Carrello | DoDeleteRow", null);
            var answer = await App.Current.MainPage.DisplayAlert(
                                        Resources.AppResources.CancellaRiga,
                                        Resources.AppResources.CancellaRigaMsg,
                                        Resources.AppResources.Si,
                                        Resources.AppResources.No
                                        );
            // The row is removed and the totals recalculated only when the user picks the "Si"
            // button.
            if (answer)
            {
                ListaDaVisualizzare.Remove(paramData);
                CalcolaTotaleOrdine();
            }
        }

        private async Task CalcolaTotaleOrdine()
        {
            // Once the shared calculation finishes, the totals are read from App.nuovoOrdine, so
            // they show whatever that call stored there.
            await Ordini.CalcolaTotaleOrdine(ListaDaVisualizzare, _impostazioniBarbiere);
            SpeseTrasporto = App.nuovoOrdine.SpeseTrasporto;
            TotaleArticoli = App.nuovoOrdine.TotaleArticoli;
            TotaleDocumento = App.nuovoOrdine.TotaleDocumento;
        }

        private async void SceltaEffettuata(Models.RigaCarrello paramData)
        {
            Analytics.TrackEvent("Carrello | SceltaEffettuata", null);
            // Rows marked unavailable cannot be edited. The device vibrates and an alert explains
            // why.
            if (paramData.Disponibile == true)
            {
                // A numeric prompt pre-filled with the current quantity, limited to three
                // characters, so typed values run from 0 to 999.
                var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    InputType = InputType.Number,
                    MaxLength = 3,
                    CancelText = AppResources.Annulla,
                    IsCancellable = true,
                    OkText = AppResources.Modifica,
                    Text = paramData.Quantita.ToString(),
                    Title = AppResources.CambiaQuantita
                });

                // Cancelling, or confirming blank text, leaves the row and the totals as they
                // were.
                if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                {
                    // The TryParse result is ignored, so text that does not parse leaves i at 0
                    // and removes the row, just as typing 0 does. For example, "4" on a row priced
                    // 12.50 sets Quantita to 4 and Importo to 50.00.
                    int.TryParse(result.Text, out int i);
                    if (i == 0)
                        ListaDaVisualizzare.Remove(paramData);
                    else
                    {
                        paramData.Quantita = i;
                        paramData.Importo = paramData.Prezzo * paramData.Quantita;
                    }
                    CalcolaTotaleOrdine();
                }
            }
            else
            {
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert(AppResources.Carrello, AppResources.CarrelloArticoliNonDisponibili, AppResources.AlertOK);
            }
        }

        public async Task LeggiDatiEcommerceBarbiere()
        {
            Analytics.TrackEvent("Carrello | LeggiDatiEcommerceBarbiere", null);
            // A null result brings up an alert, and _impostazioniBarbiere stays null for the later
            // total calculation.
            _impostazioniBarbiere = await LeggiInformazioniMancanti.LeggiDatiEcommerceBarbiere1();
            if (_impostazioniBarbiere == null)
            {
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert(AppResources.Carrello, AppResources.CarrelloDatiVenditoreNo, AppResources.AlertOK);
            }
        }

        public async Task VerificaDisponibilitaArticoli()
        {
            Analytics.TrackEvent("Carrello | VerificaDisponibilitaArticoli", null);
            //prima setto a false tutto l'array per controllare quelli non disponibili
            var myList = ListaDaVisualizzare.Select(c =>
            {
                c.Disponibile = false;
                return c;
            }).ToList();

            // A null result (failed call or unreadable reply) and an empty list show the same
            // alert, and every row stays marked unavailable.
            var risultato = await LeggiDisponibilitaArticoli1();
            if (risultato != null)
            {
                //passo l'array restituito dal serverless con gli articoli e controllo quelli che sono ancora disponibili
                if (risultato.Count > 0)
                {
                    foreach (var item in risultato)
                    {
                        //aggiorno l'array
                        var row = ListaDaVisualizzare.FirstOrDefault(j => j.ID_Articolo == item.ID);
                        if (row != null)
                        {
                            row.Disponibile = item.Disponibile;
                            // Setting quantity and amount to zero makes rows reported unavailable
                            // add nothing to the totals.
                            if (row.Disponibile == false)
                            {
                                row.Quantita = 0;
                                row.Importo = 0;
                            }
                        }
                    }
                }
                else
                {
                    Vibration.Vibrate();
                    await App.Current.MainPage.DisplayAlert(AppResources.Carrello, AppResources.CarrelloEsistenzaArticoli, AppResources.AlertOK);
                }
            }
            else
            {
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert(AppResources.Carrello, AppResources.CarrelloEsistenzaArticoli, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Wraps LeggiDisponibilitaArticoli2 in a Polly policy. A WebException,
        /// HttpRequestException or TimeoutException is retried up to 5 times, waiting 2, 4, 8, 16
        /// and 32 seconds (2^attempt). ExecuteAndCaptureAsync does not throw, so when every attempt
        /// fails, Result is null.
        /// </summary>
        private async Task<List<Models.ArticoloVerificato>> LeggiDisponibilitaArticoli1()
        {
            Analytics.TrackEvent("Carrello | LeggiDisponibilitaArticoli1", null);
            var DatiDaVisualizzare = new List<Models.ArticoloVerificato>();

            // definisco la policy
            var policy = Policy
                  .Handle<System.Net.WebException>()
                  .Or<System.Net.Http.HttpRequestException>()
                  .Or<TimeoutException>()
                  .WaitAndRetryAsync(5, pow => TimeSpan.FromSeconds(Math.Pow(2, pow)));

            // faccio un controllo di sicurezza esterno
            return (await policy.ExecuteAndCaptureAsync(async () =>
            {
                // chiamo la funzione e l'array torna all'assegnamento
                return await LeggiDisponibilitaArticoli2();
            })).Result;
        }
        private async Task<List<Models.ArticoloVerificato>> LeggiDisponibilitaArticoli2()
        {
            // Set for each attempt and cleared in the finally block, even when a network exception
            // goes up to the retry policy.
            IsWaiting = true;

            Exception error = null;
            string risultato = "";
            // Article IDs are joined with "|", so rows 3, 7 and 12 give "3|7|12". An empty cart
            // gives an empty string.
            string mypars = string.Join("|", (ListaDaVisualizzare.Select(x => x.ID_Articolo).ToArray()));
            try
            {
                using (var client = new HttpClient())
                {
                    string posturi = "https://app-functions.example/api/DisponibilitaArticoli";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_DISPONIBILITA_ARTICOLI_FUNCTION_KEY");
                    // The request body is a JSON object with the fields id_barbiere and
                    // listaarticoli.
                    var parametri = new Dictionary<string, string>();
                    parametri.Add("id_barbiere", App.ID_Barbiere.ToString());
                    parametri.Add("listaarticoli", mypars);

                    var content = new StringContent(JsonConvert.SerializeObject(parametri), Encoding.UTF8, "application/json");
                    // The address goes through Settings.Indirizzo before posting. The body is read
                    // whatever the HTTP status, and a body that is not JSON is handled by the
                    // catch around deserialization.
                    risultato = await (await client.PostAsync(Settings.Indirizzo(string.Format(posturi)), content)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                // The filter lets network and timeout exceptions pass up to the Polly policy so
                // they are retried. Any other exception is stored here and turned into a null
                // result after the finally block.
                error = ex;
            }
            finally
            {
                IsWaiting = false;
            }

            if (error != null)
            {
                Analytics.TrackEvent("Carrello | LeggiDisponibilitaArticoli2 | KO", null);
                Vibration.Vibrate();
                return null;
            }

            try
            {
                // The reply must be a JSON array of ArticoloVerificato. A parse failure returns
                // null, which the caller handles like a failed call.
                return (JsonConvert.DeserializeObject<List<Models.ArticoloVerificato>>(risultato));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // This assigns the same collection instance as App.ListaRigheCarrello, so removing
            // rows here also removes them from the app-wide cart.
            this.ListaDaVisualizzare = App.ListaRigheCarrello;
            if (parameters.ContainsKey("id_cliente"))
            {
                // The direct cast throws if the parameter is not a boxed int.
                _id_cliente = (int)parameters["id_cliente"];
            }
            if (parameters.ContainsKey("nomebarbiere"))
            {
                NomeBarbiere = parameters["nomebarbiere"].ToString();
            }

            // Both tasks start before any await, so the settings load and the availability check
            // overlap. The totals are calculated only after both end, so they use the loaded
            // settings and the updated availability.
            var listaTasks = new List<Task>();
            listaTasks.Add(LeggiDatiEcommerceBarbiere());
            listaTasks.Add(VerificaDisponibilitaArticoli());

            // attendi che tutti loro abbiano finito
            await Task.WhenAll(listaTasks);
            Hide();
            CalcolaTotaleOrdine();
        }

        /// <summary>
        /// Both methods pass the call to the ILoaderInterface implementation that DependencyService
        /// resolves for the platform.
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
