/*
 * Shows the details of one article passed in by navigation and lets the user pick a quantity to
 * add. OnNavigatedTo copies the article into bindable properties, formats the prices and sets the
 * starting quantity from stock; if no article is passed, it navigates back. The minus and plus
 * commands keep the quantity text between 1 and Disponibilita and call ShakeCommandQ when a limit
 * is hit. DoAdd checks the quantity again and returns the article ID and quantity to the previous
 * page.
 */
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class DettaglioArticoloViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;
        private bool _inOfferta;
        /// <summary>
        /// Invoked with null whenever a quantity command hits a limit; nothing in this class
        /// assigns it, so it must be set from outside before DoAdd, DoMinus or DoPlus reaches a
        /// limit.
        /// </summary>
        public ICommand ShakeCommandQ { get; set; }
        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand bound to the matching
        /// method.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand AddCommand => new DelegateCommand(DoAdd);
        public DelegateCommand MinusCommand => new DelegateCommand(DoMinus);
        public DelegateCommand PlusCommand => new DelegateCommand(DoPlus);
        /// <summary>
        /// Starts false; OnNavigatedTo sets it true only when the article has stock.
        /// </summary>
        private bool _isVisibleQuantita = false;
        public bool IsVisibleQuantita
        {
            get => _isVisibleQuantita;
            set => SetProperty(ref _isVisibleQuantita, value);
        }
        private string _descrizione;
        private string _colore;
        private string _prezzoVendita;
        private string _prezzoVenditaInOfferta;
        private string _descrizioneLunga;
        /// <summary>
        /// Held as text for binding; every method that reads it uses int.TryParse, so text that
        /// doesn't parse counts as 0.
        /// </summary>
        private string _quantita;
        private int _id_Articolo;
        /// <summary>
        /// Upper bound for the quantity, copied from the article in OnNavigatedTo.
        /// </summary>
        private int _disponibilita;
        private Models.Articolo SchedaDaVisualizzare;
        private ImageSource _imageSourceArticolo;
        public int Disponibilita
        {
            get => _disponibilita;
            set => SetProperty(ref _disponibilita, value);
        }
        public string Quantita
        {
            get => _quantita;
            set => SetProperty(ref _quantita, value);
        }
        public string DescrizioneLunga
        {
            get => _descrizioneLunga;
            set => SetProperty(ref _descrizioneLunga, value);
        }
        private ObservableCollection<Models.Articolo> ListaDaVisualizzare;
        private ObservableCollection<Models.Articolo> ListaDaVisualizzareCompleta;
        public ImageSource FotoArticolo
        {
            get => _imageSourceArticolo;
            set => SetProperty(ref _imageSourceArticolo, value);
        }
        public string PrezzoVenditaInOfferta
        {
            get => _prezzoVenditaInOfferta;
            set => SetProperty(ref _prezzoVenditaInOfferta, value);
        }
        public bool InOfferta
        {
            get => _inOfferta;
            set => SetProperty(ref _inOfferta, value);
        }

        public string PrezzoVendita
        {
            get => _prezzoVendita;
            set => SetProperty(ref _prezzoVendita, value);
        }
        public string Colore
        {
            get => _colore;
            set => SetProperty(ref _colore, value);
        }
        public string Descrizione
        {
            get => _descrizione;
            set => SetProperty(ref _descrizione, value);
        }

        public DettaglioArticoloViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // White until an article supplies its own colour string.
            Colore = "#FFFFFF";
        }

        /// <summary>
        /// Sends a quantity back only when it lies in 1..Disponibilita; for example, with
        /// Disponibilita 5, text "7" is reset to "5" and the page stays, while "3" returns ID and
        /// 3.
        /// </summary>
        public void DoAdd()
        {
            int.TryParse(Quantita, out int i);
            if (i < 1)
            {
                i = 1;
                ShakeCommandQ.Execute(null);
            }
            else if (i > Disponibilita)
            {
                // A high value is clamped in the bound text so the user sees the maximum allowed.
                Quantita = Disponibilita.ToString();
                ShakeCommandQ.Execute(null);
            }
            else
            {
                // The previous page reads these two keys from its navigation parameters, so their
                // names must match there.
                var navParams = new NavigationParameters
                {
                    { "ID_ArticoloAggiunto", _id_Articolo },
                    { "QuantitaAggiunta", i }
                };
                _navigationService.GoBackAsync(navParams);
            }
        }

        /// <summary>
        /// Decrements with a floor of 1: "3" becomes "2", while "1" stays "1" and shakes;
        /// unparsable text parses as 0, drops to -1 and ends as "1".
        /// </summary>
        public void DoMinus()
        {
            int.TryParse(Quantita, out int i);
            i--;
            if (i < 1)
            {
                i = 1;
                ShakeCommandQ.Execute(null);
            }
            Quantita = i.ToString();
        }
        /// <summary>
        /// Increments with a ceiling of Disponibilita: with Disponibilita 4, "4" stays "4" and
        /// shakes; with Disponibilita 0, any input ends as "0".
        /// </summary>
        public void DoPlus()
        {
            int.TryParse(Quantita, out int i);
            i++;
            if (i > Disponibilita)
            {
                i = Disponibilita;
                ShakeCommandQ.Execute(null);
            }
            Quantita = i.ToString();
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// async void because it implements the INavigatedAware signature; only the back navigation
        /// is awaited.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                SchedaDaVisualizzare = (Models.Articolo)parameters["Scheda"];
                _id_Articolo = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Colore = SchedaDaVisualizzare.Colore;
                // "##0.00" keeps at least one integer digit and exactly two decimals, e.g. 5 gives
                // "5.00" and 1234.5 gives "1234.50", with the current culture's decimal separator.
                PrezzoVendita = SchedaDaVisualizzare.PrezzoVendita.ToString("##0.00");
                InOfferta = SchedaDaVisualizzare.InOfferta;
                PrezzoVenditaInOfferta = SchedaDaVisualizzare.PrezzoVenditaInOfferta.ToString("##0.00");
                // The article's image is cast directly, so it must already hold an ImageSource or
                // the cast throws.
                FotoArticolo = (ImageSource)SchedaDaVisualizzare.Immagine;
                ListaDaVisualizzare = (ObservableCollection<Models.Articolo>)parameters["ListaDaVisualizzare"];
                ListaDaVisualizzareCompleta = (ObservableCollection<Models.Articolo>)parameters["ListaDaVisualizzareCompleta"];

                Disponibilita = SchedaDaVisualizzare.Disponibilita;
                // Stock decides the start value: 1 lets DoAdd accept it unchanged, while 0 goes
                // with hidden quantity controls.
                if (Disponibilita > 0)
                {
                    IsVisibleQuantita = true;
                    Quantita = "1";
                }
                else
                {
                    IsVisibleQuantita = false;
                    Quantita = "0";
                }
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }
    }
}
