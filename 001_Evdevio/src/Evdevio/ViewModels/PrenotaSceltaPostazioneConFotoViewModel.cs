/*
 * Drives the booking step where the user picks a Postazione, showing a photo for each one that has
 * a stored image. InitializeAsync reads the navigation parameters from the previous page and marks
 * the current entry of the step list as active. It then asks ChiediSAS for a storage connection
 * value and sets each Postazione's Foto according to whether its blob exists. Picking an item in
 * SceltaEffettuata records it in the current step, advances App.NStepPrenotazione and navigates on
 * according to App.OrdinePrenotazione and the periodic flag, while GoBack undoes the step and
 * returns to the earlier page. App.NStepPrenotazione is the index into the step list that both
 * directions depend on.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Evdevio.Models;
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Evdevio.Views;
using Evdevio.Helpers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SkiaSharp;

namespace Evdevio.ViewModels
{
    public class PrenotaSceltaPostazioneConFotoViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        /// <summary>
        /// Replaced by the "Prestazioni" parameter in InitializeAsync and passed on unchanged
        /// whichever way the user navigates.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();

        #region commands for view
        /// <summary>
        /// A new DelegateCommand is built on every read of this property, unlike SelectItemCommand,
        /// which is created once and cached.
        /// </summary>
        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(GoBack);
            }
        }
        #endregion

        /// <summary>
        /// Reverses what InitializeAsync did to the current step: the entry at
        /// App.NStepPrenotazione loses its description, turns white and is dimmed before the index
        /// moves back one place.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            // The decrement happens before the route is chosen, so for an App.OrdinePrenotazione
            // value other than the three tested below the index still moves back although no
            // navigation takes place.
            App.NStepPrenotazione--;


            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            // An empty order and "COCHQUOR" share a route, which here returns to "Prenota";
            // "COQUCHOR" returns to "PrenotaData".
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                _navigationService.NavigateAsync("Prenota", parameters);
            }
            else
            {
                if (App.OrdinePrenotazione == "COQUCHOR")
                {
                    _navigationService.NavigateAsync("PrenotaData", parameters);
                }
            }
        }

        #region CommandMethods
        private DelegateCommand<Postazione> _selItemCommand;
        /// <summary>
        /// Created on first access and reused afterwards; the bound Postazione arrives as the
        /// command parameter.
        /// </summary>
        public DelegateCommand<Postazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Postazione>(SceltaEffettuata));

        private string _Nome_ClienteCheStaPrenotando;
        private string _prestazioneScelta;
        private bool _periodica;

        private bool _sceltaPostazioneConFoto;
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }

        private Prestazione _prestazioneDaPrenotazione;

        /// <summary>
        /// Handles the tap on a Postazione: builds the parameters for the next page, writes the
        /// choice into the current step, advances the step index and navigates according to the
        /// booking order.
        /// </summary>
        public void SceltaEffettuata(Postazione paramData)
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | SceltaEffettuata");

            Postazione P1 = paramData;

            //Da Oggetto di Bind a Nuovo Oggetto
            Postazione item = new Postazione();
            // Only ID, Descrizione and Colore go into the new object; Foto and
            // IsVisibleActivityIndicator are not copied.
            item.ID = P1.ID;
            item.Descrizione = P1.Descrizione;
            item.Colore = P1.Colore;

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", ListaDaVisualizzare);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            // An item with ID 0 or below is sent without a "Postazione" key, so the next page
            // receives the other parameters but no selection.
            if (item.ID > 0)
            {
                parameters.Add("Postazione", item);
            }

            // The step takes the chosen description and is dimmed to 0.5 before the increment
            // moves on; GoBack on the following page relies on this index to undo it.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione++;


            // "TornaA" tells the next page which of the two Postazione pages to return to, based
            // on the SceltaPostazioneConFoto flag received in InitializeAsync.
            if (SceltaPostazioneConFoto)
            {
                parameters.Add("TornaA", "PrenotaSceltaPostazioneConFoto");
            }
            else
            {
                parameters.Add("TornaA", "PrenotaSceltaPostazione");
            }

            // With an empty order or "COCHQUOR" the next page is a date page; with "COQUCHOR" it
            // is a time page. In both cases _periodica picks the periodic variant.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                if (_periodica)
                {
                    _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                }
                else
                {
                    _navigationService.NavigateAsync("PrenotaData", parameters);
                }
            }
            else
            {
                if (App.OrdinePrenotazione == "COQUCHOR")
                {
                    // The loader is shown only on the "COQUCHOR" route, and nothing in this class
                    // hides it afterwards.
                    Show("un attimo...");

                    if (_periodica)
                    {
                        _navigationService.NavigateAsync("PrenotazionePeriodicaOra", parameters);
                    }
                    else
                    {
                        _navigationService.NavigateAsync("PrenotaOra", parameters);
                    }
                }
            }
        }
        #endregion
        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Each known key is read only when present, so a missing key leaves the field at its
        /// previous value; the photo lookup runs after all parameters are read.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("elencoPP"))
            {
                ListaDaVisualizzare = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
                // The current step becomes active with the "PrimaryColor" resource, full opacity
                // and an empty description; that resource must exist and hold a Color for the cast
                // to succeed.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                // A missing client ID starts a return to the previous page, but the method then
                // keeps running with _ID_ClienteCheStaPrenotando left at 0.
                await _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            if (parameters.ContainsKey("Periodica"))
            {
                _periodica = (bool)parameters["Periodica"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // Zero Prestazioni starts GoBackAsync without awaiting it; one sets
                // _prestazioneScelta to its description; two or more, e.g. three entries, set it
                // to "Varie".
                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync();
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    _prestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    _prestazioneScelta = "Varie";
                }
            }
            else
            {
                _navigationService.GoBackAsync();
            }

            // Cleared before the request so that, if ChiediSAS fails or returns too short a reply,
            // App.StorageConnection holds no value left from earlier.
            App.StorageConnection = "";
            await ChiediSAS("R");
            // Needs ListaDaVisualizzare to have arrived through "elencoPP". A Postazione with ID 7
            // is checked against "Postazione-7-Foto.png"; if that blob exists it gets its address
            // and a visible activity indicator, otherwise an empty Foto and no indicator.
            foreach (Postazione P in ListaDaVisualizzare)
            {
                if (AzureStorage.CheckBlob("Postazione-" + P.ID.ToString() + "-Foto.png"))
                {
                    P.Foto = Settings.Indirizzo("https://storage.example/barbershop/Postazione-" + P.ID.ToString() + "-Foto.png");
                    P.IsVisibleActivityIndicator = true;
                }
                else
                {
                    P.Foto = "";
                    P.IsVisibleActivityIndicator = false;
                }
            }

            // Closes the loader once every Postazione has been checked.
            Hide();
        }

        /// <summary>
        /// Requests an access string for the given access type, "R" here, and stores it in
        /// App.StorageConnection; nothing is sent when NetworkCheck.IsInternet() reports no
        /// connection.
        /// </summary>
        private async Task ChiediSAS(string TipoAccesso)
        {
            Analytics.TrackEvent("ProfiloDati | ChiediSAS");

            if (NetworkCheck.IsInternet())
            {
                Exception error = null;

                string risultato = "";

                try
                {
                    //Ottieni Container Storage Connection

                    using (var client = new HttpClient())
                    {

                        var endpoint = "https://functions.example/api/ChiediSAS";

                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");

                        // The request body is the JSON object {"tipo": TipoAccesso}, e.g.
                        // {"tipo":"R"}.
                        var valoriTest = new Dictionary<string, string>
                        {
                            { "tipo", TipoAccesso }
                        };
                        var serializedValoriTest = JsonConvert.SerializeObject(valoriTest);
                        var content = new StringContent(serializedValoriTest, Encoding.UTF8, "application/json");


                        var result = await client.PostAsync(Settings.Indirizzo(string.Format(endpoint)), content);
                        // A non-success status yields an empty string rather than an exception.
                        risultato = result.IsSuccessStatusCode ? await result.Content.ReadAsStringAsync() : "";

                    }

                }
                catch (Exception ex)
                {
                    // The exception is kept only to report it to Analytics; the caller is not told
                    // and App.StorageConnection stays as it was.
                    error = ex;
                }

                if (error != null)
                {
                    Analytics.TrackEvent("ChiediSAS | Errore collegamento");
                }
                else
                {
                    // Replies of two characters or fewer are ignored, e.g. an empty body (0) or
                    // "{}" (2); anything longer replaces App.StorageConnection.
                    if (risultato.Length > 2)
                    {
                        App.StorageConnection = risultato;
                    }
                }

            }
        }

        #region GestionePagina
        /// <summary>
        /// Returns to the previous page and hands back the current Postazione list as "elencoPP".
        /// </summary>
        void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | Esci");

            _navigationService.GoBackAsync(new NavigationParameters { { "elencoPP", ListaDaVisualizzare } });
        }

        /// <summary>
        /// The title argument is ignored and the loader always shows "un attimo..."; Show and Hide
        /// forward to the ILoaderInterface resolved through DependencyService, not to this class.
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
        #region Elementi
        private ObservableCollection<Postazione> _listadavisualizzare;
        /// <summary>
        /// Bound to the page; InitializeAsync fills it from "elencoPP" and the photo loop then
        /// updates its items in place.
        /// </summary>
        public ObservableCollection<Postazione> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Indexed with App.NStepPrenotazione in InitializeAsync, GoBack and SceltaEffettuata, so
        /// it must hold an entry at that index.
        /// </summary>
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }

        #endregion

        
        private int _ID_ClienteCheStaPrenotando;
        private INavigationService _navigationService;
        /// <summary>
        /// Prism supplies the navigation service used for every page change.
        /// </summary>
        public PrenotaSceltaPostazioneConFotoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
