/*
 * Builds the shop's photo gallery from a blob container and exposes it to the view as ListaFoto.
 * Initialize shows the loader and awaits ChiediSAS. If App.StorageConnection is set, it checks
 * names formed from App.GUID_Barbiere and a slot number and keeps those that exist.
 * IsVisibleListaFoto is then set from the result and the loader is hidden at the end.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Timers;
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.Extensions;
using Azure.Storage.Blobs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;

namespace Evdevio.ViewModels
{
    public class GalleriaViewModel : ChildBaseViewModel, IInitialize, Evdevio.Helpers.ILoaderInterface
    {

        INavigationService _navigationService;
        /// <summary>
        /// BackCommand yields a new DelegateCommand on each read.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack); private ObservableCollection<PrestazioneFoto> _listaFoto;
        private bool _isVisibleListaFoto;
        FFImageLoading.Work.ImageSource _imageSourceImmagine;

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
        public FFImageLoading.Work.ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }

        public GalleriaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        /// <summary>
        /// Declared async void, so Prism gets control back at the first await and the list is
        /// filled while the page is already showing.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            Show("un attimo...");
            await LeggiInformazioniMancanti.ChiediSAS("R");
            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                BlobContainerClient container = new BlobContainerClient
                    (new Uri(App.StorageConnection));
                // The collection is created only here and replaces any earlier one; with an empty
                // StorageConnection it is not created, so on a first run it stays null.
                ListaFoto = new ObservableCollection<PrestazioneFoto>();
                string nomefoto = "";
                // Slots 0 to NMaxFotoGalleria - 1 are checked in order, with one awaited call
                // each.
                for (int i = 0; i < App.NMaxFotoGalleria; i++)
                {
                    PrestazioneFoto temp = new PrestazioneFoto();
                    // With a GUID_Barbiere of "abc" and i = 7, the name is "abc-Foto-07.jpg".
                    nomefoto = App.GUID_Barbiere + "-Foto-" + i.ToString("00")+ ".jpg";
                        if (await container.GetBlobClient(nomefoto).ExistsAsync())
                    {
                        temp.PhotoImageSource = new Uri(Settings.Indirizzo("https://storage.example/barbershop/" + nomefoto));
                        ListaFoto.Add(temp);
                    }
                }
            }
            // A null or empty list hides the gallery, and any match shows it.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                }
                else
                {
                    IsVisibleListaFoto = false;
                }
            }
            else
            {
                IsVisibleListaFoto = false;
            }
            // Called after the visibility branches so that each of them ends with the loader
            // closed.
            Hide();
        }
        void GoBack()
        {
            _navigationService.GoBackAsync();
        }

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
