/*
 * Shows the detail of one Prestazione passed in by navigation and collects the photos stored for
 * it in a blob container. Prism calls InitializeAsync, which copies the "Scheda" entry into the
 * bound properties. It then awaits ChiediSAS, reads App.StorageConnection as a container URI and
 * checks each candidate photo name for existence. Names that are found go into ListaFoto as Uri
 * sources, and IsVisibleListaFoto tells the view whether to show the list. Show and Hide forward
 * to the loader resolved through DependencyService and bracket the photo lookup.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Timers;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Azure.Storage.Blobs;
using System.Collections.ObjectModel;

namespace Evdevio.ViewModels
{
    public class DettaglioPrestazioneViewModel : BindableBase, IInitializeAsync, Evdevio.Helpers.ILoaderInterface
    {
        private INavigationService _navigationService;
        /// <summary>
        /// A new DelegateCommand is built on each read of the property, and GoBack does not await
        /// the navigation task.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private bool _isWaiting;
        private bool _isVisibleListaFoto;
        private string _descrizione;
        private string _descrizionelunga;
        private int _id_Prestazione;
        private int _nMinuti;
        private int _id_ImmagineScelta;
        private decimal _prezzo;
        private ImageSource _imageSourceImmagine;
        /// <summary>
        /// Holds the Prestazione received under "Scheda"; its ID is the prefix of every photo name
        /// built in InitializeAsync.
        /// </summary>
        private Prestazione SchedaDaVisualizzare;
        private ObservableCollection<PrestazioneFoto> _listaFoto;
        public bool IsVisibleListaFoto
        {
            get => _isVisibleListaFoto;
            set => SetProperty(ref _isVisibleListaFoto, value);
        }

        public ObservableCollection<PrestazioneFoto> ListaFoto
        {
            get => _listaFoto;
            set => SetProperty(ref _listaFoto, value);
        }
        public string DescrizioneLunga
        {
            get => _descrizionelunga;
            set => SetProperty(ref _descrizionelunga, value);
        }
        public ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }
        public decimal Prezzo
        {
            get => _prezzo;
            set => SetProperty(ref _prezzo, value);
        }
        public int NMinuti
        {
            get => _nMinuti;
            set => SetProperty(ref _nMinuti, value);
        }
        public string Descrizione
        {
            get => _descrizione;
            set => SetProperty(ref _descrizione, value);
        }

        public DettaglioPrestazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Created here so InitializeAsync can add photos straight to it.
            ListaFoto = new ObservableCollection<PrestazioneFoto>();
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                Analytics.TrackEvent("DettaglioPrestazione");
                // The cast throws InvalidCastException if the entry is not a Prestazione.
                SchedaDaVisualizzare = (Prestazione)parameters["Scheda"];
                _id_Prestazione = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Prezzo = SchedaDaVisualizzare.Prezzo;
                NMinuti = SchedaDaVisualizzare.NMinuti;
                Immagine = SchedaDaVisualizzare.Immagine;
                _id_ImmagineScelta = SchedaDaVisualizzare.ID_Immagine;
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            // The loader stays up through the ChiediSAS call and the blob checks, and each branch
            // at the end of the method calls Hide.
            Show("un attimo...");
            // Awaited before App.StorageConnection is checked, so the check sees the value left
            // after this call completes.
            await LeggiInformazioniMancanti.ChiediSAS("R");
            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                BlobContainerClient container = new BlobContainerClient
                    (new Uri(App.StorageConnection ?? ""));
                    string nomefoto = "";
                // Slots 0 to NMaxFotoPrestazione - 1 are checked one at a time, each with an
                // awaited network call, so photos are added in slot order and empty slots are
                // skipped.
                for (int i = 0; i < App.NMaxFotoPrestazione; i++)
                {
                    PrestazioneFoto temp = new PrestazioneFoto();
                    // The slot index is padded to two digits: for prestazione 12 and i = 3 the
                    // name is "12-Foto-03.jpg", and i = 10 gives "12-Foto-10.jpg".
                    nomefoto = _id_Prestazione.ToString() + "-Foto-" + i.ToString("00") + ".jpg";
                    // Awaiting ExistsAsync yields a Response<bool>, which converts implicitly to
                    // bool.
                    if (await container.GetBlobClient(nomefoto).ExistsAsync())
                    {
                        temp.PhotoImageSource = new Uri(Settings.Indirizzo("https://storage.example/barbershop/" + nomefoto)); 
                        ListaFoto.Add(temp);
                    }
                }
            }
            // Visibility follows the photo count, so no matches or an empty StorageConnection
            // leave the list hidden.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                    Hide();
                }
                else
                {
                    IsVisibleListaFoto = false;
                    Hide();
                }
            }
            else
            {
                IsVisibleListaFoto = false;
                Hide();
            }
        }

        /// <summary>
        /// Forwards to the ILoaderInterface implementation registered with DependencyService.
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
