/*
 * Shows one suggested article received through navigation and lets the user pick a quantity from 1
 * to 99 and a payment or pickup option before buying it. OnNavigatedTo copies the article into
 * bindable properties, loads the shop settings and the two enable flags that build the option
 * list, and creates a one-row cart. The plus and minus commands update both the Quantita text and
 * that single row. They then run Helpers.Ordini.CalcolaTotaleOrdine and copy the totals back from
 * App.nuovoOrdine. Buying writes the row list and the customer identity into App.nuovoOrdine and
 * moves to the FineOrdine page, so OnNavigatedTo must have built the row list first.
 */
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Bindable state for the suggested-article page; it also implements ILoaderInterface by
    /// forwarding Show and Hide to the platform loader.
    /// </summary>
    public class ArticoloSuggeritoViewModel : BindableBase, INavigatedAware, ILoaderInterface
    {
        INavigationService _navigationService;
        /// <summary>
        /// Article from the "Scheda" navigation parameter, kept so the cart row can use the raw
        /// decimal prices rather than the formatted strings.
        /// </summary>
        Articolo SchedaDaVisualizzare;
        private int _id_Articolo;

        /// <summary>
        /// Never assigned here, so the view must set it before a quantity command reaches a limit,
        /// or Execute is called on null.
        /// </summary>
        public ICommand ShakeCommandQ { get; set; }

        /// <summary>
        /// These getters build a new DelegateCommand on every read, while
        /// SelectPagamentoMerceCommand is created once and cached in its field.
        /// </summary>
        public DelegateCommand CompraCommand => new DelegateCommand(DoCompra);
        public DelegateCommand MinusCommand => new DelegateCommand(DoMinus);
        public DelegateCommand PlusCommand => new DelegateCommand(DoPlus);

        private DelegateCommand<Ordinamento> _selPagamentoMerceCommand;
        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand => _selPagamentoMerceCommand ?? (_selPagamentoMerceCommand = new DelegateCommand<Ordinamento>(SceltaPagamentoMerceSelezionato));

        public DelegateCommand AnnullaCommand => new DelegateCommand(DoAnnulla);

        public string Suggerimento
        {
            get { return _suggerimento;}
            set { SetProperty(ref _suggerimento, value); }
        }

        // Scelta della tipologia di pagamento

        public Ordinamento PagamentoMerceSelezionato
        {
            get
            {
                return _pagamentoMerceSelezionato;
            }
            set
            {
                SetProperty(ref _pagamentoMerceSelezionato, value);
            }
        }

        public ObservableCollection<Ordinamento> ListaPagamentoMerce
        {
            get
            {
                return _listaPagamentoMerce;
            }
            set
            {
                SetProperty(ref _listaPagamentoMerce, value);
            }
        }

        public decimal SpeseTrasporto
        {
            get { return _speseTrasporto; }
            set { SetProperty(ref _speseTrasporto, value); }
        }

        public decimal TotaleArticoli
        {
            get { return _totaleArticoli; }
            set { SetProperty(ref _totaleArticoli, value); }
        }

        public decimal TotaleDocumento
        {
            get { return _totaleDocumento; }
            set { SetProperty(ref _totaleDocumento, value); }
        }

        /// <summary>
        /// Held as text for the entry; each command re-parses it with int.TryParse, and unparseable
        /// text counts as 0.
        /// </summary>
        public string Quantita
        {
            get
            {
                return _quantita;
            }
            set
            {
                SetProperty(ref _quantita, value);
            }
        }

        public string DescrizioneLunga
        {
            get
            {
                return _descrizioneLunga;
            }
            set
            {
                SetProperty(ref _descrizioneLunga, value);
            }
        }

        public ImageSource FotoArticolo
        {
            get
            {
                return _imageSourceArticolo;
            }
            set
            {
                SetProperty(ref _imageSourceArticolo, value);
            }
        }

        public string PrezzoVenditaInOfferta
        {
            get
            {
                return _prezzoVenditaInOfferta;
            }
            set
            {
                SetProperty(ref _prezzoVenditaInOfferta, value);
            }
        }

        public bool InOfferta
        {
            get
            {
                return _inOfferta;
            }
            set
            {
                SetProperty(ref _inOfferta, value);
            }
        }

        public string PrezzoVendita
        {
            get
            {
                return _prezzoVendita;
            }
            set
            {
                SetProperty(ref _prezzoVendita, value);
            }
        }

        public string Colore
        {
            get
            {
                return _colore;
            }
            set
            {
                SetProperty(ref _colore, value);
            }
        }

        public string Descrizione
        {
            get { return _descrizione; }
            set { SetProperty(ref _descrizione, value); }
        }

        /// <summary>
        /// One-row cart built in OnNavigatedTo; while it is null the plus and minus commands do
        /// nothing.
        /// </summary>
        ObservableCollection<RigaCarrello> ListaDaVisualizzare;

        string _descrizione;
        string _colore;
        string _prezzoVendita;
        string _prezzoVenditaInOfferta;
        bool _inOfferta;
        ImageSource _imageSourceArticolo;
        string _descrizioneLunga;
        string _quantita;
        decimal _totaleDocumento;
        decimal _speseTrasporto;
        decimal _totaleArticoli;
        string _suggerimento;
        private Ordinamento _pagamentoMerceSelezionato;
        private ObservableCollection<Ordinamento> _listaPagamentoMerce;

        /// <summary>
        /// Replaced by the result of LeggiDatiEcommerceBarbiere, which may be null, and then passed
        /// to the totals helper.
        /// </summary>
        BarbiereImpostazioni _impostazioniBarbiere = new BarbiereImpostazioni();

        public ArticoloSuggeritoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Defaults that stay in place until OnNavigatedTo copies the article's own values.
            Colore = "#FFFFFF";
            Quantita = "1";

            ListaPagamentoMerce = new ObservableCollection<Ordinamento>();
        }

        /// <summary>
        /// Resets the previously selected option to the inactive look (white period, transparent
        /// sphere), then marks the new one with the ColoreVM resource colour.
        /// PagamentoMerceSelezionato must not be null on entry. OnNavigatedTo sets it to the first
        /// option before the first call, so that option is reset and then highlighted again.
        /// </summary>
        private void SceltaPagamentoMerceSelezionato(Ordinamento paramData)
        {
            PagamentoMerceSelezionato.ColorePeriodo = Color.White;
            PagamentoMerceSelezionato.ColoreSfera = Color.Transparent;
            PagamentoMerceSelezionato.IsActive = false;

            PagamentoMerceSelezionato = paramData;

            paramData.ColoreSfera = (Color)App.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)App.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            switch (PagamentoMerceSelezionato.descrizione)
            {
                case "Pagamento Elettronico":
                    break;
                case "Electronic Payment":
                    break;
                case "Ritiro In Negozio":
                    break;
                case "Pickup in Store":
                    break;
            }
        }


        /// <summary>
        /// A null read only vibrates and shows an alert; the caller keeps going and still builds
        /// the option list and the cart.
        /// </summary>
        public async Task LeggiDatiEcommerceBarbiere()
        {
            // Lettura dati di default da tabella di sistema "Informazioni Mancanti"
            _impostazioniBarbiere = await Helpers.LeggiInformazioniMancanti.LeggiDatiEcommerceBarbiere1();
            // Se lettura non ha dato risultato
            if (_impostazioniBarbiere == null)
            {
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.Carrello, AppResources.CarrelloDatiVenditoreNo, AppResources.AlertOK);
            }
        }

        public void DoCompra()
        {
            // Text such as "abc" or "0" parses to a value below 1, so the field shakes and nothing
            // is bought.
            int.TryParse(Quantita, out int numero);
            if (numero < 1)
            {
                numero = 1;
                ShakeCommandQ.Execute(null);
                return;
            }
            Compra();
            return;
        }

        private async Task Compra()
        {
            // Salvataggio ordine in variabile globale
            App.nuovoOrdine.ElencoRighe = ListaDaVisualizzare;
            App.nuovoOrdine.id_barbiere = App.ID_Barbiere;
            // Salvataggio cliente
            // Se App.nuovoOrdine.cliente non è stato definito procedo a definirlo
            if (App.nuovoOrdine.cliente == null)
            {
                App.nuovoOrdine.cliente = new ClienteFatturazione();
            }

            App.nuovoOrdine.cliente.ID = App.ID_Cliente;
            App.nuovoOrdine.cliente.Cognome = App.NomeCliente;
            App.nuovoOrdine.cliente.Nome = "";
            App.nuovoOrdine.cliente.Indirizzo = "";
            App.nuovoOrdine.cliente.Comune = "";
            App.nuovoOrdine.cliente.CAP = "";
            App.nuovoOrdine.cliente.Provincia = "";
            App.nuovoOrdine.cliente.CodiceFiscale = "";
            App.nuovoOrdine.cliente.email = "";
            App.nuovoOrdine.cliente.Destinatario = "";

            App.nuovoOrdine.cliente.DestinatarioIndirizzo = "";
            App.nuovoOrdine.cliente.DestinatarioComune = "";
            App.nuovoOrdine.cliente.DestinatarioCAP = "";
            App.nuovoOrdine.cliente.DestinatarioProvincia = "";

            // The mobile number comes from local storage instead of a page field.
            App.nuovoOrdine.cliente.NCellulare = await Helpers.ScriviLeggiDatiLocali.LeggiNCellulare();
            App.nuovoOrdine.cliente.ID = App.ID_Cliente;

            // Any option whose Descrizione differs from the electronic-payment resource text is
            // recorded as store pickup.
            if(PagamentoMerceSelezionato.Descrizione == AppResources.PagamentoElettronico)
            {
                App.nuovoOrdine.cliente.RitiroInNegozio = false;
            } else
            {
                App.nuovoOrdine.cliente.RitiroInNegozio = true;
            }

            // Creazione e visualizzazione rotellina attesa
            Show("un attimo...");
            await _navigationService.NavigateAsync("FineOrdine");
        }

        /// <summary>
        /// Reads the totals from App.nuovoOrdine after the helper runs, so the three bound
        /// properties mirror the global order.
        /// </summary>
        private async Task CalcolaTotaleOrdine()
        {
            await Helpers.Ordini.CalcolaTotaleOrdine(ListaDaVisualizzare, _impostazioniBarbiere);
            SpeseTrasporto = App.nuovoOrdine.SpeseTrasporto;
            TotaleArticoli = App.nuovoOrdine.TotaleArticoli;
            TotaleDocumento = App.nuovoOrdine.TotaleDocumento;
        }

        public void DoMinus()
        {
            if (ListaDaVisualizzare == null)
                return;
            // Example: "3" becomes 2. "1" becomes 0, is clamped back to 1 and shakes. Both the
            // text and the row are set so the view and the cart agree.
            int.TryParse(Quantita, out int numero);
            numero--;
            if (numero < 1)
            {
                numero = 1;
                ShakeCommandQ.Execute(null);
            }
            Quantita = numero.ToString();
            ListaDaVisualizzare[0].Quantita = numero;
            CalcolaTotaleOrdine();
        }

        public void DoPlus()
        {
            if (ListaDaVisualizzare == null)
                return;
            // Example: "98" becomes 99; "99" becomes 100, is clamped to 99 and shakes.
            int.TryParse(Quantita, out int numero);
            numero++;
            if (numero > 99)
            {
                numero = 99;
                ShakeCommandQ.Execute(null);
            }
            Quantita = numero.ToString();
            ListaDaVisualizzare[0].Quantita = numero;
            CalcolaTotaleOrdine();
        }

        public void DoAnnulla()
        {
            // The absolute path starting with "/" replaces the navigation stack with MainPage
            // instead of pushing onto it.
            _navigationService.NavigateAsync("/MainPage");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Without a "Scheda" parameter the page goes straight back; otherwise it fills the fields,
        /// builds the options and creates the cart.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                SchedaDaVisualizzare = (Articolo)parameters["Scheda"];
                _id_Articolo = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Colore = SchedaDaVisualizzare.Colore;
                // "##0.00" always shows two decimals, with the separator of the current culture: 5
                // becomes "5.00", 12.5 becomes "12.50".
                PrezzoVendita = SchedaDaVisualizzare.PrezzoVendita.ToString("##0.00");
                InOfferta = SchedaDaVisualizzare.InOfferta;
                PrezzoVenditaInOfferta = SchedaDaVisualizzare.PrezzoVenditaInOfferta.ToString("##0.00");
                FotoArticolo = SchedaDaVisualizzare.Immagine;
                Suggerimento = SchedaDaVisualizzare.Suggerimento;
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;

                // Preparazione elenco strumenti di pagamento disponibili
                await LeggiDatiEcommerceBarbiere();

                // Verifica abilitazione Strumenti di pagamento remoti
                bool PayPalAbilitato = await LeggiInformazioniMancanti.LeggiPayPalBarbiere(App.ID_Barbiere);
                bool RitiroInNegozioAbilitato = await LeggiInformazioniMancanti.LeggiRitiroInNegozioBarbiere(App.ID_Barbiere);

                // Determinazione delle tipologie di pagamento disponibili
                if (PayPalAbilitato)
                {
                    ListaPagamentoMerce.Add(new Ordinamento
                    {
                        descrizione = AppResources.PagamentoElettronico,
                        ColoreSfera = Color.Transparent,
                        ColorePeriodo = Color.White,
                        IsActive = false,
                        Opacity = 0.5f
                    });
                }

                // Pickup is added after electronic payment, so electronic payment becomes the
                // default whenever both are enabled.
                if (RitiroInNegozioAbilitato)
                {
                    ListaPagamentoMerce.Add(new Ordinamento
                    {
                        descrizione = AppResources.RitiroInNegozio,
                        ColoreSfera = Color.Transparent,
                        ColorePeriodo = Color.White,
                        IsActive = false,
                        Opacity = 0.5f
                    });
                }

                // With no enabled option nothing is selected, so buying later has no option to
                // read.
                if (ListaPagamentoMerce.Count > 0)
                {
                    PagamentoMerceSelezionato = ListaPagamentoMerce[0];
                    SceltaPagamentoMerceSelezionato(PagamentoMerceSelezionato);
                }

                ListaDaVisualizzare = new ObservableCollection<RigaCarrello>();
                RigaCarrello riga1 = new RigaCarrello();
                riga1.ID_Articolo = _id_Articolo;
                riga1.Quantita = 1;
                riga1.Descrizione = Descrizione;
                // The offer price is used when the article is on offer; the amount is price times
                // 1, for example 7.50 × 1 = 7.50.
                if (InOfferta)
                {
                    riga1.Prezzo = SchedaDaVisualizzare.PrezzoVenditaInOfferta;
                }
                else
                {
                    riga1.Prezzo = SchedaDaVisualizzare.PrezzoVendita;
                }
                riga1.Importo = riga1.Prezzo * riga1.Quantita;
                ListaDaVisualizzare.Add(riga1);
                CalcolaTotaleOrdine();
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Resolves the platform ILoaderInterface through DependencyService on every call and
        /// forwards to it.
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
